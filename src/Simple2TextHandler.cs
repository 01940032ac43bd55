using UnityEngine;
using System;

/// <summary>
/// Shows a notice of two texts for a while, such as the notice at the start of a run.
/// </summary>
[Serializable]
public class Simple2TextHandler : MonoBehaviour
{
  [NonSerialized]
  public static int NONE = -1;
  [NonSerialized]
  public static int TYPE_NOTIFY_01 = 1;
  [NonSerialized]
  public static int SHOWING = 1;
  [NonSerialized]
  public static int DONE = 2;
  [NonSerialized]
  public static float NOTIFY_TTL = 2;

  public TextMesh firstText;
  public TextMesh secondText;

  [NonSerialized]
  public int state = Simple2TextHandler.NONE;
  private float showTimer;

  public virtual void Init(int type)
  {
    this.showTimer = 0;
    this.firstText.gameObject.SetActive(true);
    this.secondText.gameObject.SetActive(true);
    this.state = Simple2TextHandler.SHOWING;
  } //Init

  public virtual void Update()
  {
    // A pause freezes the timer, so the notice lasts NOTIFY_TTL seconds of unpaused time.
    if (this.state != Simple2TextHandler.SHOWING || LoopHandler.gameInPause)
      return;

    this.showTimer += Time.deltaTime;
    // With NOTIFY_TTL 2 and 0.02 s frames, this is reached at about the 100th update. DONE leaves
    // the texts shown; only Clear hides them.
    if (this.showTimer >= Simple2TextHandler.NOTIFY_TTL)
      this.state = Simple2TextHandler.DONE;
  } //Update

  public virtual void Clear()
  {
    this.firstText.gameObject.SetActive(false);
    this.secondText.gameObject.SetActive(false);
    this.showTimer = 0;
    this.state = Simple2TextHandler.NONE;
  } //Clear
} //Simple2TextHandler
