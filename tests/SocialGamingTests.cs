/*
 * Covers the static SocialGaming layer over PlayGameServices, whose signed-in player id, best
 * scores and unlocked-achievement list show what was sent. Each test starts from Fresh.Scene, and
 * most call InitGameSession(PLAY_GAMES), which signs in as Me. Per-player progress is kept in
 * PlayerPrefs under the player id, a dash and the achievement or board id. In these tests 1 marks
 * an achievement sent, 2 one the service confirmed and 0 one reported incomplete, while a board
 * key holds a failed score. Event methods move the connection state between CONNECTED and
 * DISCONNECTED and set or clear playerIdentifier.
 */
using System;
using System.IO;
using System.Linq;
using Prime31;
using UnityEngine;
using Xunit;

public class SocialGamingTests
{
  /// <summary>
  /// All eight achievement ids, four areas then four smash levels, used to check every flag at
  /// once.
  /// </summary>
  private static readonly string[] AchIds =
  {
    SocialGaming.METRO_ACH_ID, SocialGaming.SUNSET_ACH_ID, SocialGaming.NIGHT_ACH_ID, SocialGaming.DAWN_ACH_ID,
    SocialGaming.SMASH_NOVICE_ACH_ID, SocialGaming.SMASH_ADVANCE_ACH_ID, SocialGaming.SMASH_EXPERT_ACH_ID, SocialGaming.SMASH_MASTER_ACH_ID,
  };

  /// <summary>
  /// The id a sign-in through PlayGameServices yields.
  /// </summary>
  private static string Me => PlayGameServices.LocalPlayerId;

  [Fact]
  public void EachPlatformStartsItsSession()
  {
    Fresh.Scene();
    // Flags saved before the session starts are loaded only for the player who signs in. Here
    // SUNSET_REACHED becomes 2 and the count is 1, while the other player's flag is ignored.
    PlayerPrefs.SetInt(Me + "-" + SocialGaming.SUNSET_ACH_ID, 2);
    PlayerPrefs.SetInt("other-" + SocialGaming.METRO_ACH_ID, 2);
    SocialGaming.InitGameSession(SocialGaming.PLAY_GAMES);
    Assert.Equal(SocialGaming.CONNECTED, SocialGaming.state);
    Assert.Equal(Me, SocialGaming.playerIdentifier);
    Assert.Equal(2, SocialGaming.SUNSET_REACHED);
    Assert.Equal(1, SocialGaming.GetUnlockedAchievementsCount());

    Fresh.Scene();
    // Starting a HEY_ZAP session leaves it disconnected and signs nobody in.
    SocialGaming.InitGameSession(SocialGaming.HEY_ZAP);
    Assert.Equal(SocialGaming.DISCONNECTED, SocialGaming.state);
    Assert.Null(PlayGameServices.signedInPlayerId);

    Fresh.Scene();
    PlayGameServices.signedInPlayerId = Me;
    // An unknown platform number sends nothing and counts nothing, even though signed in with
    // flags set. METRO_REACHED of 2 still counts 0, and SUNSET_REACHED stays 0.
    SocialGaming.InitGameSession(99);
    SocialGaming.METRO_REACHED = 2;
    LoopHandler.sunsetReachedAch = 1;
    SocialGaming.UpdateSocialGaming();
    SocialGaming.PostScore(500, SocialGaming.HIGHSCORES_LB_ID);
    Assert.Equal(0, SocialGaming.GetUnlockedAchievementsCount());
    Assert.Equal(0, SocialGaming.SUNSET_REACHED);
    Assert.False(SocialGaming.IsPlayerAuthenticated());
    Assert.False(SocialGaming.CheckConnectionToGooglePlus());
    Assert.Empty(PlayGameServices.bestScores);
    Assert.Empty(PlayGameServices.unlockedAchievements);
  }

  [Fact]
  public void SignInSignOutAndFailureMoveTheState()
  {
    Fresh.Scene();
    SocialGaming.InitGameSession(SocialGaming.PLAY_GAMES);
    Assert.True(SocialGaming.IsPlayerAuthenticated());
    Assert.True(SocialGaming.CheckConnectionToGooglePlus());

    // Signing out at the service makes both checks fail. The checks themselves move the state to
    // DISCONNECTED and clear the identifier.
    PlayGameServices.signedInPlayerId = null;
    Assert.False(SocialGaming.IsPlayerAuthenticated());
    Assert.False(SocialGaming.CheckConnectionToGooglePlus());
    Assert.Equal(SocialGaming.DISCONNECTED, SocialGaming.state);
    Assert.Equal("", SocialGaming.playerIdentifier);

    // AuthenticatePlayer signs in again and sets CONNECTED and the id.
    SocialGaming.AuthenticatePlayer();
    Assert.Equal(Me, PlayGameServices.signedInPlayerId);
    Assert.Equal(SocialGaming.CONNECTED, SocialGaming.state);
    Assert.Equal(Me, SocialGaming.playerIdentifier);

    // Failure disconnects, success connects with the given id, and sign-out clears it.
    SocialGaming.AuthenticationFailedEvent("error");
    Assert.Equal(SocialGaming.DISCONNECTED, SocialGaming.state);
    SocialGaming.AuthenticationSucceededEvent("p2");
    Assert.Equal(SocialGaming.CONNECTED, SocialGaming.state);
    Assert.Equal("p2", SocialGaming.playerIdentifier);
    SocialGaming.UserSignedOutEvent();
    Assert.Equal(SocialGaming.DISCONNECTED, SocialGaming.state);
    Assert.Equal("", SocialGaming.playerIdentifier);

    // The handlers named for Game Center move the state the same way while on Play Games.
    SocialGaming.PlayerAuthenticated();
    Assert.Equal(SocialGaming.CONNECTED, SocialGaming.state);
    SocialGaming.PlayerFailedToAuthenticate("error");
    Assert.Equal(SocialGaming.DISCONNECTED, SocialGaming.state);
    SocialGaming.AuthenticationSucceededEvent("p3");
    SocialGaming.PlayerLoggedOut();
    Assert.Equal(SocialGaming.DISCONNECTED, SocialGaming.state);
    Assert.Equal("", SocialGaming.playerIdentifier);
  }

  [Fact]
  public void ScoreGoesOnlyToHighScoreBoardWhileSignedIn()
  {
    Fresh.Scene();
    SocialGaming.InitGameSession(SocialGaming.PLAY_GAMES);
    // A score for another board is never sent, and one for the high-score board is not sent while
    // signed out.
    SocialGaming.PostScore(300, "other_board");
    PlayGameServices.signedInPlayerId = null;
    SocialGaming.PostScore(400, SocialGaming.HIGHSCORES_LB_ID);
    Assert.Empty(PlayGameServices.bestScores);

    PlayGameServices.signedInPlayerId = Me;
    SocialGaming.PostScore(500, SocialGaming.HIGHSCORES_LB_ID);
    // Exactly one entry: the high-score board's post under its service key.
    Assert.Equal(500, Assert.Single(PlayGameServices.bestScores, p => p.Key == "LEADERBOARD_HIGH_SCORE_ID").Value);
  }

  [Fact]
  public void FailedScoreIsKeptPerPlayerAndResent()
  {
    Fresh.Scene();
    SocialGaming.InitGameSession(SocialGaming.PLAY_GAMES);
    string key = Me + "-" + SocialGaming.HIGHSCORES_LB_ID;
    // A failed report saves the score under the current player's key. A later failed 700 leaves
    // the saved 900 in place.
    SocialGaming.scoreStage01ToPost = 900;
    SocialGaming.ReportScoreFailed("error");
    SocialGaming.scoreStage01ToPost = 700;
    SocialGaming.ReportScoreFailed("error");
    Assert.Equal(900, PlayerPrefs.GetInt(key, 0));

    // Another player's failure goes under that player's own key and leaves Me's 900 untouched.
    SocialGaming.AuthenticationSucceededEvent("p2");
    SocialGaming.scoreStage01ToPost = 100;
    SocialGaming.ReportScoreFailed("error");
    Assert.Equal(100, PlayerPrefs.GetInt("p2-" + SocialGaming.HIGHSCORES_LB_ID, 0));
    Assert.Equal(900, PlayerPrefs.GetInt(key, 0));

    // Authenticating as Me again resends the 900 kept for Me.
    SocialGaming.AuthenticationSucceededEvent(Me);
    SocialGaming.PlayerAuthenticated();
    Assert.Equal(900, PlayGameServices.bestScores["LEADERBOARD_HIGH_SCORE_ID"]);

    // Finishing another board keeps the saved score. Finishing the high-score board clears the key
    // to 0 and the pending score, so a further authentication resends nothing.
    SocialGaming.ReportScoreFinished("other_board");
    Assert.Equal(900, PlayerPrefs.GetInt(key, 0));
    SocialGaming.ReportScoreFinished(SocialGaming.HIGHSCORES_LB_ID);
    Assert.Equal(0, PlayerPrefs.GetInt(key, -1));
    Assert.Equal(0, SocialGaming.scoreStage01ToPost);
    PlayGameServices.bestScores.Clear();
    SocialGaming.PlayerAuthenticated();
    Assert.Empty(PlayGameServices.bestScores);
  }

  [Fact]
  public void ProgressUnlocksEachAchievementOncePerPlayer()
  {
    Fresh.Scene();
    SocialGaming.InitGameSession(SocialGaming.PLAY_GAMES);
    // While signed out and while CONNECTING, updating sends nothing and writes no flag. The
    // dash-only key shows no flag was kept for an empty player id.
    SocialGaming.UserSignedOutEvent();
    LoopHandler.metroReachedAch = 1;
    LoopHandler.zombiesSmashedCount = 500;
    SocialGaming.UpdateSocialGaming();
    SocialGaming.state = SocialGaming.CONNECTING;
    SocialGaming.UpdateSocialGaming();
    Assert.Empty(PlayGameServices.unlockedAchievements);
    Assert.Equal(0, SocialGaming.GetUnlockedAchievementsCount());
    Assert.Equal(-1, PlayerPrefs.GetInt("-" + SocialGaming.METRO_ACH_ID, -1));

    // Metro is reset so the smash thresholds are counted first.
    LoopHandler.metroReachedAch = 0;
    SocialGaming.AuthenticationSucceededEvent(Me);
    var sent = PlayGameServices.unlockedAchievements;
    void Check(string name, int count)
    {
      SocialGaming.UpdateSocialGaming();
      Assert.Contains("ACHIEVEMENT_" + name + "_ID", sent);
      Assert.Equal(count, sent.Count);
      Assert.Equal(count, SocialGaming.GetUnlockedAchievementsCount());
    }
    string[] smash = { "NOVICE", "ADVANCE", "EXPERT", "MASTER" };
    int[] at = { 50, 125, 250, 500 };
    // For each threshold, one below sends nothing new and reaching it sends exactly one more. For
    // example, 124 still leaves 1 sent and 125 makes 2.
    for (int i = 0; i < 4; i++)
    {
      LoopHandler.zombiesSmashedCount = at[i] - 1;
      SocialGaming.UpdateSocialGaming();
      Assert.Equal(i, sent.Count);
      LoopHandler.zombiesSmashedCount = at[i];
      Check("SMASH_" + smash[i], i + 1);
    }
    // Each area flag then sends its own achievement, reaching all eight, and each saved flag is 1.
    LoopHandler.metroReachedAch = 1;
    Check("METRO", 5);
    LoopHandler.sunsetReachedAch = 1;
    Check("SUNSET", 6);
    LoopHandler.nightReachedAch = 1;
    Check("NIGHT", 7);
    LoopHandler.dawnReachedAch = 1;
    Check("DAWN", 8);
    Assert.All(AchIds, a => Assert.Equal(1, PlayerPrefs.GetInt(Me + "-" + a, 0)));

    // A second update sends nothing, since the saved flags stop repeats. The new player p2 has no
    // flags, so all eight are sent again and saved under p2.
    sent.Clear();
    SocialGaming.UpdateSocialGaming();
    Assert.Empty(sent);
    SocialGaming.AuthenticationSucceededEvent("p2");
    SocialGaming.UpdateSocialGaming();
    Assert.Equal(8, sent.Count);
    Assert.All(AchIds, a => Assert.Equal(1, PlayerPrefs.GetInt("p2-" + a, 0)));
  }

  [Fact]
  public void ServiceConfirmationsSetTheSavedFlags()
  {
    Fresh.Scene();
    SocialGaming.InitGameSession(SocialGaming.PLAY_GAMES);
    // A service confirmation raises each flag to 2, and the count reaches 8.
    foreach (string a in AchIds)
    {
      SocialGaming.ReportAchievementFinished(a);
      Assert.Equal(2, PlayerPrefs.GetInt(Me + "-" + a, 0));
    }
    Assert.Equal(8, SocialGaming.GetUnlockedAchievementsCount());

    // A loaded list at 50% sets every flag to 0 and the count to 0. At 100% the flags return to 2.
    SocialGaming.AchievementsLoaded(AchIds.Select(a => new GameCenterAchievement { identifier = a, percentComplete = 50 }).ToList());
    Assert.Equal(0, SocialGaming.GetUnlockedAchievementsCount());
    Assert.All(AchIds, a => Assert.Equal(0, PlayerPrefs.GetInt(Me + "-" + a, -1)));

    SocialGaming.AchievementsLoaded(AchIds.Select(a => new GameCenterAchievement { identifier = a, percentComplete = 100 }).ToList());
    Assert.Equal(8, SocialGaming.GetUnlockedAchievementsCount());
    Assert.All(AchIds, a => Assert.Equal(2, PlayerPrefs.GetInt(Me + "-" + a, 0)));
  }

  [Fact]
  public void LeaderboardsSignInFirstButAchievementsDoNot()
  {
    Fresh.Scene();
    SocialGaming.InitGameSession(SocialGaming.PLAY_GAMES);
    PlayGameServices.signedInPlayerId = null;
    // Console output is captured to see which screen is shown, and restored in finally even if an
    // assertion fails.
    TextWriter console = Console.Out;
    var log = new StringWriter();
    Console.SetOut(log);
    try
    {
      // Achievements are neither shown nor signed in for while signed out. Leaderboards sign in
      // first and are shown, after which achievements show too.
      SocialGaming.ShowAchievements();
      Assert.Null(PlayGameServices.signedInPlayerId);
      Assert.DoesNotContain("achievements shown", log.ToString());

      SocialGaming.ShowLeaderboards();
      Assert.Equal(Me, PlayGameServices.signedInPlayerId);
      Assert.Equal(SocialGaming.CONNECTED, SocialGaming.state);
      Assert.Contains("leaderboards shown", log.ToString());

      SocialGaming.ShowAchievements();
      Assert.Contains("achievements shown", log.ToString());
    }
    finally
    {
      Console.SetOut(console);
    }
  }

  [Fact]
  public void ClearResetsOnlyTheFlagsInMemory()
  {
    Fresh.Scene();
    SocialGaming.InitGameSession(SocialGaming.PLAY_GAMES);
    // On Play Games, clearing zeroes only the in-memory flags. The saved 2 and the pending score
    // of 300 stay.
    SocialGaming.ReportAchievementFinished(SocialGaming.METRO_ACH_ID);
    SocialGaming.scoreStage01ToPost = 300;
    SocialGaming.ClearSocialGamingData();
    Assert.Equal(0, SocialGaming.GetUnlockedAchievementsCount());
    Assert.Equal(2, PlayerPrefs.GetInt(Me + "-" + SocialGaming.METRO_ACH_ID, 0));
    Assert.Equal(300, SocialGaming.scoreStage01ToPost);

    SocialGaming.platform = SocialGaming.GAME_CENTER;
    // On Game Center, clearing also drops the pending score.
    SocialGaming.ClearSocialGamingData();
    Assert.Equal(0, SocialGaming.scoreStage01ToPost);

    // While DISABLED, clearing leaves the flags unchanged.
    SocialGaming.state = SocialGaming.DISABLED;
    SocialGaming.METRO_REACHED = 2;
    SocialGaming.ClearSocialGamingData();
    Assert.Equal(2, SocialGaming.METRO_REACHED);
  }

  [Fact]
  public void GameCenterManagerStaysOnlyForEnabledGameCenter()
  {
    GameScene scene = Fresh.Scene();
    // The loop handler's object is deactivated before the unload calls run, and a frame runs
    // before each check.
    scene.loop.gameObject.SetActive(false);
    SocialGaming.platform = SocialGaming.GAME_CENTER;
    SocialGaming.state = SocialGaming.CONNECTED;
    SocialGaming.UnloadUnusedGameAssets();
    Fresh.Frames(1);
    // GameCenterManager stays only while Game Center is not disabled. It is removed when disabled
    // and also on Play Games, even when the object was created anew.
    Assert.NotNull(GameObject.Find("GameCenterManager"));

    SocialGaming.state = SocialGaming.DISABLED;
    SocialGaming.UnloadUnusedGameAssets();
    Fresh.Frames(1);
    Assert.Null(GameObject.Find("GameCenterManager"));

    new GameObject("GameCenterManager");
    SocialGaming.InitGameSession(SocialGaming.PLAY_GAMES);
    SocialGaming.UnloadUnusedGameAssets();
    Fresh.Frames(1);
    Assert.Null(GameObject.Find("GameCenterManager"));
  }
}
