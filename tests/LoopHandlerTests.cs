/*
 * Covers the game's main loop handler by launching the game scene and driving its menus as a
 * player would. Each test starts from fresh saved data and may write integer preferences before
 * the first frame. It then calls ButtonTouched on renderers and runs frames in between. State
 * lives in static fields of LoopHandler, SocialGaming, PlayerHandler, StageHandler and
 * ScoreHandler. The tests read those fields, and also set them directly to force a case such as a
 * death, a coin change or a market flag.
 */
using Prime31;
using UnityEngine;
using Xunit;

public class LoopHandlerTests
{
  /// <summary>
  /// The pairs are written after Fresh.Scene has deleted the saved-data file and before any frame
  /// runs. The one frame that follows then reads them at start as if an earlier session had saved
  /// them. Test 65 relies on this: the seeded coins and lives are already loaded after Launch
  /// returns.
  /// </summary>
  private static GameScene Launch(RuntimePlatform platform, params (string key, int value)[] saved)
  {
    GameScene scene = Fresh.Scene(platform);
    foreach ((string key, int value) in saved)
      PlayerPrefs.SetInt(key, value);
    Fresh.Frames(1);
    return scene;
  }

  /// <summary>
  /// Waits up to 5 s of game time for the main screen, which gives room for the splash (test 78
  /// bounds it by SPLASH_TIME plus 0.5 s). RunUntil fails the test if the main screen never comes.
  /// </summary>
  private static GameScene AtMain(RuntimePlatform platform, params (string key, int value)[] saved)
  {
    GameScene scene = Launch(platform, saved);
    Fresh.RunUntil(() => LoopHandler.loopMainState == LoopHandler.MAIN_STATE, 5);
    return scene;
  }

  /// <summary>
  /// Reads activeSelf, so it reports only the element's own flag and not whether a parent is
  /// hidden. That is why the logo check at 75 also tests the renderer's enabled flag.
  /// </summary>
  private static bool On(Component element) => element.gameObject.activeSelf;

  [Fact]
  public void StartLoadsDataStartsSessionAndShowsSplashThenMain()
  {
    // On Android a launch with 120 coins and 5 lives shows 120 on all three coin labels. It raises
    // no coins alert, because nothing rose after loading. It is signed in to Play Games with the
    // session CONNECTED, and it has no GameCenterManager object. The logo is shown while the title
    // is not.
    GameScene scene = Launch(RuntimePlatform.Android, ("availableCoins", 120), ("lifeCount", 5));
    LoopHandler loop = scene.loop;
    Assert.Equal(5, LoopHandler.lifeCount);
    Assert.Equal(120, LoopHandler.availableCoins);
    Assert.All(new[] { loop.textCoinsAvailable01, loop.textCoinsAvailable02, loop.textCoinsAvailable03 }, t => Assert.Equal("120", t.text));
    Assert.Null(EtceteraAndroid.lastAlert);
    Assert.True(PlayGameServices.isSignedIn());
    Assert.Equal(SocialGaming.CONNECTED, SocialGaming.state);
    Assert.Null(GameObject.Find("GameCenterManager"));
    Assert.Equal(LoopHandler.SPLASH_STATE, LoopHandler.loopMainState);
    Assert.True(On(loop.eLANBEVIALogoRenderer) && loop.eLANBEVIALogoRenderer.enabled);
    Assert.False(On(loop.eGameTitleRenderer));

    // The splash must last at least SPLASH_TIME of game time and end within 0.5 s, which is 15
    // frames at 30 fps, after it. The main screen then swaps the logo for the title and start
    // button.
    Fresh.RunUntil(() => LoopHandler.loopMainState == LoopHandler.MAIN_STATE, LoopHandler.SPLASH_TIME + 0.5f);
    Assert.True(Time.time >= LoopHandler.SPLASH_TIME);
    Assert.True(On(loop.eGameTitleRenderer) && On(loop.buttonStartRenderer));
    Assert.False(On(loop.eLANBEVIALogoRenderer));
    Assert.Null(EtceteraAndroid.lastAlert);
  }

  [Fact]
  public void ButtonsLeadToTheirScreensShowingTheirElementsAndHidingThePrevious()
  {
    // The local Touch helper presses one button, then checks the resulting state, one element that
    // must now be shown and one that must now be hidden.
    LoopHandler loop = AtMain(RuntimePlatform.Android).loop;
    void Touch(Renderer button, int state, Component shown, Component hidden)
    {
      loop.ButtonTouched(button);
      Assert.Equal(state, LoopHandler.loopMainState);
      Assert.True(On(shown), shown.name + " shown");
      Assert.False(On(hidden), hidden.name + " hidden");
    }
    Assert.True(On(loop.buttonQuitRenderer) && On(loop.buttonSocialGamingRenderer));

    // With default settings all on, the credits screen shows the on buttons and the version text
    // and hides every off button.
    Touch(loop.buttonCreditsRenderer, LoopHandler.CREDITS_STATE, loop.buttonClearDataRenderer, loop.buttonStartRenderer);
    Assert.True(On(loop.buttonMusicOnRenderer) && On(loop.textGameVersion));
    Assert.False(On(loop.buttonHowToOffRenderer) || On(loop.buttonMusicOffRenderer) || On(loop.buttonSoundOffRenderer));
    Touch(loop.buttonBack01Renderer, LoopHandler.MAIN_STATE, loop.buttonStartRenderer, loop.buttonClearDataRenderer);
    Assert.False(On(loop.buttonMusicOnRenderer));
    Touch(loop.buttonStartRenderer, LoopHandler.STAGE_STATE, loop.buttonRunRenderer, loop.eGameTitleRenderer);
    Assert.True(On(loop.buttonRemoveAdsRenderer) && On(loop.textCoinsAvailable01) && On(loop.bgStaticRenderer));
    Assert.False(On(loop.buttonQuitRenderer));
    Touch(loop.buttonBack02Renderer, LoopHandler.MAIN_STATE, loop.eGameTitleRenderer, loop.buttonRunRenderer);
    Assert.False(On(loop.buttonRemoveAdsRenderer));
    // A bare press of start goes back to the stage screen, so that the shop is reachable from
    // there.
    loop.ButtonTouched(loop.buttonStartRenderer);
    Touch(loop.buttonShopRenderer, LoopHandler.SHOP_ITEMS_STATE, loop.buttonItemPurchase07Renderer, loop.buttonRunRenderer);
    Touch(loop.buttonBuyCoinsRenderer, LoopHandler.SHOP_COINS_STATE, loop.buttonCoinsPurchase05Renderer, loop.buttonItemPurchase07Renderer);
    // Back from the coins shop returns to the items shop, and back from the items shop returns to
    // the stage screen.
    Touch(loop.buttonBack04Renderer, LoopHandler.SHOP_ITEMS_STATE, loop.textCoinsAvailable02, loop.buttonCoinsPurchase05Renderer);
    Touch(loop.buttonBack03Renderer, LoopHandler.STAGE_STATE, loop.buttonRunRenderer, loop.buttonItemPurchase01Renderer);
    // Entering play shows the pause button and score and hides the static background and the coin
    // label.
    Touch(loop.buttonRunRenderer, LoopHandler.PLAY_STATE, loop.buttonPauseRenderer, loop.buttonRunRenderer);
    Assert.True(On(loop.textPlayScore));
    Assert.False(On(loop.bgStaticRenderer) || On(loop.textCoinsAvailable01));
    Touch(loop.buttonPauseRenderer, LoopHandler.PAUSE_STATE, loop.buttonResume01Renderer, loop.buttonPauseRenderer);
    Assert.True(LoopHandler.gameInPause && On(loop.textPause));
    Touch(loop.buttonResume01Renderer, LoopHandler.PLAY_STATE, loop.buttonPauseRenderer, loop.buttonResume01Renderer);
    Assert.False(LoopHandler.gameInPause);
    // Pausing again makes the menu button reachable. Going to the menu from a pause must also
    // clear gameInPause.
    loop.ButtonTouched(loop.buttonPauseRenderer);
    Touch(loop.buttonMenu01Renderer, LoopHandler.MAIN_STATE, loop.buttonStartRenderer, loop.buttonMenu01Renderer);
    Assert.False(LoopHandler.gameInPause);
  }

  [Fact]
  public void ElementsFollowPlatformMarketAndSettings()
  {
    // iPhone launch with every setting saved as 0 and the no-ads key saved as 1. The Samsung
    // market flag is set after the first frame, before the main screen comes.
    LoopHandler loop = Launch(RuntimePlatform.IPhonePlayer, ("howToOn", 0), ("musicOn", 0), ("soundOn", 0), ("zafterme_content_1_no.ads", 1)).loop;
    LoopHandler.isSamsungAndroidMarket = true;
    Fresh.RunUntil(() => LoopHandler.loopMainState == LoopHandler.MAIN_STATE, 5);
    Assert.True(On(loop.buttonStartRenderer));
    // On this platform the main screen shows neither quit nor the social button.
    Assert.False(On(loop.buttonQuitRenderer) || On(loop.buttonSocialGamingRenderer));

    loop.ButtonTouched(loop.buttonCreditsRenderer);
    // With settings off, the credits screen has both the on and the off buttons active.
    Assert.True(On(loop.buttonHowToOnRenderer) && On(loop.buttonMusicOnRenderer) && On(loop.buttonSoundOnRenderer));
    Assert.True(On(loop.buttonHowToOffRenderer) && On(loop.buttonMusicOffRenderer) && On(loop.buttonSoundOffRenderer));
    // The flag is set while on credits, and the social button appears on the way back to main. So
    // main-screen visibility is decided when that screen is entered.
    LoopHandler.samsungSocialGaming = true;
    loop.ButtonTouched(loop.buttonBack01Renderer);
    Assert.True(On(loop.buttonSocialGamingRenderer));
    Assert.False(On(loop.buttonMusicOffRenderer));

    loop.ButtonTouched(loop.buttonStartRenderer);
    Assert.True(On(loop.buttonRunRenderer));
    // The saved no-ads purchase keeps the remove-ads button hidden on the stage screen.
    Assert.False(On(loop.buttonRemoveAdsRenderer));
  }

  [Fact]
  public void SavedDataGivesDefaultsAsksCoinsOnFirstLaunchComesBackAtRelaunchAndSwitchesHowToWhenAllTipsDone()
  {
    // Empty data gives 18 chainsaws, 30 shotguns, 3 lives and every setting on. It also asks for
    // coins to be fetched, as on a first launch.
    GameScene scene = Launch(RuntimePlatform.Android);
    Assert.Equal((18, 30, 3), (LoopHandler.chainsawCount, LoopHandler.shotgunCount, LoopHandler.lifeCount));
    Assert.Equal((1, 1, 1), (LoopHandler.enableHowToPlay, LoopHandler.enableMusic, LoopHandler.enableSound));
    Assert.True(LoopHandler.needFetchingCoins);
    // SaveData stores the changed counts. After the relaunch, availableCoins is 12, the 12
    // collected this run added to none, and first_launch has been saved as 1.
    LoopHandler.chainsawCount = 7;
    ScoreHandler.coinsCollectedCount = 12;
    scene.stage.SaveData();

    // Relaunch keeps the file that SaveData wrote. The frame runs start, which reads it.
    Fresh.Scene(relaunch: true);
    Fresh.Frames(1);
    Assert.Equal((12, 7, 3, 1), (LoopHandler.availableCoins, LoopHandler.chainsawCount, LoopHandler.lifeCount, PlayerPrefs.GetInt("first_launch", 0)));

    // A plain Launch wipes data again. With first_launch at 1 no coin fetch is asked for, and tip
    // counts of 2, 2 and 1 leave how-to on.
    Launch(RuntimePlatform.Android, ("first_launch", 1), ("howTo0-show", 2), ("howTo1-show", 2), ("howTo2-show", 1));
    Assert.False(LoopHandler.needFetchingCoins);
    Assert.Equal(1, LoopHandler.enableHowToPlay);

    // Tip counts of 2, 5 and 2 switch how-to off and save howToOn as 0.
    Launch(RuntimePlatform.Android, ("howTo0-show", 2), ("howTo1-show", 5), ("howTo2-show", 2));
    Assert.Equal(0, LoopHandler.enableHowToPlay);
    Assert.Equal(0, PlayerPrefs.GetInt("howToOn", 1));
  }

  [Fact]
  public void ClearDataKeepsProgressAndResetsSettingsSocialFlagsAndReview()
  {
    // The seeded per-player metro flag is loaded into SocialGaming as 1 on reaching the main
    // screen.
    GameScene scene = AtMain(RuntimePlatform.Android, ("first_launch", 1), ("need_coins", 0), ("availableCoins", 70),
      ("chainsawCount", 5), ("lifeCount", 2), ("coinsLevel", 3), ("metroReachedAch", 1), ("local_player-zam_metro_reached", 1),
      ("musicOn", 0), ("soundOn", 0), ("howTo0-show", 2), ("howTo1-show", 2), ("howTo2-show", 2));
    LoopHandler loop = scene.loop;
    Assert.Equal(1, SocialGaming.METRO_REACHED);
    loop.ButtonTouched(loop.buttonCreditsRenderer);
    Assert.True(On(loop.buttonMusicOffRenderer));

    // Clear data keeps coins, items, lives, coins level and the metro achievement, both in memory
    // and in the file. It resets all three settings to on and the in-memory metro flag to 0,
    // resets the review prompt once, and plays the menu music and the clear-data sound.
    loop.ButtonTouched(loop.buttonClearDataRenderer);
    Assert.Equal((70, 5, 2, 3, 1), (LoopHandler.availableCoins, LoopHandler.chainsawCount, LoopHandler.lifeCount, LoopHandler.coinsLevel, LoopHandler.metroReachedAch));
    Assert.Equal(70, PlayerPrefs.GetInt("availableCoins", 0));
    Assert.False(LoopHandler.needFetchingCoins);
    Assert.Equal((1, 1, 1), (LoopHandler.enableHowToPlay, LoopHandler.enableMusic, LoopHandler.enableSound));
    Assert.False(On(loop.buttonHowToOffRenderer) || On(loop.buttonMusicOffRenderer) || On(loop.buttonSoundOffRenderer));
    Assert.True(On(loop.buttonMusicOnRenderer));
    Assert.Equal(0, SocialGaming.METRO_REACHED);
    Assert.Equal(1, EtceteraAndroid.reviewPromptResets);
    Assert.Equal("menu music", scene.audio.musicSource.clip.name);
    Assert.True(scene.audio.musicSource.isPlaying);
    Assert.Equal("clear data sound", scene.audio.soundFxSource.clip.name);
    Assert.True(scene.audio.soundFxSource.isPlaying);
  }

  [Fact]
  public void CoinsEarnedAlertOnceOnRiseAndRefreshLabelsSilentlyOnFall()
  {
    // 100 coins are loaded. Raising them to 150 gives on the next frame one alert for the
    // difference, 150 − 100 = 50, and all labels read 150.
    LoopHandler loop = Launch(RuntimePlatform.Android, ("availableCoins", 100)).loop;
    TextMesh[] labels = { loop.textCoinsAvailable01, loop.textCoinsAvailable02, loop.textCoinsAvailable03 };
    LoopHandler.availableCoins = 150;
    Fresh.Frames(1);
    Assert.Equal("New Reward: You earned 50 Coins!! [Ok]", EtceteraAndroid.lastAlert);
    Assert.All(labels, t => Assert.Equal("150", t.text));

    // The alert is cleared to show that two more frames at 150 do not raise it again.
    EtceteraAndroid.lastAlert = null;
    Fresh.Frames(2);
    Assert.Null(EtceteraAndroid.lastAlert);
    // A fall to 120 updates the labels on the next frame without any alert.
    LoopHandler.availableCoins = 120;
    Fresh.Frames(1);
    Assert.Null(EtceteraAndroid.lastAlert);
    Assert.All(labels, t => Assert.Equal("120", t.text));
  }

  [Fact]
  public void RunStartsPausesUsesLifeUpEndsOnDeathRetriesAndReturnsToMenu()
  {
    LoopHandler loop = AtMain(RuntimePlatform.Android).loop;
    loop.ButtonTouched(loop.buttonStartRenderer);
    loop.ButtonTouched(loop.buttonRunRenderer);
    // Fresh data means a first run. Once the stage updates, the life-up button shows the 3 default
    // lives.
    Fresh.RunUntil(() => StageHandler.stageState == StageHandler.UPDATING, 5);
    Assert.True(On(loop.buttonLifeUpInGameRenderer));
    Assert.Equal("3", loop.textLifeUpCount.text);
    // Using life-up sets the player flag, takes one life and saves the new count of 2 at once.
    loop.ButtonTouched(loop.buttonLifeUpInGameRenderer);
    Assert.True(PlayerHandler.enableLifeUp);
    Assert.Equal(2, LoopHandler.lifeCount);
    Assert.Equal(2, PlayerPrefs.GetInt("lifeCount", 0));
    Assert.False(On(loop.buttonLifeUpInGameRenderer));

    // On a first run the how-to pause arrives within one second of updating.
    Fresh.RunUntil(() => LoopHandler.gameInPause, 1);
    Assert.Equal(LoopHandler.PAUSE_STATE, LoopHandler.loopMainState);
    loop.ButtonTouched(loop.buttonResume01Renderer);
    Assert.False(LoopHandler.gameInPause);

    // The first death is absorbed by the active life-up: play goes on and the flag is used up.
    // Three frames give room for the player to be made again.
    PlayerHandler.causeOfDeath = 1;
    Fresh.Frames(3);
    Assert.Equal(LoopHandler.PLAY_STATE, LoopHandler.loopMainState);
    Assert.False(PlayerHandler.enableLifeUp);

    // With no life-up left, a death ends the run. The best score posted is the integer part of
    // currentScore.
    PlayerHandler.causeOfDeath = 1;
    Fresh.Frames(1);
    Assert.Equal(LoopHandler.GAMEOVER_STATE, LoopHandler.loopMainState);
    Assert.Equal((long) (int) ScoreHandler.currentScore, PlayGameServices.bestScores["LEADERBOARD_HIGH_SCORE_ID"]);
    Assert.True(On(loop.buttonRetryRenderer) && On(loop.textGameOver));
    Assert.False(On(loop.buttonPauseRenderer));

    // With no lives left, the retried run does not offer the life-up button.
    LoopHandler.lifeCount = 0;
    loop.ButtonTouched(loop.buttonRetryRenderer);
    Assert.Equal(LoopHandler.PLAY_STATE, LoopHandler.loopMainState);
    Fresh.RunUntil(() => StageHandler.stageState == StageHandler.UPDATING, 5);
    Assert.False(On(loop.buttonLifeUpInGameRenderer));
    PlayerHandler.causeOfDeath = 1;
    Fresh.Frames(1);
    Assert.Equal(LoopHandler.GAMEOVER_STATE, LoopHandler.loopMainState);

    // Going to the menu from game over hides retry. Two frames later the stage has returned to
    // NONE.
    loop.ButtonTouched(loop.buttonMenu02Renderer);
    Assert.Equal(LoopHandler.MAIN_STATE, LoopHandler.loopMainState);
    Assert.False(On(loop.buttonRetryRenderer));
    Fresh.Frames(2);
    Assert.Equal(StageHandler.NONE, StageHandler.stageState);
  }
}
