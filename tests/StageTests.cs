/*
 * Drives runs of the stage through the menu and checks the track, camera, lighting, distance,
 * score, levels, pauses, deaths and cleanup. It does so by reading static state, scene transforms
 * and, by reflection, private fields. The ten blocks are found in child order: five city blocks,
 * then three metro blocks, then one each of types 3 and 4. Run brings each test to an updating
 * run, and the checks then step frames one at a time where a change must be caught as it happens.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StageTests
{
  [Fact]
  public void RunStartsWithPlayCameraStartTrackNoticeAndPlayer()
  {
    var scene = Fresh.Scene();
    Run(scene, false);
    Transform cam = scene.camera.transform;
    Assert.True(RenderSettings.fog);
    // The play camera sits 4 up, pitched 20° and turned 180°, with fog on.
    Assert.Equal(4f, cam.position.y, 2);
    Assert.Equal(20f, cam.eulerAngles.x, 2);
    Assert.Equal(180f, cam.eulerAngles.y, 2);
    BlockInfo[] blocks = scene.stage.GetComponentsInChildren(typeof(BlockInfo), true).Cast<BlockInfo>().ToArray();
    // The city starts at z 20, −80 and −180, then −237.315 after the crossing (type 1), then
    // −337.315. That is 100 apart except 57.315 past the crossing (−180 − 57.315 = −237.315). The
    // five other blocks wait inactive at z 20.
    Assert.Equal(new[] { 0, 0, 1, 0, 1, 2, 2, 2, 3, 4 }, blocks.Select(b => b.blockType));
    Assert.Equal(new[] { 20, -80, -180, -237.315, -337.315, 20, 20, 20, 20, 20 }, blocks.Select(b => Math.Round(b.transform.position.z, 3)));
    Assert.Equal(Enumerable.Range(0, 10).Select(i => i < 5), blocks.Select(b => b.gameObject.activeSelf));

    // After three frames the stage waits with the start notice shown. The generator's private
    // point is the child of the single player tagged GEN_OBJECT.
    Fresh.Frames(3);
    Assert.Equal(StageHandler.WAITING, StageHandler.stageState);
    Assert.True(scene.startText.firstText.gameObject.activeSelf);
    Component player = Assert.Single(scene.stage.GetComponentsInChildren(typeof(PlayerHandler), false));
    Transform genPoint = player.GetComponentsInChildren(typeof(Transform), false).Cast<Transform>().Single(t => t.CompareTag(StageHandler.GEN_OBJECT));
    FieldInfo genField = typeof(ElementsGenerator).GetField("genPointTransform", BindingFlags.NonPublic | BindingFlags.Instance);
    Assert.Same(genPoint, genField.GetValue(scene.stage.generatorScript));
    // Waiting lasts more than 53 frames in all and ends within another 15, about 1.8 to 2.3 s, and
    // the notice hides when updating starts.
    Fresh.Frames(50);
    Assert.Equal(StageHandler.WAITING, StageHandler.stageState);
    Fresh.RunUntil(() => StageHandler.stageState == StageHandler.UPDATING, 0.5f);
    Assert.False(scene.startText.firstText.gameObject.activeSelf);
  }

  [Fact]
  public void TrackMovesOutOfViewBlockOfNeededTypeToFarEnd()
  {
    var scene = Fresh.Scene();
    Run(scene);
    BlockInfo[] city = scene.stage.GetComponentsInChildren(typeof(BlockInfo), true).Cast<BlockInfo>().Take(5).ToArray();
    // The private next-needed type is read before each frame, to check what the stage moved.
    FieldInfo neededField = typeof(StageHandler).GetField("nextNeededBlock", BindingFlags.NonPublic | BindingFlags.Instance);
    int moved = 0, crosses = 0;
    // Less than the city's 20 s, so no switch to the metro.
    for (int f = 0; f < 18 * 30; f++)
    {
      // Any block that moved in a frame must have been out of view and of the needed type. It is
      // placed behind the farthest block by 100, or by CROSS_BLOCK_LENGTH when that block is a
      // crossing, and a block right after a crossing is a road. Each moved block becomes the new
      // far end, so two moves in one frame chain.
      var before = city.ToDictionary(b => b, b => (z: b.transform.position.z, seen: b.blockRenderer.isVisible));
      BlockInfo far = city.OrderBy(b => b.transform.position.z).First();
      int needed = (int) neededField.GetValue(scene.stage);
      Fresh.Frames(1);
      foreach (BlockInfo b in city.Where(b => b.transform.position.z != before[b].z))
      {
        Assert.False(before[b].seen);
        Assert.Equal(needed, b.blockType);
        bool afterCross = far.blockType == StageHandler.CITY_CROSS;
        Assert.Equal(far.transform.position.z - (afterCross ? StageHandler.CROSS_BLOCK_LENGTH : 100), b.transform.position.z, 2);
        if (afterCross)
          Assert.Equal(StageHandler.CITY_ROAD, b.blockType);
        crosses += b.blockType == StageHandler.CITY_CROSS ? 1 : 0;
        moved++;
        far = b;
      }
    }
    // In 18 s of game time at least three blocks move and at least one of them is a crossing.
    Assert.InRange(moved, 3, 10);
    Assert.InRange(crosses, 1, 10);
  }

  [Fact]
  public void TurnLeftAtCrossingGoesOnFromCrossingAtYaw90()
  {
    var scene = Fresh.Scene();
    Run(scene);
    Transform player = scene.stage.GetComponentsInChildren(typeof(PlayerHandler), false)[0].transform;
    BlockInfo[] city = scene.stage.GetComponentsInChildren(typeof(BlockInfo), true).Cast<BlockInfo>().Take(5).ToArray();
    Vector3 cross = city[2].transform.position;
    // Waits until the player is half a crossing past its centre, then sets the turn statics
    // directly as a left turn would.
    Fresh.RunUntil(() => player.position.z <= cross.z - StageHandler.CROSS_BLOCK_LENGTH * 0.5f, 15);
    PlayerHandler.lastDir = PlayerHandler.currentDir;
    PlayerHandler.currentDir = PlayerHandler.DIR_LEFT;
    PlayerHandler.currentCrossPos = cross;
    PlayerHandler.isDirChanged = true;
    Fresh.RunUntil(() => !PlayerHandler.isDirChanged, 10);
    // After the turn, the block farthest along x is a road at yaw 90. It is offset 28.6575 in x
    // and −28.6575 in z, half the 57.315 crossing step seen at start.
    BlockInfo first = city.OrderByDescending(b => b.transform.position.x).First();
    Assert.Equal(StageHandler.CITY_ROAD, first.blockType);
    Assert.Equal(cross.x + 28.6575f, first.transform.position.x, 2);
    Assert.Equal(cross.z - 28.6575f, first.transform.position.z, 2);
    Assert.Equal(90f, first.transform.eulerAngles.y, 2);
    // The next block placed goes 100 further in x, on the same z and at the same yaw.
    Fresh.RunUntil(() => city.Any(b => b.transform.position.x > first.transform.position.x + 1), 10);
    BlockInfo next = city.OrderByDescending(b => b.transform.position.x).First();
    Assert.Equal(first.transform.position.x + 100, next.transform.position.x, 2);
    Assert.Equal(first.transform.position.z, next.transform.position.z, 2);
    Assert.Equal(90f, next.transform.eulerAngles.y, 2);
  }

  [Fact]
  public void CityToMetroAndBackSwitchesPoolsLightsAndAchievements()
  {
    var scene = Fresh.Scene();
    Run(scene);
    StageHandler stage = scene.stage;
    BlockInfo[] blocks = stage.GetComponentsInChildren(typeof(BlockInfo), true).Cast<BlockInfo>().ToArray();
    BlockInfo[] city = blocks.Take(5).ToArray(), metro = blocks.Skip(5).Take(3).ToArray();
    Transform enter = blocks[8].transform;
    // A run starts in day: day light and sky on, fog red 0.866 and the day lightmap in slot 0.
    Assert.True(stage.dayLight.activeSelf && stage.skyDayTransform.gameObject.activeSelf);
    Assert.Equal(0.866f, RenderSettings.fogColor.r, 2);
    Assert.Same(stage.dayTimeLightmap, LightmapSettings.lightmaps[0].lightmapFar);

    // Once in the metro, the entrance block sits 100 behind the farthest city block and all three
    // metro blocks are active.
    Fresh.RunUntil(() => StageHandler.envState == StageHandler.METRO_STATE, 40);
    Assert.True(enter.gameObject.activeSelf);
    Assert.Equal(city.Min(b => b.transform.position.z) - 100, enter.position.z, 2);
    Assert.All(metro, b => Assert.True(b.gameObject.activeSelf));
    float before = 0;
    // Frames are stepped one at a time to catch the frame that sets the metro achievement. That
    // frame adds 300 to 301 to the score, and the metro fog and background colour come with it.
    for (int f = 0; f < 600 && LoopHandler.metroReachedAch == 0; f++)
    {
      before = ScoreHandler.currentScore;
      Fresh.Frames(1);
    }
    Assert.Equal(1, LoopHandler.metroReachedAch);
    Assert.InRange(ScoreHandler.currentScore - before, 300, 301);
    Assert.Equal(0.403f, RenderSettings.fogColor.r, 2);
    Assert.Equal(0.403f, scene.camera.backgroundColor.r, 2);
    Assert.False(stage.skyDayTransform.gameObject.activeSelf);
    Assert.Contains(city, b => b.gameObject.activeSelf);
    // The day light goes off within 61 more frames. The city blocks are then deactivated, and a
    // metro block lies one passage length past the entrance.
    Fresh.Frames(61);
    Assert.False(stage.dayLight.activeSelf);
    Fresh.RunUntil(() => city.All(b => !b.gameObject.activeSelf), 10);
    Assert.Contains(metro, b => Math.Abs(b.transform.position.z - (enter.position.z - StageHandler.PASSAGE_BLOCK_LENGTH)) < 0.01f);

    // Sunset brings its light, sky, fog and sky lightmap, with the metro lightmap in slot 1, and
    // sets only the metro and sunset achievements.
    Fresh.RunUntil(() => LoopHandler.sunsetReachedAch == 1, 60);
    Assert.Equal(StageHandler.ENV_SUNSET, StageHandler.envTime);
    Assert.True(stage.sunsetLight.activeSelf && stage.skySunsetTransform.gameObject.activeSelf);
    Assert.Equal(0.705f, RenderSettings.fogColor.r, 2);
    Assert.Same(stage.sunsetTimeLightmap, LightmapSettings.lightmaps[0].lightmapFar);
    Assert.Same(stage.metroLightmap, LightmapSettings.lightmaps[1].lightmapFar);
    Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { LoopHandler.metroReachedAch, LoopHandler.sunsetReachedAch, LoopHandler.nightReachedAch, LoopHandler.dawnReachedAch });

    // Night follows with its own light, sky, fog and lightmap.
    Fresh.RunUntil(() => LoopHandler.nightReachedAch == 1, 60);
    Assert.True(stage.nightLight.activeSelf && stage.skyNightTransform.gameObject.activeSelf);
    Assert.Equal(0.094f, RenderSettings.fogColor.r, 2);
    Assert.Same(stage.nightTimeLightmap, LightmapSettings.lightmaps[0].lightmapFar);
  }

  [Fact]
  public void EachFiveUnitsRunCountFiveAndAPoint()
  {
    var scene = Fresh.Scene();
    Run(scene);
    Transform player = scene.stage.GetComponentsInChildren(typeof(PlayerHandler), false)[0].transform;
    Assert.Equal(0, StageHandler.distTraveled);
    for (int f = 0; f < 60; f++)
    {
      // The stage updates before the player moves in a frame.
      int dist = StageHandler.distTraveled;
      float score = ScoreHandler.currentScore;
      Vector3 pos = player.position, last = StageHandler.lastPlayerPos;
      Fresh.Frames(1);
      // A step happens when the position from before the frame is at least 5 from lastPlayerPos.
      // It adds 5 to the distance and 1 to the score and moves lastPlayerPos to that position;
      // otherwise nothing changes.
      bool step = Vector3.Distance(pos, last) >= 5;
      Assert.Equal(dist + (step ? 5 : 0), StageHandler.distTraveled);
      Assert.Equal(score + (step ? 1 : 0), ScoreHandler.currentScore, 2);
      Assert.Equal((step ? pos : last).z, StageHandler.lastPlayerPos.z, 2);
    }
    // Sixty frames give seven steps, so 35.
    Assert.Equal(35, StageHandler.distTraveled);
  }

  [Fact]
  public void LevelUpWhenLevelDistanceIsRun()
  {
    var scene = Fresh.Scene();
    Run(scene);
    // Level 0 runs at speed 20. Level 1 comes after 250 to 255 of distance and raises the speed to
    // 22.
    Assert.Equal(0, StageHandler.currentLevel);
    Assert.Equal(20f, PlayerHandler.runSpeed, 2);
    Fresh.RunUntil(() => StageHandler.currentLevel == 1, 20);
    Assert.InRange(StageHandler.distTraveled, 250, 255);
    Assert.Equal(22f, PlayerHandler.runSpeed, 2);
  }

  [Fact]
  public void HowToTipsPauseOnceOnLevelZeroAndAreSaved()
  {
    var scene = Fresh.Scene();
    Run(scene, false);
    // One frame after updating starts, the first run pauses for the tips and saves each tip as
    // shown once.
    Fresh.RunUntil(() => StageHandler.stageState == StageHandler.UPDATING, 5);
    Assert.False(LoopHandler.gameInPause);
    Fresh.Frames(1);
    Assert.Equal(LoopHandler.PAUSE_STATE, LoopHandler.loopMainState);
    for (int k = 0; k < LoopHandler.HOW_TO_COUNT; k++)
      Assert.Equal(1, PlayerPrefs.GetInt("howTo" + k + "-show", 0));
    scene.loop.ButtonTouched(scene.loop.buttonResume01Renderer);
    // No pause again: the player runs on to level 1, where a tip still needed asks for none.
    Fresh.RunUntil(() => StageHandler.currentLevel == 1, 20);
    // Marking a tip needed again on level 1 brings no pause, so tips pause only on level 0.
    LoopHandler.howToTextsNeededList[0] = 0;
    Fresh.Frames(2);
    Assert.False(LoopHandler.gameInPause);
  }

  [Fact]
  public void PauseFreezesStage()
  {
    var scene = Fresh.Scene();
    Run(scene);
    Fresh.Frames(30);
    scene.loop.ButtonTouched(scene.loop.buttonPauseRenderer);
    // The snapshot joins every transform position with the distance, the score and the
    // crossing-stop flag, so any movement or count change while paused shows as a difference.
    Func<string> state = () => string.Join(";", scene.stage.GetComponentsInChildren(typeof(Transform), true).Select(t => t.transform.position))
      + StageHandler.distTraveled + ";" + ScoreHandler.currentScore + ";" + StageHandler.stopCityCrossGen;
    string paused = state();
    // Longer than the city's time, after which the stage would begin the switch to the metro.
    Fresh.Frames((int) (StageHandler.CITY_TTL * 30) + 30);
    Assert.Equal(paused, state());
    // The city-to-metro switch has not begun, since the crossing stop stays off.
    Assert.False(StageHandler.stopCityCrossGen);
  }

  [Fact]
  public void DeathWithLifeUpRecreatesPlayerAtLastScoredPosition()
  {
    var scene = Fresh.Scene();
    Run(scene);
    Fresh.Frames(60);
    // The player and the last scored position are kept so the new player can be compared with
    // them.
    Component old = scene.stage.GetComponentsInChildren(typeof(PlayerHandler), false)[0];
    Vector3 last = StageHandler.lastPlayerPos;
    PlayerHandler.enableLifeUp = true;
    PlayerHandler.causeOfDeath = 1;
    Fresh.Frames(2);
    // Within two frames a death with life-up makes a new player. Play and the death cause are
    // cleared, and the new player starts at the last scored x.
    Component now = Assert.Single(scene.stage.GetComponentsInChildren(typeof(PlayerHandler), false));
    Assert.NotSame(old, now);
    Assert.Equal(LoopHandler.PLAY_STATE, LoopHandler.loopMainState);
    Assert.Equal(PlayerHandler.NONE, PlayerHandler.causeOfDeath);
    Assert.Equal(last.x, now.transform.position.x, 2);
    // Start puts it at the last scored position, then it runs one frame.
    Assert.InRange(now.transform.position.z, last.z - 1, last.z);
    // Every block now follows the new player, which keeps running on: more than 15 back in z after
    // 30 frames.
    Assert.All(scene.stage.GetComponentsInChildren(typeof(BlockInfo), true), b => Assert.Same(now.transform, ((BlockInfo) b).playerTransform));
    Fresh.Frames(30);
    Assert.True(now.transform.position.z < last.z - 15);
  }

  [Fact]
  public void RunEndSavesDataCleansUpAndClearsForMenus()
  {
    var scene = Fresh.Scene();
    Run(scene);
    // Collected coins and kills are set just before the death. Elements tagged NEED_DESTROY exist
    // at that point, so their removal can be checked.
    Fresh.Frames(90);
    ScoreHandler.coinsCollectedCount = 12;
    ScoreHandler.enemiesKilledCount = 4;
    Func<int> elements = () => scene.stage.GetComponentsInChildren(typeof(Transform), true).Count(t => t.CompareTag(StageHandler.NEED_DESTROY));
    Assert.True(elements() > 0);
    PlayerHandler.causeOfDeath = 1;
    Fresh.Frames(1);
    Assert.Equal(LoopHandler.GAMEOVER_STATE, LoopHandler.loopMainState);
    Assert.True(ScoreHandler.currentScore > 0);
    // The run end posts the score, adds the 12 coins to the account, the saved value and
    // tapPoints, and counts 5 zombies smashed.
    Assert.Equal((long) ScoreHandler.currentScore, Prime31.PlayGameServices.bestScores["LEADERBOARD_HIGH_SCORE_ID"]);
    Assert.Equal(12, LoopHandler.availableCoins);
    Assert.Equal(12, PlayerPrefs.GetInt("availableCoins", 0));
    Assert.Equal(12, TapjoyPlugin.tapPoints);
    Assert.Equal(5, LoopHandler.zombiesSmashedCount);
    // The saved counts match the defaults, 18 and 30, the counted 5 and no areas reached.
    var saved = new[] { ("chainsawCount", 18), ("shotgunCount", 30), ("zombiesSmashedCount", 5), ("metroReachedAch", 0), ("sunsetReachedAch", 0), ("nightReachedAch", 0), ("dawnReachedAch", 0) };
    Assert.All(saved, s => Assert.Equal(s.Item2, PlayerPrefs.GetInt(s.Item1, -1)));
    // All run elements are gone, while the ten pooled blocks remain.
    Assert.Equal(0, elements());
    Assert.Equal(10, scene.stage.GetComponentsInChildren(typeof(BlockInfo), true).Length);

    // The menu puts the camera at the menu position with fog, lights and skies off. The next frame
    // leaves only the stage's own transform and returns the stage to NONE.
    scene.loop.ButtonTouched(scene.loop.buttonMenu02Renderer);
    Transform cam = scene.camera.transform;
    Assert.Equal(StageHandler.CAM_MENU_POS.z, cam.position.z, 2);
    Assert.Equal(0f, cam.position.y, 2);
    Assert.Equal(180f, cam.eulerAngles.y, 2);
    Assert.False(RenderSettings.fog);
    StageHandler stage = scene.stage;
    Assert.All(new[] { stage.dayLight, stage.sunsetLight, stage.nightLight, stage.skyDayTransform.gameObject, stage.skySunsetTransform.gameObject, stage.skyNightTransform.gameObject },
      go => Assert.False(go.activeSelf));
    Fresh.Frames(1);
    Assert.Single(stage.GetComponentsInChildren(typeof(Transform), true));
    Assert.Equal(StageHandler.NONE, StageHandler.stageState);
  }

  /// <summary>From the splash to a run: main screen, start, run; with play, past the how-to pause of
  /// the first run.</summary>
  private static void Run(GameScene scene, bool play = true)
  {
    Fresh.RunUntil(() => LoopHandler.loopMainState == LoopHandler.MAIN_STATE, 5);
    scene.loop.ButtonTouched(scene.loop.buttonStartRenderer);
    scene.loop.ButtonTouched(scene.loop.buttonRunRenderer);
    if (!play)
      return;
    // A first run on fresh data has how-to on, so the pause always comes and is resumed here.
    // Passing false leaves that pause and the waiting phase to the caller.
    Fresh.RunUntil(() => LoopHandler.gameInPause, 5);
    scene.loop.ButtonTouched(scene.loop.buttonResume01Renderer);
  }
}
