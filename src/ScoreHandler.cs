using UnityEngine;
using System;

/// <summary>
/// Keeps the run's score and counts. The coins collected and the enemies killed come from the
/// player's pickups and kills, which the host hands in.
/// </summary>
[Serializable]
public class ScoreHandler : MonoBehaviour
{
  [NonSerialized]
  public static float currentScore = 0;
  [NonSerialized]
  public static int coinsCollectedCount = 0;
  [NonSerialized]
  public static int enemiesKilledCount = 0;

  /// <summary>
  /// Adds the points to the run's score. showPoints and pointsPos ask for the points to be shown at a
  /// place in the world, which is the display's part.
  /// </summary>
  public static void ComputeScore(int points, bool showPoints, Vector3 pointsPos)
  {
    ScoreHandler.currentScore += points;
  } //ComputeScore

  public virtual void Init()
  {
    ScoreHandler.currentScore = 0;
    ScoreHandler.coinsCollectedCount = 0;
    ScoreHandler.enemiesKilledCount = 0;
  } //Init

  /// <summary>
  /// Resets the counts; only a full clear also resets the score, which otherwise stays shown.
  /// </summary>
  public virtual void Clear(bool full)
  {
    ScoreHandler.coinsCollectedCount = 0;
    ScoreHandler.enemiesKilledCount = 0;
    if (full)
      ScoreHandler.currentScore = 0;
  } //Clear
} //ScoreHandler
