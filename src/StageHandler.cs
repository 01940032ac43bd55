/*
 * Runs one play session on a track built from a fixed pool of preallocated road, crossing,
 * underground and passage blocks, which are moved ahead of the player instead of being created
 * during play. Init sets the camera and fog, warms up the generator and preallocates the blocks.
 * Update then drives the stage states (initializing, waiting, updating, clearing). While updating,
 * a second sub-state machine alternates the environment between city and metro on timers and
 * advances the city's time of day from day to sunset to night and back to day. BlocksPlacement
 * moves one off-screen block per call to a cursor that follows the player's direction, and much of
 * this state is public static so other components can read or set it. Clear resets that state,
 * ClearFinal destroys the blocks and restores menu rendering, and SaveData stores the run's totals
 * through PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections;

[Serializable]
public class StageHandler : MonoBehaviour
{
  /// <summary>
  /// Values repeat across groups: INITIALIZING, CITY_STATE, CITY_ROAD, ENV_DAY,
  /// STOP_GEN_CITY_CROSS_STATE and MSG_WAIT are all 0, and WAITING, METRO_STATE, CITY_CROSS and
  /// WAIT_CITY_CROSS_DISABLE_STATE are all 1, so a constant only means something when compared with
  /// a field of its own group.
  /// </summary>
  [NonSerialized]
  public static int INITIALIZING = 0;
  [NonSerialized]
  public static float STAGE_Z_POS = 0f;
  [NonSerialized]
  public static int CITY_STATE = 0;
  [NonSerialized]
  public static int STOP_GEN_CITY_CROSS_STATE = 0;
  [NonSerialized]
  public static int CITY_ROAD = 0;
  [NonSerialized]
  public static int ENV_DAY = 0;
  [NonSerialized]
  public static int MSG_WAIT = 0;
  [NonSerialized]
  public static int stageStartLevel = 0;
  [NonSerialized]
  public static bool needLevelUp = false;
  [NonSerialized]
  public static bool playerRecreated = false;
  [NonSerialized]
  public static int distTraveled = 0;
  
  /// <summary>
  /// Consecutive integer ids from 8 to 28, one per named kind of object.
  /// </summary>
  [NonSerialized]
  public static int PLAYER = 8;
  [NonSerialized]
  public static int ENEMY_01 = 9;
  [NonSerialized]
  public static int ENEMY_02 = 10;
  [NonSerialized]
  public static int ENEMY_03 = 11;
  [NonSerialized]
  public static int B_UP = 12;
  [NonSerialized]
  public static int CROSS = 13;
  [NonSerialized]
  public static int WEAPON = 14;
  [NonSerialized]
  public static int BONUS_COIN = 15;
  [NonSerialized]
  public static int BONUS_STAR = 16;
  [NonSerialized]
  public static int BONUS_MAGNET = 17;
  [NonSerialized]
  public static int MAGNET_FIELD = 18;
  [NonSerialized]
  public static int INVINCIBILITY_FIELD = 19;
  [NonSerialized]
  public static int STREET_PLANE = 20;
  [NonSerialized]
  public static int RAGDOLL = 21;
  [NonSerialized]
  public static int END_OF_ENV = 22;
  [NonSerialized]
  public static int NEAR_GALLERY = 23;
  [NonSerialized]
  public static int GALLERY = 24;
  [NonSerialized]
  public static int GEN_POINT = 25;
  [NonSerialized]
  public static int START_GEN = 26;
  [NonSerialized]
  public static int STOP_GEN = 27;
  [NonSerialized]
  public static int EXPLOSION = 28;
  
  /// <summary>
  /// Tag names: GEN_OBJECT is looked up in CreatePlayer, and NEED_DESTROY marks the children that
  /// CleanUpScene removes.
  /// </summary>
  [NonSerialized]
  public static string NEED_DESTROY = "need_destroy";
  [NonSerialized]
  public static string LIGHT_OBJECT = "light_object";
  [NonSerialized]
  public static string LIGHT_FX = "light_fx";
  [NonSerialized]
  public static string LIGHT_FX_2 = "light_fx_2";
  [NonSerialized]
  public static string ENV_BASIC = "env_basic";
  [NonSerialized]
  public static string GEN_OBJECT = "gen_object";
  [NonSerialized]
  public static string COIN_01 = "coin_01";
  [NonSerialized]
  public static string COIN_02 = "coin_02";
  [NonSerialized]
  public static string COIN_03 = "coin_03";
  [NonSerialized]
  public static string COIN_04 = "coin_04";
  [NonSerialized]
  public static string COIN_05 = "coin_05";
  [NonSerialized]
  public static string ZOMBIE = "zombie";
  
  /// <summary>
  /// NONE also marks "unset" in the other groups: levels, environment time and state, sub-state,
  /// block types and stage mode.
  /// </summary>
  [NonSerialized]
  public static int NONE = -1;
  [NonSerialized]
  public static int WAITING = 1;
  [NonSerialized]
  public static int UPDATING = 2;
  [NonSerialized]
  public static int CLEARING = 3;
  
  /// <summary>
  /// ClearFinal restores the menu pose and Init applies the in-game pose. The in-game yaw of 180
  /// points the camera toward -Z, the direction in which the track is extended for DIR_UP.
  /// </summary>
  [NonSerialized]
  public static Vector3 CAM_MENU_POS = new Vector3(0, 0, 5);
  [NonSerialized]
  public static Vector3 CAM_MENU_ROT = new Vector3(0, -180, 0);
  [NonSerialized]
  public static Vector3 CAM_INGAME_POS = new Vector3(0, 4, 0f);
  [NonSerialized]
  public static Vector3 CAM_INGAME_ROT = new Vector3(20, 180, 0);
  
  /// <summary>
  /// With the in-game camera yawed 180 degrees, its left side is world +X. That is why the left
  /// lane is at +2.8 and the right lane at -2.8.
  /// </summary>
  [NonSerialized]
  public static Vector3 LANE_LEFT_POS = new Vector3(2.8f, 0, 0f);
  [NonSerialized]
  public static Vector3 LANE_MIDDLE_POS = new Vector3(0, 0, 0f);
  [NonSerialized]
  public static Vector3 LANE_RIGHT_POS = new Vector3(-2.8f, 0, 0f);
  
  /// <summary>
  /// How far the cursor moves after each block type: roads and underground blocks 100, crossings
  /// 57.315, passage entries 34.685. Half a crossing (28.6575) is the offset used when the player
  /// turns at one.
  /// </summary>
  [NonSerialized]
  public static float DEFAULT_BLOCK_LENGTH = 100;
  [NonSerialized]
  public static float CROSS_BLOCK_LENGTH = 57.315f;
  [NonSerialized]
  public static float PASSAGE_BLOCK_LENGTH = 34.685f;

  /// <summary>
  /// Seconds of clamped frame time a city or metro period lasts before its transition starts.
  /// </summary>
  [NonSerialized]
  public static float CITY_TTL = 20;
  [NonSerialized]
  public static float METRO_TTL = 5;
  
  [NonSerialized]
  public static int METRO_STATE = 1;
  /// <summary>
  /// Steps of envSubState, taken in order from STOP_GEN_CITY_CROSS_STATE (0) up to
  /// WAIT_END_ENV_STATE (3); NONE means no transition is running.
  /// </summary>
  [NonSerialized]
  public static int WAIT_CITY_CROSS_DISABLE_STATE = 1;
  [NonSerialized]
  public static int GEN_END_ENV_BLOCK_STATE = 2;
  [NonSerialized]
  public static int WAIT_END_ENV_STATE = 3;

  /// <summary>
  /// Block type ids compared with BlockInfo.blockType, together with CITY_ROAD (0).
  /// </summary>
  [NonSerialized]
  public static int CITY_CROSS = 1;
  [NonSerialized]
  public static int METRO_UNDERGROUND = 2;
  [NonSerialized]
  public static int METRO_PASSAGE_ENTER = 3;
  [NonSerialized]
  public static int METRO_PASSAGE_EXIT = 4;

  /// <summary>
  /// Values of envTime alongside ENV_DAY (0). They advance only when the track returns from metro
  /// to city, giving day, sunset, night, day.
  /// </summary>
  [NonSerialized]
  public static int ENV_SUNSET = 1;
  [NonSerialized]
  public static int ENV_NIGHT = 2;

  /// <summary>
  /// Each 5 units of player movement award DIST_SCORE points, and each finished environment
  /// transition awards ENV_SCORE points.
  /// </summary>
  [NonSerialized]
  public static float MIN_DIST_FOR_SCORE = 5;
  [NonSerialized]
  public static int DIST_SCORE = 1;
  [NonSerialized]
  public static int ENV_SCORE = 300;

  /// <summary>
  /// Message kinds stored in needMessageType; Clear sets it back to MSG_NONE.
  /// </summary>
  [NonSerialized]
  public static int MSG_NONE = -1;
  [NonSerialized]
  public static int MSG_RIVAL_AHEAD = 1;
  [NonSerialized]
  public static int MSG_COP_AHEAD = 2;
  [NonSerialized]
  public static int MSG_TRAFFIC_AHEAD = 3;
  
  [NonSerialized]
  public static int stageState = StageHandler.NONE;
  [NonSerialized]
  public static int currentLevel = StageHandler.NONE;
  [NonSerialized]
  public static int lastLevel = StageHandler.NONE;
  [NonSerialized]
  public static int stageMode = StageHandler.NONE;
  /// <summary>
  /// Reference point for distance scoring. It starts at the world origin, so the first measurement
  /// is the player's distance from (0,0,0).
  /// </summary>
  [NonSerialized]
  public static Vector3 lastPlayerPos = Vector3.zero;
  [NonSerialized]
  public static int needMessageType = MSG_NONE;

  [NonSerialized]
  public static int envTime = StageHandler.NONE;
  [NonSerialized]
  public static int envState = StageHandler.NONE;
  
  /// <summary>
  /// Accumulates clamped frame time while updating. It is reset only when a transition completes or
  /// on Clear, so it keeps growing during a transition.
  /// </summary>
  private float stageUpTimer;
  /// <summary>
  /// Length of the current period: CITY_TTL during city and METRO_TTL during metro.
  /// </summary>
  private float stageUpTTL;
  /// <summary>
  /// While true, BlocksPlacement always asks for a road after a road, so no new crossings appear
  /// while an environment change is being prepared.
  /// </summary>
  [NonSerialized]
  public static bool stopCityCrossGen = false;
  /// <summary>
  /// This class only ever sets it to false; WAIT_END_ENV_STATE waits until something else sets it
  /// to true.
  /// </summary>
  [NonSerialized]
  public static bool reachedEndOfEnv = false;
  /// <summary>
  /// Progress of the city/metro transition; NONE while idle.
  /// </summary>
  private int envSubState = StageHandler.NONE;
  /// <summary>
  /// The block type BlocksPlacement searches for next.
  /// </summary>
  private int nextNeededBlock = StageHandler.NONE;
  /// <summary>
  /// Decides how far the cursor moves before the next block is placed. Exit passages match none of
  /// the length cases, so the block after an exit lands on the same cursor.
  /// </summary>
  private int lastPlacedBlock = StageHandler.NONE;
  /// <summary>
  /// Placement cursor: the world position where the next recycled block goes. It starts 20 units
  /// from STAGE_Z_POS.
  /// </summary>
  private float currentBlockZPos = StageHandler.STAGE_Z_POS + StageHandler.DEFAULT_BLOCK_LENGTH * 0.2f;
  private float currentBlockXPos;
  /// <summary>
  /// Makes sure a turn repositions the cursor only once. It stays true until the next placement
  /// uses up the turn.
  /// </summary>
  private bool dirChangeManaged;
  /// <summary>
  /// Refers to cityBlocksList or metroBlocksList instead of holding its own blocks, so reordering
  /// it reorders that list.
  /// </summary>
  private ArrayList liveBlocksList;
  private ArrayList cityBlocksList;
  private ArrayList metroBlocksList;
  /// <summary>
  /// Index 0 holds the passage entry block and index 1 the exit block, as filled by
  /// BlocksPreallocation.
  /// </summary>
  private ArrayList metroPassageBlocksList;
  
  public Simple2TextHandler startGameTextScript;
  public LevelsConfigurator levelConfigScript;
  public ElementsGenerator generatorScript;
  public ScoreHandler scoreScript;
  
  /// <summary>
  /// One light and one sky per time of day. SetupEnvRenderSettings switches them on and off, and
  /// ClearFinal switches all of them off.
  /// </summary>
  public GameObject dayLight;
  public GameObject sunsetLight;
  public GameObject nightLight;
  public Transform skyDayTransform;
  public Transform skySunsetTransform;
  public Transform skyNightTransform;
  private Transform playerTransform;
  private Transform cameraTransform;
  private Transform objectTransform;
  
  /// <summary>
  /// Slot 0 of the scene lightmaps gets the lightmap for the time of day, and slot 1 always gets
  /// metroLightmap. This matches index 1, which preallocation assigns to the underground blocks and
  /// to the exit passage renderer.
  /// </summary>
  public Texture2D dayTimeLightmap;
  public Texture2D sunsetTimeLightmap;
  public Texture2D nightTimeLightmap;
  public Texture2D metroLightmap;

  public Transform playerPrefab;
  public Transform blockCityRoadPrefab;
  public Transform blockCityCrossPrefab;
  public Transform blockMetroUndergroundPrefab;
  public Transform blockMetroPassageEnterPrefab;
  public Transform blockMetroPassageExitPrefab;
  
  /// <summary>
  /// Camera.main must already exist here, because its transform is cached for the whole session.
  /// </summary>
  public virtual void Awake()
  {
    this.objectTransform = this.transform;
    this.cameraTransform = Camera.main.transform;
    this.liveBlocksList = new ArrayList();
    this.cityBlocksList = new ArrayList();
    this.metroBlocksList = new ArrayList();
    this.metroPassageBlocksList = new ArrayList();
    this.AdjustToCurrentScreen();
  } //Awake
  
  /// <summary>
  /// Takes the screen's height-to-width quotient, divides it by 2/3 to get a vertical factor, and
  /// scales that by a per-aspect-ratio modifier. Aspect ratios not listed keep modifier 1.
  /// </summary>
  public virtual void AdjustToCurrentScreen()
  {
    float xFactor, yFactor;

    xFactor = LoopHandler.yHeight / LoopHandler.xWidth;
    yFactor = xFactor / (2f / 3f);
    float modifier = 1;

    if (LoopHandler.deviceScreenAR == LoopHandler.SCREEN_AR_3_2)
      modifier = 1f;
    else if (LoopHandler.deviceScreenAR == LoopHandler.SCREEN_AR_4_3)
      modifier = 0.9f;
    else if (LoopHandler.deviceScreenAR == LoopHandler.SCREEN_AR_16_10)
      modifier = 0.97f;
    else if (LoopHandler.deviceScreenAR == LoopHandler.SCREEN_AR_5_3)
      modifier = 0.95f;
    else if (LoopHandler.deviceScreenAR == LoopHandler.SCREEN_AR_5_3_B)
      modifier = 0.945f;
    else if (LoopHandler.deviceScreenAR == LoopHandler.SCREEN_AR_16_9)
      modifier = 0.935f;

    yFactor *= modifier;
  } //AdjustToCurrentScreen

  /// <summary>
  /// Both bodies are empty; Init calls the first and ClearFinal the second, so an override runs at
  /// those points.
  /// </summary>
  public virtual void LoadInGameAssets() {} //LoadInGameAssets

  public virtual void UnloadInGameAssets() {} //UnloadInGameAssets

  /// <summary>
  /// Init calls this before preallocating blocks; it only passes the call on to the generator.
  /// </summary>
  public virtual void WarmUp()
  {
    this.generatorScript.WarmUp();
  } //WarmUp

  /// <summary>
  /// Creates the player at the prefab's own position and rotation under this object, and gives
  /// every pooled block a reference to it. Update also calls this on respawn, after destroying the
  /// previous player, so the blocks never keep a destroyed transform.
  /// </summary>
  public virtual IEnumerator CreatePlayer()
  {
    this.playerTransform = (Transform) Instantiate(this.playerPrefab, this.playerPrefab.position, this.playerPrefab.rotation);
    this.playerTransform.parent = this.objectTransform;
    // The tag lookup below runs one frame after the player is instantiated.
    yield return null;
    
    // An active object tagged GEN_OBJECT must exist at this point, because FindWithTag returns
    // null when none is found.
    GameObject genPointObject = GameObject.FindWithTag(GEN_OBJECT);
    this.generatorScript.SetGenPoint(genPointObject.transform);

    int i;
    BlockInfo newBlockScript = null;
    
    // All three pools are updated, including blocks that are currently inactive, so a block
    // already has the current player when its environment becomes active.
    i = 0;
    while (i < this.cityBlocksList.Count)
    {
      newBlockScript = (BlockInfo) this.cityBlocksList[i];
      newBlockScript.playerTransform = this.playerTransform;
      i += 1;
    }
    
    i = 0;
    while (i < this.metroBlocksList.Count)
    {
      newBlockScript = (BlockInfo) this.metroBlocksList[i];
      newBlockScript.playerTransform = this.playerTransform;
      i += 1;
    }
    
    i = 0;
    while (i < this.metroPassageBlocksList.Count)
    {
      newBlockScript = (BlockInfo) this.metroPassageBlocksList[i];
      newBlockScript.playerTransform = this.playerTransform;
      i += 1;
    }
  } // CreatePlayer

  /// <summary>
  /// Builds every block once: five city blocks laid out ahead of the player, plus three underground
  /// blocks and two passage blocks parked inactive. It then starts the session in the day city and
  /// applies its render settings.
  /// </summary>
  public virtual void BlocksPreallocation()
  {
    int i, n;
    Transform blockPrefab = null;
    ArrayList tempList = null;
    Vector3 tempVector;
    Transform newBlockTransform = null;
    MeshRenderer newBlockRenderer;
    BlockInfo newBlockScript = null;

    this.currentBlockZPos = StageHandler.STAGE_Z_POS + StageHandler.DEFAULT_BLOCK_LENGTH * 0.2f;

    // Pattern for i = 0..4 is road, road, crossing, road, crossing. Traced with STAGE_Z_POS 0: Z =
    // 20, -80, -180, -237.315, -337.315. lastPlacedBlock ends as CITY_CROSS, so the first recycled
    // road goes 57.315 further, at -394.63.
    n = 5;
    i = 0;
    for (; i < n; i++)
    {
      if (i <= 1 || i == 3)
      {
        blockPrefab = this.blockCityRoadPrefab;

        this.lastPlacedBlock = StageHandler.CITY_ROAD;
      } //if
      else
      {
        blockPrefab = this.blockCityCrossPrefab;
      
        this.lastPlacedBlock = StageHandler.CITY_CROSS;
      } //else

      newBlockTransform = (Transform) Instantiate(blockPrefab, blockPrefab.position, blockPrefab.rotation);
      newBlockTransform.parent = this.objectTransform;
      newBlockScript = (BlockInfo) newBlockTransform.GetComponent(typeof(BlockInfo));
      // BlockInfo.Init runs before blockTransform is read on the next lines.
      newBlockScript.Init();
      this.cityBlocksList.Add(newBlockScript);
      newBlockScript.blockTransform.position = new Vector3(0, blockPrefab.position.y, this.currentBlockZPos);
      newBlockScript.blockTransform.gameObject.SetActive(true);
      
      // The cursor is not moved after the last block, so it stays on the final crossing and the
      // first BlocksPlacement call does the advance.
      if (i < n - 1)
        if (this.lastPlacedBlock == StageHandler.CITY_ROAD)
          this.currentBlockZPos -= StageHandler.DEFAULT_BLOCK_LENGTH;
        else if (this.lastPlacedBlock == StageHandler.CITY_CROSS)
          this.currentBlockZPos -= StageHandler.CROSS_BLOCK_LENGTH;
    } //for i

    // All three underground blocks start stacked at the same spot and inactive; they get real
    // positions only when the metro transition places them.
    n = 3;
    i = 0;
    for (; i < n; i++)
    {
      blockPrefab = this.blockMetroUndergroundPrefab;
      
      newBlockTransform = (Transform) Instantiate(blockPrefab, blockPrefab.position, blockPrefab.rotation);
      newBlockTransform.parent = this.objectTransform;
      newBlockScript = (BlockInfo) newBlockTransform.GetComponent(typeof(BlockInfo));
      newBlockScript.Init();
      this.metroBlocksList.Add(newBlockScript);
      newBlockScript.blockTransform.position = new Vector3(0, blockPrefab.position.y, StageHandler.STAGE_Z_POS + StageHandler.DEFAULT_BLOCK_LENGTH * 0.2f);
      newBlockScript.blockTransform.gameObject.SetActive(false);
    } //for i
  
    n = 2;
    i = 0;
    for (; i < n; i++)
    {
      if (i == 0)
        blockPrefab = this.blockMetroPassageEnterPrefab;
      else
        blockPrefab = this.blockMetroPassageExitPrefab;
      
      newBlockTransform = (Transform) Instantiate(blockPrefab, blockPrefab.position, blockPrefab.rotation);
      newBlockTransform.parent = this.objectTransform;
      newBlockScript = (BlockInfo) newBlockTransform.GetComponent(typeof(BlockInfo));
      newBlockScript.Init();
      this.metroPassageBlocksList.Add(newBlockScript);
      newBlockScript.blockTransform.position = new Vector3(0, blockPrefab.position.y, StageHandler.STAGE_Z_POS + StageHandler.DEFAULT_BLOCK_LENGTH * 0.2f);
      newBlockScript.blockTransform.gameObject.SetActive(false);
    } //for i
    
    // The first period is a city period, so its timer uses CITY_TTL.
    this.stageUpTTL = CITY_TTL;

    StageHandler.envTime = StageHandler.ENV_DAY;
    StageHandler.envState = StageHandler.CITY_STATE;
    // From here on, BlocksPlacement recycles city blocks.
    this.liveBlocksList = this.cityBlocksList;
    this.nextNeededBlock = StageHandler.CITY_ROAD;

    // In daytime the light effects on both passages and on the city blocks are switched off.
    newBlockScript = (BlockInfo) this.metroPassageBlocksList[0];
    if (StageHandler.envTime == StageHandler.ENV_DAY)
      newBlockScript.EnableLightsFx(false);
    
    newBlockScript = (BlockInfo) this.metroPassageBlocksList[1];
    if (StageHandler.envTime == StageHandler.ENV_DAY)
      newBlockScript.EnableLightsFx(false);
    
    i = 0;
    for (; i < this.liveBlocksList.Count; i++)
    {
      newBlockScript = (BlockInfo) this.liveBlocksList[i];
      // Every live block starts facing DIR_UP, so BlocksPlacement only rotates a block when the
      // player's direction differs.
      newBlockScript.blockDir = PlayerHandler.DIR_UP;
      
      if (StageHandler.envTime == StageHandler.ENV_DAY)
        newBlockScript.EnableLightsFx(false);
    } //for i
    
    newBlockScript = (BlockInfo) this.metroPassageBlocksList[1];
    // The exit passage's "Exit_Passage" renderer and all underground blocks use lightmap slot 1,
    // which always holds metroLightmap.
    newBlockScript.SetLightmapIndexByName("Exit_Passage", 1);

    i = 0;
    for (; i < this.metroBlocksList.Count; i++)
    {
      newBlockScript = (BlockInfo) this.metroBlocksList[i];
      newBlockScript.SetLightmapIndex(1);
    } //for i

    this.StartCoroutine(this.SetupEnvRenderSettings());
  } // BlocksPreallocation
  
  /// <summary>
  /// Called once per frame in the waiting and updating states. It first moves the cursor after a
  /// turn, then recycles at most one block: the first live block that is off-screen, of the needed
  /// type, and flagged for recycling. Finally it deactivates off-screen blocks that belong to the
  /// other environment.
  /// </summary>
  public virtual void BlocksPlacement()
  {
    int i;
    BlockInfo blockScript = null;
    
    // Runs once per turn. The cursor jumps to the edge of the turning crossing, and a road is
    // requested so the new branch starts with a road.
    if (PlayerHandler.isDirChanged && !this.dirChangeManaged)
    {
      this.ChangeBlocksPosDir();
      this.nextNeededBlock = StageHandler.CITY_ROAD;
      this.dirChangeManaged = true;
    } //if

    i = 0;
    for (; i < this.liveBlocksList.Count; i++)
    {
      blockScript = (BlockInfo) this.liveBlocksList[i];
      // A block becomes reusable only after it has been seen once (recycle is set in the visible
      // branch below) and then leaves the view. This keeps blocks still ahead of the player from
      // being pulled away.
      if (!blockScript.blockRenderer.isVisible && blockScript.blockType == this.nextNeededBlock && blockScript.recycle)
      {
        // Each direction has a rotation: UP 180, DOWN 0, LEFT 90, RIGHT 270. It also has a cursor
        // axis: UP moves -Z, DOWN +Z, LEFT +X, RIGHT -X, by the length of the previously placed
        // block.
        if (PlayerHandler.currentDir == PlayerHandler.DIR_UP)
        {
          if (blockScript.blockDir != PlayerHandler.DIR_UP)
          {
            blockScript.blockDir = PlayerHandler.DIR_UP;
            blockScript.blockTransform.localEulerAngles = new Vector3(0, 180f, 0);
          }
          
          // Right after a turn the cursor was already set by ChangeBlocksPosDir, so this placement
          // skips the advance and clears both turn flags instead.
          if (!PlayerHandler.isDirChanged)
          {
            if (this.lastPlacedBlock == StageHandler.CITY_ROAD || this.lastPlacedBlock == StageHandler.METRO_UNDERGROUND)
              this.currentBlockZPos -= StageHandler.DEFAULT_BLOCK_LENGTH;
            else if (this.lastPlacedBlock == StageHandler.CITY_CROSS)
              this.currentBlockZPos -= StageHandler.CROSS_BLOCK_LENGTH;
            else if (this.lastPlacedBlock == StageHandler.METRO_PASSAGE_ENTER)
              this.currentBlockZPos -= StageHandler.PASSAGE_BLOCK_LENGTH;
          } //if
          else
          {
            PlayerHandler.isDirChanged = false;
            this.dirChangeManaged = false;
          } //else
        } //if
        else if (PlayerHandler.currentDir == PlayerHandler.DIR_DOWN)
        {
          if (blockScript.blockDir != PlayerHandler.DIR_DOWN)
          {
            blockScript.blockDir = PlayerHandler.DIR_DOWN;
            blockScript.blockTransform.localEulerAngles = new Vector3(0, 0, 0);
          }
          
          if (!PlayerHandler.isDirChanged)
          {
            if (this.lastPlacedBlock == StageHandler.CITY_ROAD || this.lastPlacedBlock == StageHandler.METRO_UNDERGROUND)
              this.currentBlockZPos += StageHandler.DEFAULT_BLOCK_LENGTH;
            else if (this.lastPlacedBlock == StageHandler.CITY_CROSS)
              this.currentBlockZPos += StageHandler.CROSS_BLOCK_LENGTH;
            else if (this.lastPlacedBlock == StageHandler.METRO_PASSAGE_ENTER)
              this.currentBlockZPos += StageHandler.PASSAGE_BLOCK_LENGTH;
          } //if
          else
          {
            PlayerHandler.isDirChanged = false;
            this.dirChangeManaged = false;
          } //else
        } //else if
        else if (PlayerHandler.currentDir == PlayerHandler.DIR_LEFT)
        {
          if (blockScript.blockDir != PlayerHandler.DIR_LEFT)
          {
            blockScript.blockDir = PlayerHandler.DIR_LEFT;
            blockScript.blockTransform.localEulerAngles = new Vector3(0, 90f, 0);
          }
          
          if (!PlayerHandler.isDirChanged)
          {
            if (this.lastPlacedBlock == StageHandler.CITY_ROAD || this.lastPlacedBlock == StageHandler.METRO_UNDERGROUND)
              this.currentBlockXPos += StageHandler.DEFAULT_BLOCK_LENGTH;
            else if (this.lastPlacedBlock == StageHandler.CITY_CROSS)
              this.currentBlockXPos += StageHandler.CROSS_BLOCK_LENGTH;
            else if (this.lastPlacedBlock == StageHandler.METRO_PASSAGE_ENTER)
              this.currentBlockXPos += StageHandler.PASSAGE_BLOCK_LENGTH;
          } //if
          else
          {
            PlayerHandler.isDirChanged = false;
            this.dirChangeManaged = false;
          } //else
        } //else if
        else if (PlayerHandler.currentDir == PlayerHandler.DIR_RIGHT)
        {
          if (blockScript.blockDir != PlayerHandler.DIR_RIGHT)
          {
            blockScript.blockDir = PlayerHandler.DIR_RIGHT;
            blockScript.blockTransform.localEulerAngles = new Vector3(0, 270f, 0);
          }
          
          if (!PlayerHandler.isDirChanged)
          {
            if (this.lastPlacedBlock == StageHandler.CITY_ROAD || this.lastPlacedBlock == StageHandler.METRO_UNDERGROUND)
              this.currentBlockXPos -= StageHandler.DEFAULT_BLOCK_LENGTH;
            else if (this.lastPlacedBlock == StageHandler.CITY_CROSS)
              this.currentBlockXPos -= StageHandler.CROSS_BLOCK_LENGTH;
            else if (this.lastPlacedBlock == StageHandler.METRO_PASSAGE_ENTER)
              this.currentBlockXPos -= StageHandler.PASSAGE_BLOCK_LENGTH;
          } //if
          else
          {
            PlayerHandler.isDirChanged = false;
            this.dirChangeManaged = false;
          } //else
        } //else if

        blockScript.blockTransform.position = new Vector3(this.currentBlockXPos, blockScript.blockTransform.position.y, this.currentBlockZPos);
        // Moving the block to the end of the list keeps the least recently placed blocks first,
        // which are the first checked for reuse.
        this.liveBlocksList.RemoveAt(i);
        this.liveBlocksList.Add(blockScript);

        this.lastPlacedBlock = blockScript.blockType;
        blockScript.recycle = false;
        // distTimer is set to 2 whenever a block is placed, here and for the passage blocks in
        // Update.
        blockScript.distTimer = 2;
        
        Component[] childrenComps;
        int y;
        if (blockScript.blockType == StageHandler.CITY_CROSS)
        {
          childrenComps = null;
          // Random.Range with integer bounds excludes the upper bound, so values run from 1 to 100
          // and the first BlockedEnv child is shown with a 75% chance, otherwise hidden. Only the
          // first child found is changed because of the break.
          if (UnityEngine.Random.Range(1, 101) <= 75)
          {
            childrenComps = blockScript.GetComponentsInChildren(typeof(BlockedEnv), true);
            y = 0;
            foreach (BlockedEnv blockedEnvComp in childrenComps)
            {
              blockedEnvComp.gameObject.SetActive(true);
              break;
            } //foreach
          } //if
          else
          {
            childrenComps = blockScript.GetComponentsInChildren(typeof(BlockedEnv), true);
            foreach (BlockedEnv blockedEnvComp in childrenComps)
            {
              blockedEnvComp.gameObject.SetActive(false);
              break;
            } //foreach
          } //else
        } //if
        
        // In the city, a crossing is always followed by a road. After a road there is a 20% chance
        // of another road and 80% of a crossing, unless stopCityCrossGen forces a road. In the
        // metro, only underground blocks are requested.
        if (StageHandler.envState == StageHandler.CITY_STATE)
        {
          if (this.lastPlacedBlock == StageHandler.CITY_CROSS)
            this.nextNeededBlock = StageHandler.CITY_ROAD;
          else if (this.lastPlacedBlock == StageHandler.CITY_ROAD)
            if (UnityEngine.Random.Range(1, 101) <= 20 || StageHandler.stopCityCrossGen)
              this.nextNeededBlock = StageHandler.CITY_ROAD;
            else
              this.nextNeededBlock = StageHandler.CITY_CROSS;
        } //if
        else if(StageHandler.envState == StageHandler.METRO_STATE)
          this.nextNeededBlock = StageHandler.METRO_UNDERGROUND;

        // At most one block is placed per call, so at most one per frame.
        break;
      } //if
      else if (blockScript.blockRenderer.isVisible)
        blockScript.recycle = true; //if visible, not needed for recycling
    } //for i

    // Blocks of the inactive environment, and both passages, are switched off only once they are
    // off-screen, so nothing disappears in view.
    ArrayList otherBlockList = null;
    
    if (StageHandler.envState == StageHandler.CITY_STATE)
      otherBlockList = this.metroBlocksList;
    else
      otherBlockList = this.cityBlocksList;

    i = 0;
    for (; i < otherBlockList.Count; i++)
    {
      blockScript = (BlockInfo) otherBlockList[i];
      if (!blockScript.blockRenderer.isVisible && blockScript.gameObject.activeSelf)
        blockScript.gameObject.SetActive(false);
    } //for i
    
    blockScript = (BlockInfo) this.metroPassageBlocksList[0];
    if (!blockScript.blockRenderer.isVisible && blockScript.gameObject.activeSelf)
      blockScript.gameObject.SetActive(false);
    blockScript = (BlockInfo) this.metroPassageBlocksList[1];
    if (!blockScript.blockRenderer.isVisible && blockScript.gameObject.activeSelf)
      blockScript.gameObject.SetActive(false);
  } //BlocksPlacement

  /// <summary>
  /// Starts a session: the level comes from stageStartLevel, the camera gets the in-game pose, fog
  /// is turned on, and blocks are preallocated. The component is enabled and the state set to
  /// INITIALIZING only after that, so Update starts its work on the following frame.
  /// </summary>
  public virtual IEnumerator Init()
  {
    StageHandler.currentLevel = StageHandler.stageStartLevel;

    this.LoadInGameAssets();
    
    this.cameraTransform.position = StageHandler.CAM_INGAME_POS;
    this.cameraTransform.eulerAngles = StageHandler.CAM_INGAME_ROT;

    RenderSettings.fog = true;
    // The squared exponential fog mode is set only for the lowest quality setting; otherwise the
    // scene's current fog mode is kept.
    if (LoopHandler.gameBestQuality == 0)
      RenderSettings.fogMode = FogMode.ExponentialSquared;

    this.WarmUp();
    yield return this.StartCoroutine("BlocksPreallocation");

    this.enabled = true;
    StageHandler.stageState = StageHandler.INITIALIZING;
  } //Init
  
  /// <summary>
  /// Does nothing while the game is paused. Each frame it handles exactly one stage state; the
  /// clamped frame time only feeds the environment timer.
  /// </summary>
  public virtual void Update()
  {
    if (LoopHandler.gameInPause)
      return;

    float delta = Time.deltaTime;

    // Frame time is capped at 0.0625 seconds, so a 0.2 second hitch advances the environment timer
    // by only 0.0625.
    if (delta > 0.5f / 8f)
      delta = 0.5f / 8f;
    
    // One-frame state: shows the start text, enables the life-up button and creates the player
    // before moving to WAITING.
    if (StageHandler.stageState == StageHandler.INITIALIZING)
    {
      this.startGameTextScript.Init(Simple2TextHandler.TYPE_NOTIFY_01);

      LoopHandler.needLifeUpButton = true;

      this.StartCoroutine(this.CreatePlayer());
      
      StageHandler.stageState = StageHandler.WAITING;
    } //if
    else if (StageHandler.stageState == StageHandler.WAITING)
    {
      // Blocks keep being recycled while the start text is shown. The level, generator and score
      // systems start only once the text reports DONE.
      this.BlocksPlacement();
      
      if (this.startGameTextScript.state == Simple2TextHandler.DONE)
      {
        this.startGameTextScript.Clear();
        
        this.levelConfigScript.Init();
        this.generatorScript.Init();
        this.scoreScript.Init();
        
        StageHandler.stageState = StageHandler.UPDATING;
      } //if
    } //else if
    else if (StageHandler.stageState == StageHandler.UPDATING && PlayerHandler.causeOfDeath == PlayerHandler.NONE)
    {
      if (StageHandler.currentLevel == 0)
      {
        // At level 0, every help text that is enabled and not yet shown is marked as shown and
        // stored in PlayerPrefs under "howTo<k>-show", and a pause is requested. Each text
        // therefore triggers only once across sessions.
        for (int k = 0; k < LoopHandler.HOW_TO_COUNT; k++)
        {
          if (LoopHandler.enableHowToPlay == 1 && LoopHandler.howToTextsNeededList[k] == 0)
          {
            LoopHandler.needHowToPlayPause = true;
            
            LoopHandler.howToTextsNeededList[k] = 1;
            PlayerPrefs.SetInt("howTo" + k + "-show", LoopHandler.howToTextsNeededList[k]);
          } //if
        } //for k
      } //if
      
      if (StageHandler.needLevelUp)
      {
        StageHandler.needLevelUp = false;
        
        StageHandler.lastLevel = StageHandler.currentLevel;
        StageHandler.currentLevel += 1;
        
        // Both LevelUp calls receive the level being left, not the new one.
        this.levelConfigScript.LevelUp(StageHandler.lastLevel);
        this.StartCoroutine(this.generatorScript.LevelUp(StageHandler.lastLevel));
      } //if

      this.stageUpTimer += delta;
      // After the timer expires, the sub-state machine runs on every frame until it returns to
      // NONE. Each frame takes at most one step, because the branches are an if/else-if chain.
      if (this.stageUpTimer >= this.stageUpTTL || this.envSubState != StageHandler.NONE)
      {
        int i = 0;
        BlockInfo blockScript = null;
        
        // The first step only marks the start and clears the end-of-environment flag; crossing
        // generation stops on the next frame.
        if (this.envSubState == StageHandler.NONE)
        {
          this.envSubState = StageHandler.STOP_GEN_CITY_CROSS_STATE;
          StageHandler.reachedEndOfEnv = false;
        } //if
        else if (this.envSubState == StageHandler.STOP_GEN_CITY_CROSS_STATE)
        {
          this.envSubState = StageHandler.WAIT_CITY_CROSS_DISABLE_STATE;
          StageHandler.stopCityCrossGen = true;
        } //else if
        else if (this.envSubState == StageHandler.WAIT_CITY_CROSS_DISABLE_STATE)
        {
          // Switching waits until the last placed block is a straight road or underground block
          // and no crossing is visible. In metro the live list holds no crossings, so only the
          // first condition matters.
          if (this.lastPlacedBlock == StageHandler.CITY_ROAD || this.lastPlacedBlock == StageHandler.METRO_UNDERGROUND)
          {
            bool doCheck = true;
            i = 0;
            for (; i < this.liveBlocksList.Count; i++)
            {
              blockScript = (BlockInfo) this.liveBlocksList[i];
              if (blockScript.blockType == StageHandler.CITY_CROSS)
                if (blockScript.blockRenderer.isVisible)
                  doCheck = false;
            } //for i

            if (doCheck)
              this.envSubState = StageHandler.GEN_END_ENV_BLOCK_STATE;
          } //if
        } //else if
        else if (this.envSubState == StageHandler.GEN_END_ENV_BLOCK_STATE)
        {
          // The passage block is placed at the cursor, and afterwards the live list of the new
          // environment is reactivated and all of its blocks made reusable.
          this.envSubState = StageHandler.WAIT_END_ENV_STATE;

          if (StageHandler.envState == StageHandler.CITY_STATE)
          {
            this.stageUpTTL = StageHandler.METRO_TTL;

            // envState is switched before SetEndBlockPos, which therefore takes its metro branch:
            // a 100-unit advance past the last road, with the entry block facing along the track.
            StageHandler.envState = StageHandler.METRO_STATE;
            this.liveBlocksList = this.metroBlocksList;
            this.nextNeededBlock = StageHandler.METRO_UNDERGROUND;
            
            blockScript = (BlockInfo) this.metroPassageBlocksList[0];
            blockScript.gameObject.SetActive(true);

            this.SetEndBlockPos(blockScript);

            blockScript.blockTransform.position = new Vector3(this.currentBlockXPos, blockScript.blockTransform.position.y, this.currentBlockZPos);
            this.lastPlacedBlock = blockScript.blockType;
            blockScript.distTimer = 2;
          } //if
          else
          {
            this.stageUpTTL = StageHandler.CITY_TTL;

            // envState is switched to city before SetEndBlockPos, which therefore takes its city
            // branch: the cursor skips a road plus a passage length and the exit block is turned
            // the opposite way.
            StageHandler.envState = StageHandler.CITY_STATE;
            this.liveBlocksList = this.cityBlocksList;
            this.nextNeededBlock = StageHandler.CITY_ROAD;

            // The time of day advances only on the return to the city, so it changes once per full
            // city/metro cycle; any value other than day or sunset wraps to day.
            if (StageHandler.envTime == StageHandler.ENV_DAY)
              StageHandler.envTime = StageHandler.ENV_SUNSET;
            else if (StageHandler.envTime == StageHandler.ENV_SUNSET)
              StageHandler.envTime = StageHandler.ENV_NIGHT;
            else
              StageHandler.envTime = StageHandler.ENV_DAY;

            //Update LightMaps
            LightmapData[] lightmapData = new LightmapData[2];
            lightmapData[0] = new LightmapData();
            lightmapData[1] = new LightmapData();

            blockScript = (BlockInfo) this.metroPassageBlocksList[1];
            blockScript.gameObject.SetActive(true);
            
            this.SetEndBlockPos(blockScript);

            blockScript.blockTransform.position = new Vector3(this.currentBlockXPos, blockScript.blockTransform.position.y, this.currentBlockZPos);
            this.lastPlacedBlock = blockScript.blockType;
            blockScript.distTimer = 2;

            // The lightmaps for the new time are applied at this step. Lights, colors and sky
            // change only later, when SetupEnvRenderSettings runs after the end of the environment
            // is reached.
            if (StageHandler.envTime == StageHandler.ENV_DAY)
              lightmapData[0].lightmapFar = this.dayTimeLightmap;
            else if (StageHandler.envTime == StageHandler.ENV_SUNSET)
              lightmapData[0].lightmapFar = this.sunsetTimeLightmap;
            else
              lightmapData[0].lightmapFar = this.nightTimeLightmap;
              
            lightmapData[1].lightmapFar = this.metroLightmap;
            
            LightmapSettings.lightmaps = lightmapData;
          } //else
          
          i = 0;
          for (; i < this.liveBlocksList.Count; i++)
          {
            blockScript = (BlockInfo) this.liveBlocksList[i];
            
            if (StageHandler.envState == StageHandler.CITY_STATE && (blockScript.blockType == StageHandler.CITY_ROAD || blockScript.blockType == StageHandler.CITY_CROSS))
              blockScript.gameObject.SetActive(true);
            else if (StageHandler.envState == StageHandler.METRO_STATE && blockScript.blockType == StageHandler.METRO_UNDERGROUND)
              blockScript.gameObject.SetActive(true);
            
            // Marking every block reusable lets blocks that were parked unseen be placed at once,
            // instead of waiting to be seen first.
            blockScript.recycle = true;

            // Light effects on the live blocks are off in daytime and on at sunset and night.
            if (StageHandler.envTime == StageHandler.ENV_DAY)
              blockScript.EnableLightsFx(false);
            else
              blockScript.EnableLightsFx(true);
          } //for i
        } //else if
        else if (this.envSubState == StageHandler.WAIT_END_ENV_STATE && StageHandler.reachedEndOfEnv)
        {
          this.envSubState = StageHandler.NONE;

          StageHandler.stopCityCrossGen = false;
          StageHandler.reachedEndOfEnv = false;
          
          this.stageUpTimer = 0;

          LoopHandler.needPlaytimeScoreText = true;
          ScoreHandler.ComputeScore(StageHandler.ENV_SCORE, false, Vector3.zero);

          // At most one achievement flag is checked per transition, and each is set only from 0.
          // In order: metro reached at day, sunset city, night city, and a day city, which is
          // reached again after night.
          if (StageHandler.envTime == StageHandler.ENV_DAY && StageHandler.envState == StageHandler.METRO_STATE
            && LoopHandler.metroReachedAch == 0)
            LoopHandler.metroReachedAch = 1;
          else if (StageHandler.envTime == StageHandler.ENV_SUNSET && StageHandler.envState == StageHandler.CITY_STATE
            && LoopHandler.sunsetReachedAch == 0)
            LoopHandler.sunsetReachedAch = 1;
          else if (StageHandler.envTime == StageHandler.ENV_NIGHT && StageHandler.envState == StageHandler.CITY_STATE
            && LoopHandler.nightReachedAch == 0)
            LoopHandler.nightReachedAch = 1;
          else if (StageHandler.envTime == StageHandler.ENV_DAY && StageHandler.envState == StageHandler.CITY_STATE
            && LoopHandler.dawnReachedAch == 0)
            LoopHandler.dawnReachedAch = 1;

          this.StartCoroutine(this.SetupEnvRenderSettings());
        } //else if
      } //if

      // No blocks are recycled while waiting for the end of the environment, so the passage just
      // placed stays the last block of the track.
      if (this.envSubState != StageHandler.WAIT_END_ENV_STATE)
        this.BlocksPlacement();

      // Each sky is counter-rotated by the camera's yaw; a camera yaw of 90 gives every sky a yaw
      // of -90.
      if (PlayerHandler.subState != PlayerHandler.NONE)
      {
        this.skyDayTransform.eulerAngles = new Vector3(0, -this.cameraTransform.eulerAngles.y, 0);
        this.skySunsetTransform.eulerAngles = new Vector3(0, -this.cameraTransform.eulerAngles.y, 0);
        this.skyNightTransform.eulerAngles = new Vector3(0, -this.cameraTransform.eulerAngles.y, 0);
      } //if
      
      // At most 5 units are credited per frame. Moving 12 units in one frame adds 5 to
      // distTraveled and 1 point, then resets the reference point, so the remaining 7 units are
      // dropped.
      float distMoved = Vector3.Distance(this.playerTransform.position, StageHandler.lastPlayerPos);
      if (distMoved >= StageHandler.MIN_DIST_FOR_SCORE)
      {
        StageHandler.distTraveled += (int) StageHandler.MIN_DIST_FOR_SCORE;
        StageHandler.lastPlayerPos = this.playerTransform.position;

        ScoreHandler.ComputeScore(StageHandler.DIST_SCORE, false, Vector3.zero);
      } //if
    } //else if
    else if (StageHandler.stageState == StageHandler.UPDATING &&
      PlayerHandler.causeOfDeath != PlayerHandler.NONE &&
      PlayerHandler.enableLifeUp && !PlayerHandler.waitForCamReposition)
    {
      if (this.playerTransform != null)
        Destroy(this.playerTransform.gameObject);
      this.StartCoroutine(this.CreatePlayer());
      
      StageHandler.playerRecreated = true;
    } //else if
    else if (StageHandler.stageState == StageHandler.CLEARING)
    {
      // Disabling the component stops Update until Init enables it again.
      this.enabled = false;

      StageHandler.stageState = StageHandler.NONE;
    } //else if
  } //Update

  /// <summary>
  /// Resets the stage statics and the placement cursor, and sets CLEARING so the next Update
  /// disables the component. It destroys nothing; ClearFinal removes the objects. A full clear also
  /// resets the stage mode and the start level.
  /// </summary>
  public virtual void Clear(bool full)
  {
    StageHandler.stageState = StageHandler.CLEARING;

    StageHandler.currentLevel = StageHandler.NONE;
    StageHandler.lastLevel = StageHandler.NONE;

    if (full)
    {
      StageHandler.stageMode = StageHandler.NONE;
      StageHandler.stageStartLevel = 0;
    } //if
    
    StageHandler.needLevelUp = false;
    StageHandler.playerRecreated = false;
    StageHandler.lastPlayerPos = Vector3.zero;
    StageHandler.needMessageType = StageHandler.MSG_NONE;
    StageHandler.distTraveled = 0;
    this.stageUpTimer = 0;
    this.stageUpTTL = 0;

    StageHandler.stopCityCrossGen = false;
    StageHandler.reachedEndOfEnv = false;

    StageHandler.envTime = StageHandler.NONE;
    StageHandler.envState = StageHandler.NONE;
    this.envSubState = StageHandler.NONE;
    this.nextNeededBlock = StageHandler.NONE;
    this.lastPlacedBlock = StageHandler.NONE;
    this.currentBlockZPos = StageHandler.STAGE_Z_POS + StageHandler.DEFAULT_BLOCK_LENGTH * 0.2f;
    this.currentBlockXPos = 0;
    this.dirChangeManaged = false;
  } //Clear

  /// <summary>
  /// Tears down a session: clears the helper systems and block lists, destroys the player and every
  /// child of this object, and restores the menu camera, fog, ambient light, background and lights.
  /// </summary>
  public virtual void ClearFinal()
  {
    this.levelConfigScript.Clear();
    this.generatorScript.Clear();
    this.scoreScript.Clear(false);

    // Clearing liveBlocksList also empties whichever pool it currently refers to.
    this.liveBlocksList.Clear();
    this.cityBlocksList.Clear();
    this.metroBlocksList.Clear();
    this.metroPassageBlocksList.Clear();

    if (this.playerTransform != null)
      Destroy(this.playerTransform.gameObject);
    
    // GetComponentsInChildren also returns this object's own transform, which is why it is skipped
    // below. Inactive children are included because of the true argument.
    Component[] childTransformComps = this.GetComponentsInChildren(typeof(Transform), true);
    Transform childTransform = null;
    foreach (Transform childTransformComp in childTransformComps)
    {
      childTransform = childTransformComp;
      if (childTransform != this.objectTransform)
        Destroy(childTransform.gameObject);
    } //foreach
    
    this.cameraTransform.position = StageHandler.CAM_MENU_POS;
    this.cameraTransform.eulerAngles = StageHandler.CAM_MENU_ROT;

    RenderSettings.fog = false;
    RenderSettings.ambientLight = Color.white;
    Camera.main.backgroundColor = Color.black;
    
    this.dayLight.SetActive(false);
    this.sunsetLight.SetActive(false);
    this.nightLight.SetActive(false);
    
    this.skyDayTransform.gameObject.SetActive(false);
    this.skySunsetTransform.gameObject.SetActive(false);
    this.skyNightTransform.gameObject.SetActive(false);

    this.UnloadInGameAssets();
  } //ClearFinal

  /// <summary>
  /// Destroys only the children tagged NEED_DESTROY, inactive ones included, and leaves the block
  /// pool and the player in place unless they carry that tag.
  /// </summary>
  public virtual void CleanUpScene()
  {
    Component[] childTransformComps;
    Transform childTransform = null;

    childTransformComps = this.GetComponentsInChildren(typeof(Transform), true);
    foreach (Transform childTransformComp in childTransformComps)
    {
      childTransform = childTransformComp;
      if (childTransform != this.objectTransform && childTransform.CompareTag(StageHandler.NEED_DESTROY))
        Destroy(childTransform.gameObject);
    } //foreach
  } //CleanUpScene

  /// <summary>
  /// Posts the run's score under the leaderboard id constant and adds collected coins to the stored
  /// total. Coins are also awarded through the plugin call only when at least one was collected.
  /// Weapon counts, the smashed-enemy total and the four achievement flags are stored, and
  /// PlayerPrefs.Save writes everything to disk.
  /// </summary>
  public virtual void SaveData()
  {
    SocialGaming.PostScore((int) ScoreHandler.currentScore, SocialGaming.HIGHSCORES_LB_ID);
    
    if (ScoreHandler.coinsCollectedCount > 0)
    {
      LoopHandler.availableCoins += ScoreHandler.coinsCollectedCount;
      LoopHandler.lastAvailableCoins = LoopHandler.availableCoins;
      TapjoyPlugin.AwardTapPoints(ScoreHandler.coinsCollectedCount);

      PlayerPrefs.SetInt("availableCoins", LoopHandler.availableCoins);
    } //if

    PlayerPrefs.SetInt("chainsawCount", LoopHandler.chainsawCount);
    PlayerPrefs.SetInt("shotgunCount", LoopHandler.shotgunCount);

    LoopHandler.zombiesSmashedCount += ScoreHandler.enemiesKilledCount;
    
    PlayerPrefs.SetInt("zombiesSmashedCount", LoopHandler.zombiesSmashedCount);

    PlayerPrefs.SetInt("metroReachedAch", LoopHandler.metroReachedAch);
    PlayerPrefs.SetInt("sunsetReachedAch", LoopHandler.sunsetReachedAch);
    PlayerPrefs.SetInt("nightReachedAch", LoopHandler.nightReachedAch);
    PlayerPrefs.SetInt("dawnReachedAch", LoopHandler.dawnReachedAch);

    PlayerPrefs.Save();
  } //SaveData

  /// <summary>
  /// Applies the background, fog color, ambient light, light, sky and lightmaps for the current
  /// environment and time of day. City lights are only switched on here; the metro branch switches
  /// all three off, and it runs between every two city periods.
  /// </summary>
  private IEnumerator SetupEnvRenderSettings()
  {
    Camera mainCam = Camera.main;
    LightmapData[] lightmapData = new LightmapData[2];
    lightmapData[0] = new LightmapData();
    lightmapData[1] = new LightmapData();

    if (StageHandler.envState == StageHandler.CITY_STATE)
    {
      if (StageHandler.envTime == StageHandler.ENV_DAY)
      {
        mainCam.backgroundColor = new Color(0.866f, 0.952f, 0.976f, 1);
        // Fog takes the background color so distant geometry fades into the background.
        RenderSettings.fogColor = mainCam.backgroundColor;

        RenderSettings.ambientLight = Color.white;
        
        this.dayLight.SetActive(true);
        // Skies appear only above the lowest quality setting.
        if (LoopHandler.gameBestQuality > 0)
          this.skyDayTransform.gameObject.SetActive(true);
        
        lightmapData[0].lightmapFar = this.dayTimeLightmap;
        lightmapData[1].lightmapFar = this.metroLightmap;
        LightmapSettings.lightmaps = lightmapData;
      } //if
      else if (StageHandler.envTime == StageHandler.ENV_SUNSET)
      {
        mainCam.backgroundColor = new Color(0.705f, 0.219f, 0.227f, 1);
        RenderSettings.fogColor = mainCam.backgroundColor;

        RenderSettings.ambientLight = new Color(1f, 0.588f, 1f, 1);

        this.sunsetLight.SetActive(true);
        if (LoopHandler.gameBestQuality > 0)
          this.skySunsetTransform.gameObject.SetActive(true);

        lightmapData[0].lightmapFar = this.sunsetTimeLightmap;
        lightmapData[1].lightmapFar = this.metroLightmap;
        LightmapSettings.lightmaps = lightmapData;
      } //else if
      else if (StageHandler.envTime == StageHandler.ENV_NIGHT)
      {
        mainCam.backgroundColor = new Color(0.094f, 0.086f, 0.192f, 1);
        RenderSettings.fogColor = mainCam.backgroundColor;
        
        RenderSettings.ambientLight = new Color(0.588f, 1f, 1f, 1);
        
        this.nightLight.SetActive(true);
        if (LoopHandler.gameBestQuality > 0)
          this.skyNightTransform.gameObject.SetActive(true);

        lightmapData[0].lightmapFar = this.nightTimeLightmap;
        lightmapData[1].lightmapFar = this.metroLightmap;
        LightmapSettings.lightmaps = lightmapData;
      } //else if
    } //if
    else if (StageHandler.envState == StageHandler.METRO_STATE)
    {
      mainCam.backgroundColor = new Color(0.403f, 0.384f, 0.274f, 1);
      RenderSettings.fogColor = mainCam.backgroundColor;

      // Skies are hidden at once when entering the metro, while light and ambient changes wait 2
      // seconds in the coroutine.
      this.skyDayTransform.gameObject.SetActive(false);
      this.skySunsetTransform.gameObject.SetActive(false);
      this.skyNightTransform.gameObject.SetActive(false);

      if (StageHandler.envTime == StageHandler.ENV_DAY)
        lightmapData[0].lightmapFar = this.dayTimeLightmap;
      else if (StageHandler.envTime == StageHandler.ENV_SUNSET)
        lightmapData[0].lightmapFar = this.sunsetTimeLightmap;
      else
        lightmapData[0].lightmapFar = this.nightTimeLightmap;
      
      lightmapData[1].lightmapFar = this.metroLightmap;
      LightmapSettings.lightmaps = lightmapData;

      yield return new WaitForSeconds(2f);

      RenderSettings.ambientLight = Color.white;
      
      this.dayLight.SetActive(false);
      this.sunsetLight.SetActive(false);
      this.nightLight.SetActive(false);
    } //else if
  } //SetupEnvRenderSettings

  /// <summary>
  /// After a turn, puts the cursor half a crossing length (28.6575) from
  /// PlayerHandler.currentCrossPos. Example: turning from UP to LEFT at a crossing at (0, -237.315)
  /// gives X 28.6575 and Z -265.9725. An axis whose previous direction matches no branch keeps its
  /// old value.
  /// </summary>
  private void ChangeBlocksPosDir()
  {
    if (PlayerHandler.currentDir == PlayerHandler.DIR_UP)
    {
      this.currentBlockZPos = PlayerHandler.currentCrossPos.z - StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
      if (PlayerHandler.lastDir == PlayerHandler.DIR_LEFT)
        this.currentBlockXPos = PlayerHandler.currentCrossPos.x + StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
      else if (PlayerHandler.lastDir == PlayerHandler.DIR_RIGHT)
        this.currentBlockXPos = PlayerHandler.currentCrossPos.x - StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
    } //if
    else if (PlayerHandler.currentDir == PlayerHandler.DIR_DOWN)
    {
      this.currentBlockZPos = PlayerHandler.currentCrossPos.z + StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
      if (PlayerHandler.lastDir == PlayerHandler.DIR_LEFT)
        this.currentBlockXPos = PlayerHandler.currentCrossPos.x + StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
      else if (PlayerHandler.lastDir == PlayerHandler.DIR_RIGHT)
        this.currentBlockXPos = PlayerHandler.currentCrossPos.x - StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
    } //else if
    else if (PlayerHandler.currentDir == PlayerHandler.DIR_LEFT)
    {
      if (PlayerHandler.lastDir == PlayerHandler.DIR_UP)
        this.currentBlockZPos = PlayerHandler.currentCrossPos.z - StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
      else if (PlayerHandler.lastDir == PlayerHandler.DIR_DOWN)
        this.currentBlockZPos = PlayerHandler.currentCrossPos.z + StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
      this.currentBlockXPos = PlayerHandler.currentCrossPos.x + StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
    } //else if
    else if (PlayerHandler.currentDir == PlayerHandler.DIR_RIGHT)
    {
      if (PlayerHandler.lastDir == PlayerHandler.DIR_UP)
        this.currentBlockZPos = PlayerHandler.currentCrossPos.z - StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
      else if (PlayerHandler.lastDir == PlayerHandler.DIR_DOWN)
        this.currentBlockZPos = PlayerHandler.currentCrossPos.z + StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
      this.currentBlockXPos = PlayerHandler.currentCrossPos.x - StageHandler.CROSS_BLOCK_LENGTH * 0.5f;
    } //else if
  } //ChangeBlocksPosDir

  /// <summary>
  /// Moves the cursor for the passage block that ends an environment and sets that block's
  /// rotation. Entering metro (UP, cursor -394.63 after a road): Z becomes -494.63, rotation 180,
  /// and the next underground block lands 34.685 further. Returning to city (UP, cursor -600): Z
  /// becomes -734.685, rotation 0, and the next road lands on the same cursor.
  /// </summary>
  private void SetEndBlockPos(BlockInfo blockScript)
  {
    if (PlayerHandler.currentDir == PlayerHandler.DIR_UP)
    {
      if (StageHandler.envState == StageHandler.METRO_STATE)
      {
        this.currentBlockZPos -= StageHandler.DEFAULT_BLOCK_LENGTH;
        blockScript.blockTransform.localEulerAngles = new Vector3(0, 180f, 0);
      } //if
      else if (StageHandler.envState == StageHandler.CITY_STATE)
      {
        this.currentBlockZPos -= StageHandler.DEFAULT_BLOCK_LENGTH + StageHandler.PASSAGE_BLOCK_LENGTH;
        blockScript.blockTransform.localEulerAngles = new Vector3(0, 0, 0);
      } //if
    } //if
    else if (PlayerHandler.currentDir == PlayerHandler.DIR_DOWN)
    {
      if (StageHandler.envState == StageHandler.METRO_STATE)
      {
        this.currentBlockZPos += StageHandler.DEFAULT_BLOCK_LENGTH;
        blockScript.blockTransform.localEulerAngles = new Vector3(0, 0, 0);
      } //if
      else if (StageHandler.envState == StageHandler.CITY_STATE)
      {
        this.currentBlockZPos += StageHandler.DEFAULT_BLOCK_LENGTH + StageHandler.PASSAGE_BLOCK_LENGTH;
        blockScript.blockTransform.localEulerAngles = new Vector3(0, 180f, 0);
      } //if
    } //else if
    else if (PlayerHandler.currentDir == PlayerHandler.DIR_LEFT)
    {
      if (StageHandler.envState == StageHandler.METRO_STATE)
      {
        this.currentBlockXPos += StageHandler.DEFAULT_BLOCK_LENGTH;
        blockScript.blockTransform.localEulerAngles = new Vector3(0, 90f, 0);
      } //if
      else if (StageHandler.envState == StageHandler.CITY_STATE)
      {
        this.currentBlockXPos += StageHandler.DEFAULT_BLOCK_LENGTH + StageHandler.PASSAGE_BLOCK_LENGTH;
        blockScript.blockTransform.localEulerAngles = new Vector3(0, 270f, 0);
      } //if
    } //else if
    else if (PlayerHandler.currentDir == PlayerHandler.DIR_RIGHT)
      if (StageHandler.envState == StageHandler.METRO_STATE)
      {
        this.currentBlockXPos -= StageHandler.DEFAULT_BLOCK_LENGTH;
        blockScript.blockTransform.localEulerAngles = new Vector3(0, 270f, 0);
      } //if
      else if (StageHandler.envState == StageHandler.CITY_STATE)
      {
        this.currentBlockXPos -= StageHandler.DEFAULT_BLOCK_LENGTH + StageHandler.PASSAGE_BLOCK_LENGTH;
        blockScript.blockTransform.localEulerAngles = new Vector3(0, 90f, 0);
      } //if
  } //SetEndBlockPos
} //StageHandler
