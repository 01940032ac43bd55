// Stand-in for the Android utilities plug-in (EtceteraAndroid): it logs an alert instead of showing
// it, keeps the last one, and counts the resets of its review prompt.
using UnityEngine;

public static class EtceteraAndroid
{
  public static string lastAlert;
  public static int reviewPromptResets;

  public static void showAlert(string title, string message, string positiveButton)
  {
    lastAlert = title + " " + message + " [" + positiveButton + "]";
    Debug.Log("Alert: " + lastAlert);
  }

  public static void resetAskForReview()
  {
    reviewPromptResets++;
  }
}
