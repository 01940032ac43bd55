// The example: the host's part of the game. It builds the scene, plays an Android device from a new
// install, runs frames, touches buttons, gives the player's input (a turn at a crossing, deaths,
// pickups and a coin reward), relaunches the game and prints what the game does.
using System;
using System.IO;
using System.Linq;
using Prime31;
using UnityEngine;

public static class Program
{
  /// <summary>
  /// Each simulated frame advances game time by a thirtieth of a second; RunUntil divides its
  /// seconds by this, so 5 s allows 150 frames.
  /// </summary>
  private const float FRAME_TIME = 1f / 30f;
  /// <summary>
  /// The scene of the latest launch; Touch, Player and CityBlocks read it, so after the relaunch
  /// below they follow the new scene.
  /// </summary>
  private static GameScene scene;

  /// <summary>
  /// One scripted session in which each step relies on the state the previous one left. Touching
  /// run straight from the main screen, for example, would enter play without starting a run,
  /// because ChangeLoopState starts one only when coming from the stage screen or game over.
  /// </summary>
  public static void Main()
  {
    // A new install: no saved data yet.
    File.Delete(PlayerPrefs.FilePath);
    // Seed 7 fixes the random sequence, so the elements the generator picks repeat on every run of
    // the example; the relaunch uses the same seed.
    scene = GameScene.Launch(RuntimePlatform.Android, 7);

    Frames(1);
    Say("Splash screen: logo shown " + scene.loop.eLANBEVIALogoRenderer.enabled + ", state " + LoopHandler.loopMainState);
    Say("Play Games: signed in " + PlayGameServices.isSignedIn() + " as '" + SocialGaming.playerIdentifier + "', social state " + SocialGaming.state);
    Say("GameCenterManager unloaded: " + (GameObject.Find("GameCenterManager") == null) + ", coins " + LoopHandler.availableCoins + ", lives " + LoopHandler.lifeCount);
    // ShowSplash waits 2 s before the main screen, so the 5 s limit (150 frames) leaves room;
    // RunUntil throws if the state is not reached.
    RunUntil(() => LoopHandler.loopMainState == LoopHandler.MAIN_STATE, 5);
    Say("Main screen: title shown " + scene.loop.eGameTitleRenderer.gameObject.activeSelf + ", quit shown " + scene.loop.buttonQuitRenderer.gameObject.activeSelf);

    // Touches call ButtonTouched directly with no frame in between, so the screen change can be
    // read at once.
    Touch(scene.loop.buttonStartRenderer, "start");
    Say("Stage screen: run shown " + scene.loop.buttonRunRenderer.gameObject.activeSelf + ", coins label '" + scene.loop.textCoinsAvailable01.text + "'");
    // Coming from STAGE_STATE, this starts the stage's Init coroutine; the wait below lets it
    // reach WAITING.
    Touch(scene.loop.buttonRunRenderer, "run");
    RunUntil(() => StageHandler.stageState == StageHandler.WAITING, 1);
    Say("Run started: blocks at Z " + string.Join(", ", CityBlocks().Select(b => b.transform.position.z.ToString("0.###"))) + ", start notice shown " + scene.startText.firstText.gameObject.activeSelf);
    Say("Life-up button shown: " + scene.loop.buttonLifeUpInGameRenderer.gameObject.activeSelf);
    Touch(scene.loop.buttonLifeUpInGameRenderer, "life-up");
    Say("Life-up armed: " + PlayerHandler.enableLifeUp + ", lives left " + LoopHandler.lifeCount);

    // The first-run how-to pause arrives through needHowToPlayPause, which LoopHandler.Update
    // turns into PAUSE_STATE.
    RunUntil(() => LoopHandler.gameInPause, 5);
    Say("How-to pause on the first run: state " + LoopHandler.loopMainState + " (pause " + LoopHandler.PAUSE_STATE + "), tips saved " + string.Join(",", LoopHandler.howToTextsNeededList));
    // Resuming from pause starts or clears nothing, so the run goes on from where it stopped.
    Touch(scene.loop.buttonResume01Renderer, "resume");
    Say("Resumed: in pause " + LoopHandler.gameInPause + ", stage state " + StageHandler.stageState);

    // The player runs toward lower Z, so progress shows as Z falling 150 units below the start.
    float startZ = Player().position.z;
    RunUntil(() => Player().position.z < startZ - 150, 20);
    Say("Track moved ahead: player at " + Player().position + ", blocks at Z " + string.Join(", ", CityBlocks().Select(b => b.transform.position.z.ToString("0.###"))));

    // LevelsConfigurator requests a level up once distTraveled reaches (level + 1) × 250, so level
    // 1 comes at 250 units.
    RunUntil(() => StageHandler.currentLevel >= 1, 60);
    Say("Score by distance: " + StageHandler.distTraveled + " units run, score " + ScoreHandler.currentScore + "; level up to " + StageHandler.currentLevel + ", run speed " + PlayerHandler.runSpeed);

    Transform cross = null;
    // The assignment inside the condition keeps the crossing found on the last check for the next
    // wait.
    RunUntil(() => (cross = AheadCross()) != null, 30);
    // Waits until the player is half a crossing length past the crossing's centre in the running
    // direction.
    RunUntil(() => Player().position.z <= cross.position.z - StageHandler.CROSS_BLOCK_LENGTH * 0.5f, 30);
    // The turn is given as player input would give it. The old direction is saved before
    // currentDir is overwritten, and isDirChanged asks the game to act on it; the game clears that
    // flag when done, which the next wait watches for.
    PlayerHandler.lastDir = PlayerHandler.currentDir;
    PlayerHandler.currentDir = PlayerHandler.DIR_LEFT;
    PlayerHandler.currentCrossPos = cross.position;
    PlayerHandler.isDirChanged = true;
    Say("Turn left at the crossing at " + cross.position);
    RunUntil(() => !PlayerHandler.isDirChanged, 20);
    // Facing down Z with yaw 180, a left turn leads toward larger X, so the city block with the
    // largest X is one placed after the turn.
    BlockInfo turned = CityBlocks().OrderByDescending(b => b.transform.position.x).First();
    Say("Track goes on to the left: block placed at " + turned.transform.position + ", yaw " + turned.transform.eulerAngles.y + ", camera yaw " + scene.camera.transform.eulerAngles.y);

    RunUntil(() => StageHandler.envState == StageHandler.METRO_STATE, 60);
    Say("Leaving the city: passage placed, env state " + StageHandler.envState + " (metro), score " + ScoreHandler.currentScore);
    float before = 0;
    // The right side of the || runs only while the flag is still 0, so before keeps the score of
    // the last frame before the metro was reached; for a score that is not negative, the
    // comparison with zero does not change the result.
    RunUntil(() => LoopHandler.metroReachedAch == 1 || (before = ScoreHandler.currentScore) < 0, 30);
    Frames(1);
    Say("Metro passage reached: score " + before + " -> " + ScoreHandler.currentScore + " (+" + StageHandler.ENV_SCORE + " and the distance), metro flag " + LoopHandler.metroReachedAch + ", background " + scene.camera.backgroundColor);
    RunUntil(() => LoopHandler.sunsetReachedAch == 1, 60);
    Frames(1);
    Say("Back in the city at sunset: env time " + StageHandler.envTime + ", sunset light on " + scene.stage.sunsetLight.activeSelf + ", fog " + RenderSettings.fogColor + ", lightmap " + LightmapSettings.lightmaps[0].lightmapFar.name);
    Say("Achievements unlocked on Play Games: " + string.Join(", ", PlayGameServices.unlockedAchievements));


    Vector3 deathPos = Player().position;
    // With life-up armed, LoopHandler.Update skips its game-over check, which leaves the death to
    // the stage; the printout reads whether the player was recreated.
    PlayerHandler.causeOfDeath = 1;
    Frames(3);
    Say("Death with the life-up armed at " + deathPos + ": player recreated " + StageHandler.playerRecreated + " at " + Player().position + ", alive " + (PlayerHandler.causeOfDeath == PlayerHandler.NONE));

    // Raised before the second death so the saved totals include them; coinsBefore is read first
    // so the added 12 show.
    ScoreHandler.coinsCollectedCount += 12;
    ScoreHandler.enemiesKilledCount += 4;
    int coinsBefore = LoopHandler.availableCoins;
    // For LoopHandler.Update to end the run, life-up must be off by now; the game then saves,
    // cleans up and moves to game over.
    PlayerHandler.causeOfDeath = 1;
    Frames(2);
    Say("Death without life-up: state " + LoopHandler.loopMainState + " (game over " + LoopHandler.GAMEOVER_STATE + "), score " + (int) ScoreHandler.currentScore);
    Say("Leaderboard best: " + PlayGameServices.bestScores["LEADERBOARD_HIGH_SCORE_ID"] + ", coins " + coinsBefore + " + 12 = " + LoopHandler.availableCoins + ", Tapjoy points " + TapjoyPlugin.tapPoints + ", zombies smashed " + LoopHandler.zombiesSmashedCount);

    // Leaving game over for the main screen fully clears the stage.
    Touch(scene.loop.buttonMenu02Renderer, "menu");
    Frames(2);
    // Subtracting 1 leaves out the stage's own Transform, which GetComponentsInChildren also
    // returns.
    Say("Back to the menus: state " + LoopHandler.loopMainState + ", camera at " + scene.camera.transform.position + ", fog " + RenderSettings.fog + ", stage children " + (scene.stage.GetComponentsInChildren(typeof(Transform), true).Length - 1));

    Touch(scene.loop.buttonCreditsRenderer, "credits");
    Touch(scene.loop.buttonClearDataRenderer, "clear data");
    Say("Clear data: music " + LoopHandler.enableMusic + ", coins kept " + LoopHandler.availableCoins + ", chainsaws " + LoopHandler.chainsawCount + ", unlocked achievements " + SocialGaming.GetUnlockedAchievementsCount() + ", music '" + scene.audio.musicSource.clip.name + "', sound '" + scene.audio.soundFxSource.clip.name + "'");

    // Launch resets every static, so what is printed next comes only from the PlayerPrefs file,
    // which persists.
    scene = GameScene.Launch(RuntimePlatform.Android, 7);
    Frames(1);
    Say("Relaunch, saved data read back: coins " + LoopHandler.availableCoins + ", lives " + LoopHandler.lifeCount + ", chainsaws " + LoopHandler.chainsawCount + ", shotguns " + LoopHandler.shotgunCount + ", coin request " + LoopHandler.needFetchingCoins);

    // Start set lastAvailableCoins to the saved count, so the 50 added here are a difference the
    // game can see on the next frame.
    LoopHandler.availableCoins += 50;
    Frames(1);
    Say("Coin reward: alert '" + EtceteraAndroid.lastAlert + "', label '" + scene.loop.textCoinsAvailable01.text + "'");
  }

  private static void Say(string line) => Console.WriteLine("> " + line);

  private static void Frames(int count) => EngineHost.RunFrames(count, FRAME_TIME);

  private static void Touch(Renderer button, string name)
  {
    // Prints a marker line so the touches can be seen among the printed results.
    Console.WriteLine("[touch " + name + "]");
    scene.loop.ButtonTouched(button);
  }

  /// <summary>Runs frames until the condition holds, for at most the given seconds of game time.</summary>
  private static void RunUntil(Func<bool> condition, float seconds)
  {
    // Checks before each frame, so a condition that already holds runs no frame; at most seconds /
    // FRAME_TIME frames run, e.g. 150 for 5 s.
    for (int frame = 0; frame < seconds / FRAME_TIME && !condition(); frame++)
      Frames(1);
    // Checked again because the loop can also end on the frame limit.
    if (!condition())
      throw new TimeoutException("The game did not get there in " + seconds + " s");
  }

  /// <summary>
  /// The first active PlayerHandler under the stage; with none active, indexing [0] throws.
  /// </summary>
  private static Transform Player() => scene.stage.GetComponentsInChildren(typeof(PlayerHandler), false)[0].transform;

  /// <summary>
  /// Only active blocks are searched, and metro blocks are left out.
  /// </summary>
  private static BlockInfo[] CityBlocks() => scene.stage.GetComponentsInChildren(typeof(BlockInfo), false).Cast<BlockInfo>()
    .Where(b => b.blockType == StageHandler.CITY_ROAD || b.blockType == StageHandler.CITY_CROSS).ToArray();

  /// <summary>The nearest crossing ahead of the player, running up.</summary>
  private static Transform AheadCross() => CityBlocks().Where(b => b.blockType == StageHandler.CITY_CROSS && b.transform.position.z < Player().position.z - 10)
    .OrderByDescending(b => b.transform.position.z).FirstOrDefault()?.transform;
}
