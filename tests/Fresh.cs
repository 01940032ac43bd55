using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts a test as a new process would, with the example's launch of the game.
/// </summary>
public static class Fresh
{
  public const float FRAME_TIME = 1f / 30f;

  private static readonly string savedDataFile = Path.Combine(AppContext.BaseDirectory, "playerprefs.txt");

  /// <summary>Launches the game on saved data of the test's own: empty at first, and on a relaunch what
  /// the launches before it saved.</summary>
  public static GameScene Scene(RuntimePlatform platform = RuntimePlatform.Android, bool relaunch = false)
  {
    Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", savedDataFile);
    if (!relaunch)
      File.Delete(savedDataFile);
    return GameScene.Launch(platform, 1);
  }

  public static void Frames(int count) => EngineHost.RunFrames(count, FRAME_TIME);

  /// <summary>Runs frames until the condition holds; fails after the given seconds of game time.</summary>
  public static void RunUntil(Func<bool> condition, float seconds)
  {
    for (int frame = 0; frame < seconds / FRAME_TIME && !condition(); frame++)
      Frames(1);
    Xunit.Assert.True(condition(), "not reached in " + seconds + " s");
  }
}
