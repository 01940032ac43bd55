/*
 * Drives the game loop's screen switching, coin display and saved player data. UpdateCoinsEarned
 * compares the coin balance with the last value it displayed and refreshes the three coin labels
 * whenever they differ. ActivateUI changes screens in two passes: it activates the widgets of
 * loopMainState, then deactivates those of loopPrevState, so both fields must be set before it
 * runs. InitUserData loads settings, upgrade levels, item counts and achievement flags from
 * PlayerPrefs into fields. ClearUserData wipes PlayerPrefs, writes back the field values that must
 * survive, and reloads everything through InitUserData.
 */
using UnityEngine;

public partial class LoopHandler : MonoBehaviour
{
	/// <summary>
	/// Acts only when availableCoins has moved away from lastAvailableCoins, so calling it
	/// repeatedly with no change does nothing.
	/// </summary>
	private void UpdateCoinsEarned()
	{
		if (availableCoins != lastAvailableCoins)
		{
			// Only an increase produces an alert; a decrease just refreshes the labels below. For
			// example, with lastAvailableCoins at 100 and availableCoins at 150, Android shows
			// "You earned 50 Coins!!".
			if (availableCoins > lastAvailableCoins)
			{
				if (devicePlatform == PLATFORM_ANDROID)
				{
					EtceteraAndroid.showAlert("New Reward:", "You earned " + (availableCoins - lastAvailableCoins) + " Coins!!", "Ok");
				}
				else if (devicePlatform == PLATFORM_IOS)
				{
				}
			}
			// Concatenating with string.Empty turns the int into its decimal text. All three
			// labels get the same value because each belongs to a different screen (stage, item
			// shop, coin shop).
			textCoinsAvailable01.text = string.Empty + availableCoins;
			textCoinsAvailable02.text = string.Empty + availableCoins;
			textCoinsAvailable03.text = string.Empty + availableCoins;
			// Recording the shown value is what stops the alert and the label updates from
			// repeating on the next call.
			lastAvailableCoins = availableCoins;
		}
	}

	/// <summary>
	/// The show pass runs before the hide pass. If loopPrevState equals loopMainState, every widget
	/// of that state ends inactive. A widget that appears only in a show branch, such as
	/// bgStaticRenderer, stays active across later screens until some hide branch turns it off.
	/// </summary>
	private void ActivateUI()
	{
		if (loopMainState == SPLASH_STATE)
		{
			// The splash objects are activated but their renderers are disabled, so they are
			// present in the scene without being drawn by this method.
			eLANBEVIALogoRenderer.gameObject.SetActive(value: true);
			eLANBEVIANameRenderer.gameObject.SetActive(value: true);
			bgBlackRenderer.gameObject.SetActive(value: true);
			eLANBEVIALogoRenderer.enabled = false;
			eLANBEVIANameRenderer.enabled = false;
		}
		else if (loopMainState == MAIN_STATE)
		{
			eGameTitleRenderer.gameObject.SetActive(value: true);
			bgStaticRenderer.gameObject.SetActive(value: true);
			buttonStartRenderer.gameObject.SetActive(value: true);
			buttonMoreGamesRenderer.gameObject.SetActive(value: true);
			// The social gaming button is hidden only when isSamsungAndroidMarket is true and
			// samsungSocialGaming is false. The else branch sets the inactive state explicitly
			// rather than relying on the button's earlier state.
			if (!isSamsungAndroidMarket || samsungSocialGaming)
			{
				buttonSocialGamingRenderer.gameObject.SetActive(value: true);
			}
			else
			{
				buttonSocialGamingRenderer.gameObject.SetActive(value: false);
			}
			buttonCreditsRenderer.gameObject.SetActive(value: true);
			if (devicePlatform == PLATFORM_ANDROID || devicePlatform == PLATFORM_DESKTOP)
			{
				buttonQuitRenderer.gameObject.SetActive(value: true);
			}
			else
			{
				buttonQuitRenderer.gameObject.SetActive(value: false);
			}
		}
		else if (loopMainState == CREDITS_STATE)
		{
			buttonClearDataRenderer.gameObject.SetActive(value: true);
			buttonHowToOnRenderer.gameObject.SetActive(value: true);
			buttonMusicOnRenderer.gameObject.SetActive(value: true);
			buttonSoundOnRenderer.gameObject.SetActive(value: true);
			buttonBack01Renderer.gameObject.SetActive(value: true);
			textGameVersion.gameObject.SetActive(value: true);
			textSpecialThanks.gameObject.SetActive(value: true);
			textThankYou_1.gameObject.SetActive(value: true);
			textThankYou_2.gameObject.SetActive(value: true);
			textThankYou_3.gameObject.SetActive(value: true);
			// The On buttons for how-to, music and sound are always activated. Each Off
			// counterpart is activated only when its setting is not 1, so any value other than 1
			// counts as off.
			if (enableHowToPlay == 1)
			{
				buttonHowToOffRenderer.gameObject.SetActive(value: false);
			}
			else
			{
				buttonHowToOffRenderer.gameObject.SetActive(value: true);
			}
			if (enableMusic == 1)
			{
				buttonMusicOffRenderer.gameObject.SetActive(value: false);
			}
			else
			{
				buttonMusicOffRenderer.gameObject.SetActive(value: true);
			}
			if (enableSound == 1)
			{
				buttonSoundOffRenderer.gameObject.SetActive(value: false);
			}
			else
			{
				buttonSoundOffRenderer.gameObject.SetActive(value: true);
			}
		}
		else if (loopMainState == STAGE_STATE)
		{
			eCoin01Renderer.gameObject.SetActive(value: true);
			buttonRunRenderer.gameObject.SetActive(value: true);
			buttonShopRenderer.gameObject.SetActive(value: true);
			if (!isSamsungAndroidMarket || samsungExtraAds)
			{
				buttonFreeCoinsRenderer.gameObject.SetActive(value: true);
			}
			buttonBack02Renderer.gameObject.SetActive(value: true);
			// The remove-ads button appears only while adsRemoved is false.
			if (!adsRemoved)
			{
				buttonRemoveAdsRenderer.gameObject.SetActive(value: true);
			}
			textCoinsAvailable01.gameObject.SetActive(value: true);
		}
		else if (loopMainState == SHOP_ITEMS_STATE)
		{
			eCoin02Renderer.gameObject.SetActive(value: true);
			buttonItemPurchase01Renderer.gameObject.SetActive(value: true);
			buttonItemPurchase02Renderer.gameObject.SetActive(value: true);
			buttonItemPurchase03Renderer.gameObject.SetActive(value: true);
			buttonItemPurchase04Renderer.gameObject.SetActive(value: true);
			buttonItemPurchase05Renderer.gameObject.SetActive(value: true);
			buttonItemPurchase06Renderer.gameObject.SetActive(value: true);
			buttonItemPurchase07Renderer.gameObject.SetActive(value: true);
			// The buy-coins button is shown only when isSamsungAndroidMarket is false, but it is
			// hidden unconditionally when leaving this state.
			if (!isSamsungAndroidMarket)
			{
				buttonBuyCoinsRenderer.gameObject.SetActive(value: true);
			}
			buttonBack03Renderer.gameObject.SetActive(value: true);
			textCoinsAvailable02.gameObject.SetActive(value: true);
		}
		else if (loopMainState == SHOP_COINS_STATE)
		{
			eCoin03Renderer.gameObject.SetActive(value: true);
			buttonCoinsPurchase01Renderer.gameObject.SetActive(value: true);
			buttonCoinsPurchase02Renderer.gameObject.SetActive(value: true);
			buttonCoinsPurchase03Renderer.gameObject.SetActive(value: true);
			buttonCoinsPurchase04Renderer.gameObject.SetActive(value: true);
			buttonCoinsPurchase05Renderer.gameObject.SetActive(value: true);
			buttonBack04Renderer.gameObject.SetActive(value: true);
			textCoinsAvailable03.gameObject.SetActive(value: true);
		}
		else if (loopMainState == PLAY_STATE)
		{
			buttonPauseRenderer.gameObject.SetActive(value: true);
			textPlayScore.gameObject.SetActive(value: true);
			textZombieMsg.gameObject.SetActive(value: true);
			textZombieCount.gameObject.SetActive(value: true);
			textShootLeft.gameObject.SetActive(value: true);
			textPlaytimeMsg.gameObject.SetActive(value: true);
			textPlaytimeScore.gameObject.SetActive(value: true);
		}
		else if (loopMainState == PAUSE_STATE)
		{
			buttonMenu01Renderer.gameObject.SetActive(value: true);
			buttonResume01Renderer.gameObject.SetActive(value: true);
			textPause.gameObject.SetActive(value: true);
		}
		else if (loopMainState == GAMEOVER_STATE)
		{
			eGameOverFrame01Renderer.gameObject.SetActive(value: true);
			eGameOverFrame02Renderer.gameObject.SetActive(value: true);
			eGameOverFrame03Renderer.gameObject.SetActive(value: true);
			eGameOverFrame04Renderer.gameObject.SetActive(value: true);
			eGameOverFrame05Renderer.gameObject.SetActive(value: true);
			buttonMenu02Renderer.gameObject.SetActive(value: true);
			buttonRetryRenderer.gameObject.SetActive(value: true);
			textGameOver.gameObject.SetActive(value: true);
			textStatBonusPlaytime.gameObject.SetActive(value: true);
			textStatEnemiesKilled.gameObject.SetActive(value: true);
			textStatStarsPicked.gameObject.SetActive(value: true);
			textStatCoinsCollected.gameObject.SetActive(value: true);
			textStatTotalScore.gameObject.SetActive(value: true);
		}
		// The hide pass is keyed on the state being left, so it runs even when loopMainState
		// matched none of the branches above.
		if (loopPrevState == SPLASH_STATE)
		{
			// Hiding the splash objects is skipped when the logo renderer is null. Under Unity's
			// equality this also covers a destroyed object. The name renderer is assumed to be
			// present whenever the logo renderer is.
			if (eLANBEVIALogoRenderer != null)
			{
				eLANBEVIALogoRenderer.gameObject.SetActive(value: false);
				eLANBEVIANameRenderer.gameObject.SetActive(value: false);
			}
		}
		else if (loopPrevState == MAIN_STATE)
		{
			eGameTitleRenderer.gameObject.SetActive(value: false);
			buttonStartRenderer.gameObject.SetActive(value: false);
			buttonMoreGamesRenderer.gameObject.SetActive(value: false);
			buttonSocialGamingRenderer.gameObject.SetActive(value: false);
			buttonCreditsRenderer.gameObject.SetActive(value: false);
			if (devicePlatform == PLATFORM_ANDROID || devicePlatform == PLATFORM_DESKTOP)
			{
				buttonQuitRenderer.gameObject.SetActive(value: false);
			}
		}
		else if (loopPrevState == CREDITS_STATE)
		{
			buttonClearDataRenderer.gameObject.SetActive(value: false);
			buttonHowToOnRenderer.gameObject.SetActive(value: false);
			buttonMusicOnRenderer.gameObject.SetActive(value: false);
			buttonSoundOnRenderer.gameObject.SetActive(value: false);
			buttonBack01Renderer.gameObject.SetActive(value: false);
			textGameVersion.gameObject.SetActive(value: false);
			textSpecialThanks.gameObject.SetActive(value: false);
			textThankYou_1.gameObject.SetActive(value: false);
			textThankYou_2.gameObject.SetActive(value: false);
			textThankYou_3.gameObject.SetActive(value: false);
			// The Off buttons are hidden regardless of their setting, because the show pass may
			// have activated any of them.
			buttonHowToOffRenderer.gameObject.SetActive(value: false);
			buttonMusicOffRenderer.gameObject.SetActive(value: false);
			buttonSoundOffRenderer.gameObject.SetActive(value: false);
		}
		else if (loopPrevState == STAGE_STATE)
		{
			eCoin01Renderer.gameObject.SetActive(value: false);
			// The static background persists from the main screen through the stage screen and is
			// removed only when going from stage into play. Going from stage to either shop keeps
			// it.
			if (loopMainState == PLAY_STATE)
			{
				bgStaticRenderer.gameObject.SetActive(value: false);
			}
			buttonRunRenderer.gameObject.SetActive(value: false);
			buttonShopRenderer.gameObject.SetActive(value: false);
			buttonFreeCoinsRenderer.gameObject.SetActive(value: false);
			buttonBack02Renderer.gameObject.SetActive(value: false);
			if (!adsRemoved)
			{
				buttonRemoveAdsRenderer.gameObject.SetActive(value: false);
			}
			textCoinsAvailable01.gameObject.SetActive(value: false);
		}
		else if (loopPrevState == SHOP_ITEMS_STATE)
		{
			eCoin02Renderer.gameObject.SetActive(value: false);
			buttonItemPurchase01Renderer.gameObject.SetActive(value: false);
			buttonItemPurchase02Renderer.gameObject.SetActive(value: false);
			buttonItemPurchase03Renderer.gameObject.SetActive(value: false);
			buttonItemPurchase04Renderer.gameObject.SetActive(value: false);
			buttonItemPurchase05Renderer.gameObject.SetActive(value: false);
			buttonItemPurchase06Renderer.gameObject.SetActive(value: false);
			buttonItemPurchase07Renderer.gameObject.SetActive(value: false);
			buttonBuyCoinsRenderer.gameObject.SetActive(value: false);
			buttonBack03Renderer.gameObject.SetActive(value: false);
			textCoinsAvailable02.gameObject.SetActive(value: false);
		}
		else if (loopPrevState == SHOP_COINS_STATE)
		{
			eCoin03Renderer.gameObject.SetActive(value: false);
			buttonCoinsPurchase01Renderer.gameObject.SetActive(value: false);
			buttonCoinsPurchase02Renderer.gameObject.SetActive(value: false);
			buttonCoinsPurchase03Renderer.gameObject.SetActive(value: false);
			buttonCoinsPurchase04Renderer.gameObject.SetActive(value: false);
			buttonCoinsPurchase05Renderer.gameObject.SetActive(value: false);
			buttonBack04Renderer.gameObject.SetActive(value: false);
			textCoinsAvailable03.gameObject.SetActive(value: false);
		}
		else if (loopPrevState == PLAY_STATE)
		{
			buttonPauseRenderer.gameObject.SetActive(value: false);
			// Leaving play also hides the in-game item buttons and counters, even though this
			// method never activates them.
			buttonLifeUpInGameRenderer.gameObject.SetActive(value: false);
			buttonInvincibilityInGameRenderer.gameObject.SetActive(value: false);
			buttonChainsawInGameRenderer.gameObject.SetActive(value: false);
			buttonShotgunInGameRenderer.gameObject.SetActive(value: false);
			textPlayScore.gameObject.SetActive(value: false);
			textZombieMsg.gameObject.SetActive(value: false);
			textZombieCount.gameObject.SetActive(value: false);
			textShootLeft.gameObject.SetActive(value: false);
			textPlaytimeMsg.gameObject.SetActive(value: false);
			textPlaytimeScore.gameObject.SetActive(value: false);
			textLifeUpMsg.gameObject.SetActive(value: false);
			textLifeUpCount.gameObject.SetActive(value: false);
			textInvincibilityCount.gameObject.SetActive(value: false);
			textChainsawCount.gameObject.SetActive(value: false);
			textShotgunCount.gameObject.SetActive(value: false);
		}
		else if (loopPrevState == PAUSE_STATE)
		{
			buttonMenu01Renderer.gameObject.SetActive(value: false);
			buttonResume01Renderer.gameObject.SetActive(value: false);
			textPause.gameObject.SetActive(value: false);
		}
		else if (loopPrevState == GAMEOVER_STATE)
		{
			eGameOverFrame01Renderer.gameObject.SetActive(value: false);
			eGameOverFrame02Renderer.gameObject.SetActive(value: false);
			eGameOverFrame03Renderer.gameObject.SetActive(value: false);
			eGameOverFrame04Renderer.gameObject.SetActive(value: false);
			eGameOverFrame05Renderer.gameObject.SetActive(value: false);
			buttonMenu02Renderer.gameObject.SetActive(value: false);
			buttonRetryRenderer.gameObject.SetActive(value: false);
			textGameOver.gameObject.SetActive(value: false);
			textStatBonusPlaytime.gameObject.SetActive(value: false);
			textStatEnemiesKilled.gameObject.SetActive(value: false);
			textStatStarsPicked.gameObject.SetActive(value: false);
			textStatCoinsCollected.gameObject.SetActive(value: false);
			textStatTotalScore.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Every read supplies a default, so missing keys produce a complete set of field values. The
	/// method ends with PlayerPrefs.Save, which also persists anything written just before it is
	/// called.
	/// </summary>
	private void InitUserData()
	{
		// On a first launch, need_coins is set to 1, so needFetchingCoins becomes true further
		// down.
		if (PlayerPrefs.GetInt("first_launch", 0) == 0)
		{
			PlayerPrefs.SetInt("first_launch", 1);
			PlayerPrefs.SetInt("need_coins", 1);
		}
		// Missing setting keys default to 1 (on), matching the == 1 tests in ActivateUI.
		enableHowToPlay = PlayerPrefs.GetInt("howToOn", 1);
		enableMusic = PlayerPrefs.GetInt("musicOn", 1);
		enableSound = PlayerPrefs.GetInt("soundOn", 1);
		int num = 0;
		bool flag = true;
		// The array length comes from HOW_TO_COUNT. If that count is 0, the loop never clears
		// flag, and how-to is switched off below.
		howToTextsNeededList = new int[HOW_TO_COUNT];
		for (num = 0; num < howToTextsNeededList.Length; num++)
		{
			howToTextsNeededList[num] = PlayerPrefs.GetInt("howTo" + num + "-show", 0);
			// A stored 1 is rewritten to 0 in memory only. The flag survives only if every entry
			// is something other than 0 or 1; for example, entries {2, 2} keep it true, while {2,
			// 1} clear it.
			if (howToTextsNeededList[num] == 1)
			{
				howToTextsNeededList[num] = 0;
			}
			if (howToTextsNeededList[num] == 0)
			{
				flag = false;
			}
		}
		// When flag survives, how-to is turned off and that choice is written back to the howToOn
		// key.
		if (flag)
		{
			enableHowToPlay = 0;
			PlayerPrefs.SetInt("howToOn", enableHowToPlay);
		}
		// Any nonzero value under this key sets adsRemoved.
		if (PlayerPrefs.GetInt("zafterme_content_1_no.ads", 0) == 0)
		{
			adsRemoved = false;
		}
		else
		{
			adsRemoved = true;
		}
		// Upgrade levels default to 1, and item stocks default to 18, 30 and 3 when their keys are
		// absent.
		coinsLevel = PlayerPrefs.GetInt("coinsLevel", 1);
		starsFrequencyLevel = PlayerPrefs.GetInt("starsFrequencyLevel", 1);
		magnetDurationLevel = PlayerPrefs.GetInt("magnetDurationLevel", 1);
		invincibilityDurationLevel = PlayerPrefs.GetInt("invincibilityDurationLevel", 1);
		chainsawCount = PlayerPrefs.GetInt("chainsawCount", 18);
		shotgunCount = PlayerPrefs.GetInt("shotgunCount", 30);
		lifeCount = PlayerPrefs.GetInt("lifeCount", 3);
		// Only the exact value 1 requests fetching. ClearUserData writes 2 when no fetch is
		// needed, and that value reads as false here.
		if (PlayerPrefs.GetInt("need_coins", 0) == 1)
		{
			needFetchingCoins = true;
		}
		else
		{
			needFetchingCoins = false;
		}
		metroReachedAch = PlayerPrefs.GetInt("metroReachedAch", 0);
		sunsetReachedAch = PlayerPrefs.GetInt("sunsetReachedAch", 0);
		nightReachedAch = PlayerPrefs.GetInt("nightReachedAch", 0);
		dawnReachedAch = PlayerPrefs.GetInt("dawnReachedAch", 0);
		zombiesSmashedCount = PlayerPrefs.GetInt("zombiesSmashedCount", 1);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Anything it writes back before DeleteAll's effects reach InitUserData survives the reset.
	/// Keys it does not rewrite return to the defaults in InitUserData. These include the how-to,
	/// music and sound settings and the per-text how-to keys.
	/// </summary>
	private void ClearUserData()
	{
		LoopHandler loopHandler = this;
		// Reading with a default of 1 means a missing key is restored as 1. Because of that, the
		// first-launch branch in InitUserData does not fire after a clear.
		int firstLaunch = PlayerPrefs.GetInt("first_launch", 1);
		// DeleteAll removes every key, so each value that must be kept is captured in fields or
		// locals before this call and written back after it.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetInt("first_launch", firstLaunch);
		// need_coins is written as 1 or 2 to reflect the current field, so InitUserData restores
		// the same needFetchingCoins value.
		if (needFetchingCoins)
		{
			PlayerPrefs.SetInt("need_coins", 1);
		}
		else
		{
			PlayerPrefs.SetInt("need_coins", 2);
		}
		PlayerPrefs.SetInt("availableCoins", availableCoins);
		// The ad-removal state is written back so that the wipe does not undo it.
		if (adsRemoved)
		{
			PlayerPrefs.SetInt("zafterme_content_1_no.ads", 1);
		}
		else
		{
			PlayerPrefs.SetInt("zafterme_content_1_no.ads", 0);
		}
		PlayerPrefs.SetInt("coinsLevel", coinsLevel);
		PlayerPrefs.SetInt("starsFrequencyLevel", starsFrequencyLevel);
		PlayerPrefs.SetInt("magnetDurationLevel", magnetDurationLevel);
		PlayerPrefs.SetInt("invincibilityDurationLevel", invincibilityDurationLevel);
		PlayerPrefs.SetInt("chainsawCount", chainsawCount);
		PlayerPrefs.SetInt("shotgunCount", shotgunCount);
		PlayerPrefs.SetInt("lifeCount", lifeCount);
		PlayerPrefs.SetInt("metroReachedAch", metroReachedAch);
		PlayerPrefs.SetInt("sunsetReachedAch", sunsetReachedAch);
		PlayerPrefs.SetInt("nightReachedAch", nightReachedAch);
		PlayerPrefs.SetInt("dawnReachedAch", dawnReachedAch);
		PlayerPrefs.SetInt("zombiesSmashedCount", zombiesSmashedCount);
		// The reload re-reads the values just written and persists them through InitUserData's
		// Save. Settings come back as 1, since their keys are gone. How-to also ends at 1 unless
		// HOW_TO_COUNT is 0, because every per-text key reads 0 and clears the flag.
		loopHandler.InitUserData();
		SocialGaming.ClearSocialGamingData();
		if (devicePlatform == PLATFORM_ANDROID)
		{
			EtceteraAndroid.resetAskForReview();
		}
		else if (devicePlatform == PLATFORM_IOS)
		{
		}
		// These only hide Off buttons for settings that are now on. They never activate one, so
		// they assume the credits screen's On buttons are already showing.
		if (enableHowToPlay == 1)
		{
			buttonHowToOffRenderer.gameObject.SetActive(value: false);
		}
		if (enableMusic == 1)
		{
			buttonMusicOffRenderer.gameObject.SetActive(value: false);
		}
		if (enableSound == 1)
		{
			buttonSoundOffRenderer.gameObject.SetActive(value: false);
		}
		// Menu music is restarted and the clear-data sound effect is played only if the reloaded
		// settings allow them.
		if (enableMusic == 1)
		{
			AudioManager.PlayMusic(AudioManager.MENU_MUSIC);
		}
		if (enableSound == 1)
		{
			AudioManager.PlaySoundFX(AudioManager.UI_CLEAR_DATA);
		}
	}
}
