using UnityEngine;
using Xunit;

public class SmokeTests
{
  [Fact]
  public void GameStartsTwice()
  {
    for (int i = 0; i < 2; i++)
    {
      GameScene scene = Fresh.Scene();
      Fresh.RunUntil(() => LoopHandler.loopMainState == LoopHandler.MAIN_STATE, 5);
      scene.loop.ButtonTouched(scene.loop.buttonStartRenderer);
      scene.loop.ButtonTouched(scene.loop.buttonRunRenderer);
      Fresh.RunUntil(() => StageHandler.stageState == StageHandler.UPDATING, 5);
      Assert.NotNull(typeof(Prime31.PlayGameServices).TypeInitializer);
      Assert.NotNull(Prime31.PlayGameServices.bestScores);
      Assert.NotNull(Prime31.PlayGameServices.unlockedAchievements);
    }
  }
}
