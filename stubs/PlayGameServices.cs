// Stand-in for the Play Games plug-in (Prime31: PlayGameServices, GPGManager, GPGToastPlacement and
// GameCenterAchievement): a plain replacement of the sign-in service, not the service itself. It signs
// in one local player, whose id is the PLAY_GAMES_PLAYER_ID setting, keeps each leaderboard's best
// score and the set of unlocked achievements, and logs the screens it would show.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
  public enum GPGToastPlacement
  {
    Top,
    Bottom,
    Center,
  }

  public class GameCenterAchievement
  {
    public string identifier;
    public float percentComplete;
  }

  public static class GPGManager
  {
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;
    public static event Action userSignedOutEvent;
    public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
    public static event Action<string, string> submitScoreFailedEvent;

    internal static void AuthenticationSucceeded(string playerId) => authenticationSucceededEvent?.Invoke(playerId);
    internal static void SubmitScoreSucceeded(string leaderboardId, Dictionary<string, object> result) => submitScoreSucceededEvent?.Invoke(leaderboardId, result);
  }

  public static class PlayGameServices
  {
    /// <summary>The signed-in player's id, null while signed out.</summary>
    public static string signedInPlayerId;
    public static Dictionary<string, long> bestScores = new Dictionary<string, long>();
    public static HashSet<string> unlockedAchievements = new HashSet<string>();
    public static GPGToastPlacement toastPlacement = GPGToastPlacement.Top;

    public static string LocalPlayerId => Environment.GetEnvironmentVariable("PLAY_GAMES_PLAYER_ID") ?? "local_player";

    /// <summary>Starts the service, which begins the sign-in at once.</summary>
    public static void init(string clientId, bool requestAppStateScope, bool fetchMetadataAfterAuthentication, bool pauseUnityWhileShowingFullScreenViews)
    {
      authenticate();
    }

    public static void setToastSettings(GPGToastPlacement placement)
    {
      toastPlacement = placement;
    }

    public static void authenticate()
    {
      signedInPlayerId = LocalPlayerId;
      Debug.Log("Play Games: signed in as " + signedInPlayerId);
      GPGManager.AuthenticationSucceeded(signedInPlayerId);
    }

    public static bool isSignedIn() => signedInPlayerId != null;

    public static void submitScore(string leaderboardId, long score)
    {
      if (!bestScores.TryGetValue(leaderboardId, out long best) || score > best)
        bestScores[leaderboardId] = score;
      Debug.Log("Play Games: score " + score + " submitted to " + leaderboardId + ", best " + bestScores[leaderboardId]);
      GPGManager.SubmitScoreSucceeded(leaderboardId, new Dictionary<string, object> { { "score", score } });
    }

    public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
    {
      unlockedAchievements.Add(achievementId);
      Debug.Log("Play Games: achievement " + achievementId + " unlocked");
    }

    public static void showLeaderboards() => Debug.Log("Play Games: leaderboards shown");

    public static void showAchievements() => Debug.Log("Play Games: achievements shown");
  }
}
