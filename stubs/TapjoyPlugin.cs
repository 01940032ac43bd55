// Stand-in for the rewards plug-in (TapjoyPlugin): it keeps the points balance on this device.
using UnityEngine;

public static class TapjoyPlugin
{
  public static int tapPoints;

  public static void AwardTapPoints(int amount)
  {
    tapPoints += amount;
    Debug.Log("Tapjoy: " + amount + " points awarded, balance " + tapPoints);
  }
}
