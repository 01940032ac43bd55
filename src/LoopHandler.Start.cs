/*
 * Runs the game's screens as one state machine kept in statics. Start picks the platform, reads
 * the saved coins, opens the social session and enters the splash state, and its coroutine moves
 * to the main screen after SPLASH_TIME. Each frame, Update lets the coin and social code run,
 * turns flags raised elsewhere (how-to pause, life-up button) into screen changes, and ends the
 * run when the player dies with no life-up armed. ButtonTouched maps each touched renderer to a
 * state change through ChangeLoopState. That method records the previous state, refreshes the
 * screen, sets the pause flag, and starts, restarts or ends the stage's run depending on the pair
 * of states.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The start of the game's main loop: its states and settings, the scene's screen elements, the start
/// of the session, the per-frame work, the screen changes and the buttons the host hands in.
/// </summary>
public partial class LoopHandler : MonoBehaviour
{
	/// <summary>
	/// NONE is the state before Start runs; loopMainState and loopPrevState both begin at it.
	/// </summary>
	public static int NONE = -1;
	public static int SPLASH_STATE = 0;
	public static int MAIN_STATE = 1;
	public static int CREDITS_STATE = 2;
	public static int STAGE_STATE = 3;
	public static int SHOP_ITEMS_STATE = 4;
	public static int SHOP_COINS_STATE = 5;
	public static int PLAY_STATE = 6;
	public static int PAUSE_STATE = 7;
	public static int GAMEOVER_STATE = 8;

	/// <summary>
	/// Start picks one of these from Application.platform, and the choice also picks the social
	/// service.
	/// </summary>
	public static int PLATFORM_ANDROID = 1;
	public static int PLATFORM_IOS = 2;
	public static int PLATFORM_DESKTOP = 3;

	public static int SCREEN_AR_3_2 = 0;
	public static int SCREEN_AR_4_3 = 1;
	public static int SCREEN_AR_16_10 = 2;
	public static int SCREEN_AR_5_3 = 3;
	public static int SCREEN_AR_5_3_B = 4;
	public static int SCREEN_AR_16_9 = 5;

	public static int HOW_TO_COUNT = 3;
	/// <summary>
	/// Seconds of game time that ShowSplash waits before the main screen; with 30 frames a second
	/// that is 60 frames.
	/// </summary>
	public static float SPLASH_TIME = 2f;

	public static int loopMainState = NONE;
	/// <summary>
	/// ChangeLoopState decides whether to start, restart or end a run from this previous state
	/// together with the new one.
	/// </summary>
	public static int loopPrevState = NONE;
	/// <summary>
	/// Stays desktop until Start replaces it.
	/// </summary>
	public static int devicePlatform = PLATFORM_DESKTOP;
	public static float xWidth = 480f;
	public static float yHeight = 320f;
	public static int deviceScreenAR = SCREEN_AR_3_2;
	public static int gameBestQuality = 1;
	/// <summary>
	/// Set only in ChangeLoopState, true exactly while the loop is in PAUSE_STATE; block and
	/// element updates skip their work while it holds.
	/// </summary>
	public static bool gameInPause;
	public static bool isSamsungAndroidMarket;
	public static bool samsungSocialGaming;
	public static bool samsungExtraAds;
	public static bool adsRemoved;
	public static bool needFetchingCoins;

	public static int availableCoins;
	public static int lastAvailableCoins;
	public static int coinsLevel;
	public static int starsFrequencyLevel;
	public static int magnetDurationLevel;
	public static int invincibilityDurationLevel;
	public static int chainsawCount;
	public static int shotgunCount;
	/// <summary>
	/// Lowered by one and saved each time the life-up button is touched.
	/// </summary>
	public static int lifeCount;
	public static int zombiesSmashedCount;
	public static int metroReachedAch;
	public static int sunsetReachedAch;
	public static int nightReachedAch;
	public static int dawnReachedAch;

	public static int enableHowToPlay = 1;
	public static int enableMusic = 1;
	public static int enableSound = 1;
	public static int[] howToTextsNeededList = new int[0];
	/// <summary>
	/// These request flags are raised elsewhere and handled by the next Update, which clears each
	/// one before acting on it.
	/// </summary>
	public static bool needHowToPlayPause;
	public static bool needPlaytimeScoreText;
	public static bool needLifeUpButton;

	/// <summary>
	/// Must be set before a run starts or ends: ChangeLoopState and the game-over check in Update
	/// call into it.
	/// </summary>
	public StageHandler stageHandler;

	/// <summary>
	/// ButtonTouched compares the touched renderer against these fields by reference, so each
	/// button is known by its renderer object alone.
	/// </summary>
	public Renderer eLANBEVIALogoRenderer;
	public Renderer eLANBEVIANameRenderer;
	public Renderer bgBlackRenderer;
	public Renderer eGameTitleRenderer;
	public Renderer bgStaticRenderer;
	public Renderer buttonStartRenderer;
	public Renderer buttonMoreGamesRenderer;
	public Renderer buttonSocialGamingRenderer;
	public Renderer buttonCreditsRenderer;
	public Renderer buttonQuitRenderer;
	public Renderer buttonClearDataRenderer;
	public Renderer buttonHowToOnRenderer;
	public Renderer buttonMusicOnRenderer;
	public Renderer buttonSoundOnRenderer;
	public Renderer buttonBack01Renderer;
	public Renderer buttonHowToOffRenderer;
	public Renderer buttonMusicOffRenderer;
	public Renderer buttonSoundOffRenderer;
	public Renderer eCoin01Renderer;
	public Renderer buttonRunRenderer;
	public Renderer buttonShopRenderer;
	public Renderer buttonFreeCoinsRenderer;
	public Renderer buttonBack02Renderer;
	public Renderer buttonRemoveAdsRenderer;
	public Renderer eCoin02Renderer;
	public Renderer buttonItemPurchase01Renderer;
	public Renderer buttonItemPurchase02Renderer;
	public Renderer buttonItemPurchase03Renderer;
	public Renderer buttonItemPurchase04Renderer;
	public Renderer buttonItemPurchase05Renderer;
	public Renderer buttonItemPurchase06Renderer;
	public Renderer buttonItemPurchase07Renderer;
	public Renderer buttonBuyCoinsRenderer;
	public Renderer buttonBack03Renderer;
	public Renderer eCoin03Renderer;
	public Renderer buttonCoinsPurchase01Renderer;
	public Renderer buttonCoinsPurchase02Renderer;
	public Renderer buttonCoinsPurchase03Renderer;
	public Renderer buttonCoinsPurchase04Renderer;
	public Renderer buttonCoinsPurchase05Renderer;
	public Renderer buttonBack04Renderer;
	public Renderer buttonPauseRenderer;
	public Renderer buttonMenu01Renderer;
	public Renderer buttonResume01Renderer;
	public Renderer eGameOverFrame01Renderer;
	public Renderer eGameOverFrame02Renderer;
	public Renderer eGameOverFrame03Renderer;
	public Renderer eGameOverFrame04Renderer;
	public Renderer eGameOverFrame05Renderer;
	public Renderer buttonMenu02Renderer;
	public Renderer buttonRetryRenderer;
	public Renderer buttonLifeUpInGameRenderer;
	public Renderer buttonInvincibilityInGameRenderer;
	public Renderer buttonChainsawInGameRenderer;
	public Renderer buttonShotgunInGameRenderer;

	/// <summary>
	/// Start writes the saved coin count into the three coin labels.
	/// </summary>
	public TextMesh textCoinsAvailable01;
	public TextMesh textCoinsAvailable02;
	public TextMesh textCoinsAvailable03;
	public TextMesh textGameVersion;
	public TextMesh textSpecialThanks;
	public TextMesh textThankYou_1;
	public TextMesh textThankYou_2;
	public TextMesh textThankYou_3;
	public TextMesh textPlayScore;
	public TextMesh textZombieMsg;
	public TextMesh textZombieCount;
	public TextMesh textShootLeft;
	public TextMesh textPlaytimeMsg;
	public TextMesh textPlaytimeScore;
	public TextMesh textPause;
	public TextMesh textGameOver;
	public TextMesh textStatBonusPlaytime;
	public TextMesh textStatEnemiesKilled;
	public TextMesh textStatStarsPicked;
	public TextMesh textStatCoinsCollected;
	public TextMesh textStatTotalScore;
	public TextMesh textLifeUpMsg;
	public TextMesh textLifeUpCount;
	public TextMesh textInvincibilityCount;
	public TextMesh textChainsawCount;
	public TextMesh textShotgunCount;

	private void Start()
	{
		// Any platform other than Android and iPhone counts as desktop, which gives the LOCAL
		// social session below.
		if (Application.platform == RuntimePlatform.Android)
		{
			devicePlatform = PLATFORM_ANDROID;
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			devicePlatform = PLATFORM_IOS;
		}
		else
		{
			devicePlatform = PLATFORM_DESKTOP;
		}
		InitUserData();
		// The saved coins are shown as they are, so they raise no alert.
		availableCoins = PlayerPrefs.GetInt("availableCoins", 0);
		lastAvailableCoins = availableCoins;
		// Adding the int to an empty string turns it into its digits, so 0 coins gives the label
		// "0".
		textCoinsAvailable01.text = string.Empty + availableCoins;
		textCoinsAvailable02.text = string.Empty + availableCoins;
		textCoinsAvailable03.text = string.Empty + availableCoins;
		if (devicePlatform == PLATFORM_ANDROID)
		{
			SocialGaming.InitGameSession(SocialGaming.PLAY_GAMES);
		}
		else if (devicePlatform == PLATFORM_IOS)
		{
			SocialGaming.InitGameSession(SocialGaming.GAME_CENTER);
		}
		else
		{
			SocialGaming.InitGameSession(SocialGaming.LOCAL);
		}
		SocialGaming.UnloadUnusedGameAssets();
		// The splash state is entered before ShowSplash starts, because ShowSplash only enables
		// renderers on objects that screen has switched on.
		ChangeLoopState(SPLASH_STATE);
		StartCoroutine(ShowSplash());
	}

	/// <summary>
	/// Shows the logo that the splash state activated hidden, and gives way to the main screen after
	/// SPLASH_TIME.
	/// </summary>
	private IEnumerator ShowSplash()
	{
		eLANBEVIALogoRenderer.enabled = true;
		eLANBEVIANameRenderer.enabled = true;
		// Game time comes from the frames the host runs, so at 1/30 s a frame the main screen
		// comes after 60 frames.
		yield return new WaitForSeconds(SPLASH_TIME);
		ChangeLoopState(MAIN_STATE);
	}

	private void Update()
	{
		UpdateCoinsEarned();
		SocialGaming.UpdateSocialGaming();
		// The flag is cleared before the state change, so the how-to pause is entered once per
		// request.
		if (needHowToPlayPause)
		{
			needHowToPlayPause = false;
			ChangeLoopState(PAUSE_STATE);
		}
		if (needLifeUpButton)
		{
			needLifeUpButton = false;
			// With no lives left, the request is dropped and the button stays hidden.
			if (lifeCount > 0)
			{
				buttonLifeUpInGameRenderer.gameObject.SetActive(value: true);
				textLifeUpCount.text = string.Empty + lifeCount;
				textLifeUpCount.gameObject.SetActive(value: true);
			}
		}
		// A death with no life-up armed ends the run.
		if (loopMainState == PLAY_STATE && StageHandler.stageState == StageHandler.UPDATING && PlayerHandler.causeOfDeath != PlayerHandler.NONE && !PlayerHandler.enableLifeUp)
		{
			// SaveData is called before CleanUpScene and before the move to game over, so the
			// figures of the run are read while its scene still exists.
			stageHandler.SaveData();
			stageHandler.CleanUpScene();
			ChangeLoopState(GAMEOVER_STATE);
		}
	}

	/// <summary>
	/// Moves the loop to another screen. Entering play from the stage screen or from game over starts
	/// a run, and leaving a run for the menus ends it.
	/// </summary>
	private void ChangeLoopState(int newState)
	{
		// The old state is kept before it is overwritten, because the run decisions below compare
		// the two.
		loopPrevState = loopMainState;
		loopMainState = newState;
		ActivateUI();
		// Derived after the state is set, so leaving PAUSE_STATE by any path clears the pause.
		gameInPause = loopMainState == PAUSE_STATE;
		// Only the stage screen and game over lead into a new run; other ways into PLAY_STATE,
		// such as resuming from pause, continue the current run and touch nothing here.
		if (loopMainState == PLAY_STATE && loopPrevState == STAGE_STATE)
		{
			StartCoroutine(stageHandler.Init());
		}
		else if (loopMainState == PLAY_STATE && loopPrevState == GAMEOVER_STATE)
		{
			// On retry, the old run is cleared partly and finished before Init builds the next
			// one.
			stageHandler.Clear(full: false);
			stageHandler.ClearFinal();
			StartCoroutine(stageHandler.Init());
		}
		else if (loopMainState == MAIN_STATE && (loopPrevState == PAUSE_STATE || loopPrevState == GAMEOVER_STATE))
		{
			stageHandler.Clear(full: true);
			stageHandler.ClearFinal();
		}
	}

	/// <summary>
	/// The host hands in the renderer of the button that was touched.
	/// </summary>
	public void ButtonTouched(Renderer button)
	{
		// The renderer is checked against one button after another; a renderer that matches none
		// changes nothing. The current screen is not checked here.
		if (button == buttonStartRenderer)
		{
			ChangeLoopState(STAGE_STATE);
		}
		else if (button == buttonCreditsRenderer)
		{
			ChangeLoopState(CREDITS_STATE);
		}
		else if (button == buttonBack01Renderer || button == buttonBack02Renderer)
		{
			ChangeLoopState(MAIN_STATE);
		}
		else if (button == buttonBack03Renderer)
		{
			ChangeLoopState(STAGE_STATE);
		}
		else if (button == buttonBack04Renderer || button == buttonShopRenderer)
		{
			ChangeLoopState(SHOP_ITEMS_STATE);
		}
		else if (button == buttonBuyCoinsRenderer)
		{
			ChangeLoopState(SHOP_COINS_STATE);
		}
		else if (button == buttonRunRenderer || button == buttonResume01Renderer || button == buttonRetryRenderer)
		{
			// Run, resume and retry all lead to PLAY_STATE; ChangeLoopState tells them apart by
			// the previous state.
			ChangeLoopState(PLAY_STATE);
		}
		else if (button == buttonPauseRenderer)
		{
			ChangeLoopState(PAUSE_STATE);
		}
		else if (button == buttonMenu01Renderer || button == buttonMenu02Renderer)
		{
			ChangeLoopState(MAIN_STATE);
		}
		else if (button == buttonClearDataRenderer)
		{
			ClearUserData();
		}
		else if (button == buttonSocialGamingRenderer)
		{
			SocialGaming.ShowLeaderboards();
		}
		else if (button == buttonLifeUpInGameRenderer)
		{
			// Arming life-up lets the next death pass the game-over check in Update.
			PlayerHandler.enableLifeUp = true;
			lifeCount--;
			// Saved at once, so a relaunch reads the lowered count.
			PlayerPrefs.SetInt("lifeCount", lifeCount);
			buttonLifeUpInGameRenderer.gameObject.SetActive(value: false);
			textLifeUpCount.text = string.Empty + lifeCount;
		}
	}
}
