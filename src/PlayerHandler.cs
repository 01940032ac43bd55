using UnityEngine;
using System;

/// <summary>
/// The player prefab's script. While the run is UPDATING and the player is alive it runs along
/// currentDir, and the main camera follows it. The turn at a crossing and the death come from the
/// player's input and collisions, which the host hands in through the statics below.
/// </summary>
[Serializable]
public class PlayerHandler : MonoBehaviour
{
  [NonSerialized]
  public static int NONE = -1;
  [NonSerialized]
  public static int RUNNING = 1;

  [NonSerialized]
  public static int DIR_UP = 0;
  [NonSerialized]
  public static int DIR_DOWN = 1;
  [NonSerialized]
  public static int DIR_LEFT = 2;
  [NonSerialized]
  public static int DIR_RIGHT = 3;

  [NonSerialized]
  public static float START_SPEED = 20;

  [NonSerialized]
  public static int currentDir = PlayerHandler.DIR_UP;
  [NonSerialized]
  public static int lastDir = PlayerHandler.DIR_UP;
  [NonSerialized]
  public static bool isDirChanged = false;
  [NonSerialized]
  public static Vector3 currentCrossPos = Vector3.zero;
  [NonSerialized]
  public static int subState = PlayerHandler.NONE;
  [NonSerialized]
  public static int causeOfDeath = PlayerHandler.NONE;
  [NonSerialized]
  public static bool enableLifeUp = false;
  [NonSerialized]
  public static bool waitForCamReposition = false;
  [NonSerialized]
  public static float runSpeed = PlayerHandler.START_SPEED;

  private Transform playerTransform;
  private Transform cameraTransform;

  public virtual void Awake()
  {
    this.playerTransform = this.transform;
    this.cameraTransform = Camera.main.transform;
    // A player created by the stage's INITIALIZING step starts a run; one created later replaces a
    // player that died with the life-up armed.
    if (StageHandler.stageState == StageHandler.INITIALIZING)
    {
      PlayerHandler.currentDir = PlayerHandler.DIR_UP;
      PlayerHandler.lastDir = PlayerHandler.DIR_UP;
      PlayerHandler.isDirChanged = false;
      PlayerHandler.causeOfDeath = PlayerHandler.NONE;
      PlayerHandler.enableLifeUp = false;
    } //if
    // The stage holds back another recreation until Start has put the player and the camera in
    // place.
    PlayerHandler.waitForCamReposition = true;
  } //Awake

  public virtual void Start()
  {
    // A recreated player goes on from the last scored position, and the life-up is used up.
    if (StageHandler.playerRecreated)
    {
      this.playerTransform.position = StageHandler.lastPlayerPos;
      PlayerHandler.causeOfDeath = PlayerHandler.NONE;
      PlayerHandler.enableLifeUp = false;
    } //if

    this.FollowWithCamera();
    PlayerHandler.waitForCamReposition = false;
  } //Start

  public virtual void Update()
  {
    if (LoopHandler.gameInPause)
      return;

    if (StageHandler.stageState != StageHandler.UPDATING || PlayerHandler.causeOfDeath != PlayerHandler.NONE)
    {
      PlayerHandler.subState = PlayerHandler.NONE;
      return;
    } //if

    PlayerHandler.subState = PlayerHandler.RUNNING;

    this.playerTransform.position += PlayerHandler.DirVector(PlayerHandler.currentDir) * (PlayerHandler.runSpeed * Time.deltaTime);
    this.FollowWithCamera();
  } //Update

  /// <summary>
  /// The camera keeps the in-game offset from the player and turns to the yaw of the blocks: up 180,
  /// down 0, left 90 and right 270.
  /// </summary>
  private void FollowWithCamera()
  {
    float yaw = PlayerHandler.DirYaw(PlayerHandler.currentDir);
    this.playerTransform.eulerAngles = new Vector3(0, yaw, 0);
    this.cameraTransform.position = this.playerTransform.position + StageHandler.CAM_INGAME_POS;
    this.cameraTransform.eulerAngles = new Vector3(StageHandler.CAM_INGAME_ROT.x, yaw, 0);
  } //FollowWithCamera

  private static Vector3 DirVector(int dir)
  {
    if (dir == PlayerHandler.DIR_DOWN)
      return new Vector3(0, 0, 1);
    else if (dir == PlayerHandler.DIR_LEFT)
      return new Vector3(1, 0, 0);
    else if (dir == PlayerHandler.DIR_RIGHT)
      return new Vector3(-1, 0, 0);
    return new Vector3(0, 0, -1);
  } //DirVector

  private static float DirYaw(int dir)
  {
    if (dir == PlayerHandler.DIR_DOWN)
      return 0f;
    else if (dir == PlayerHandler.DIR_LEFT)
      return 90f;
    else if (dir == PlayerHandler.DIR_RIGHT)
      return 270f;
    return 180f;
  } //DirYaw
} //PlayerHandler
