using UnityEngine;
using System;

/// <summary>
/// Sets the pace of each level: it asks the stage for a level up once the level's distance is run,
/// and each level makes the player run faster.
/// </summary>
[Serializable]
public class LevelsConfigurator : MonoBehaviour
{
  [NonSerialized]
  public static int LEVEL_DIST = 250;
  [NonSerialized]
  public static float LEVEL_SPEED_UP = 2;

  private bool configuring = false;
  private int nextLevelDist;

  public virtual void Init()
  {
    this.nextLevelDist = (StageHandler.currentLevel + 1) * LevelsConfigurator.LEVEL_DIST;
    PlayerHandler.runSpeed = PlayerHandler.START_SPEED + StageHandler.currentLevel * LevelsConfigurator.LEVEL_SPEED_UP;
    this.configuring = true;
  } //Init

  public virtual void Update()
  {
    if (this.configuring && !StageHandler.needLevelUp && StageHandler.distTraveled >= this.nextLevelDist)
      StageHandler.needLevelUp = true;
  } //Update

  /// <summary>
  /// Gets the level being left: the next level's distance is set and the player speeds up.
  /// </summary>
  public virtual void LevelUp(int lastLevel)
  {
    this.nextLevelDist = (lastLevel + 2) * LevelsConfigurator.LEVEL_DIST;
    PlayerHandler.runSpeed = PlayerHandler.START_SPEED + (lastLevel + 1) * LevelsConfigurator.LEVEL_SPEED_UP;
  } //LevelUp

  public virtual void Clear()
  {
    this.configuring = false;
    this.nextLevelDist = 0;
    PlayerHandler.runSpeed = PlayerHandler.START_SPEED;
  } //Clear
} //LevelsConfigurator
