// The host's part of the scene: what the engine's editor would have built for the game. It makes the
// camera, the lights, skies and lightmaps, the LoopHandler with its screen elements, the stage with
// its handlers and prefabs, the audio manager and a GameCenterManager object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class GameScene
{
  public Camera camera;
  public LoopHandler loop;
  public StageHandler stage;
  public AudioManager audio;
  public Simple2TextHandler startText;
  public GameObject gameCenterManager;

  private static readonly List<(FieldInfo field, object value)> firstValues = typeof(LoopHandler).Assembly.GetTypes()
    .Concat(typeof(Prime31.PlayGameServices).Assembly.GetTypes())
    .Where(type => !type.ContainsGenericParameters)
    .SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
    .Where(field => !field.IsLiteral && !field.IsInitOnly)
    .Select(field => (field, field.GetValue(null))).ToList();

  /// <summary>Launches the game as a new process of the device would: every static of the game and of
  /// the stand-ins back to its first value, the random numbers from the seed, then the scene built
  /// anew, its PlayerPrefs read back from their file.</summary>
  public static GameScene Launch(RuntimePlatform platform, int seed)
  {
    // Arrays and collections are copied, so what one launch adds to them goes with it.
    foreach ((FieldInfo field, object value) in firstValues)
      field.SetValue(null, value is Array array ? array.Clone() : value is IEnumerable && !(value is string) ? Activator.CreateInstance(value.GetType()) : value);
    UnityEngine.Random.InitState(seed);
    return Build(platform);
  }

  /// <summary>Builds the scene on a new, empty one, for a device of the given platform.</summary>
  private static GameScene Build(RuntimePlatform platform)
  {
    EngineHost.NewScene();
    Application.platform = platform;
    var scene = new GameScene();

    var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
    scene.camera = cameraObject.AddComponent<Camera>();
    cameraObject.transform.position = StageHandler.CAM_MENU_POS;
    cameraObject.transform.eulerAngles = StageHandler.CAM_MENU_ROT;

    GameObject stageObject = Inactive("Stage");
    scene.stage = stageObject.AddComponent<StageHandler>();
    scene.stage.levelConfigScript = stageObject.AddComponent<LevelsConfigurator>();
    scene.stage.generatorScript = stageObject.AddComponent<ElementsGenerator>();
    scene.stage.scoreScript = stageObject.AddComponent<ScoreHandler>();
    scene.stage.dayLight = Inactive("Day Light");
    scene.stage.sunsetLight = Inactive("Sunset Light");
    scene.stage.nightLight = Inactive("Night Light");
    scene.stage.skyDayTransform = Shown("Sky Day", null, false).transform;
    scene.stage.skySunsetTransform = Shown("Sky Sunset", null, false).transform;
    scene.stage.skyNightTransform = Shown("Sky Night", null, false).transform;
    scene.stage.dayTimeLightmap = new Texture2D(256, 256) { name = "day lightmap" };
    scene.stage.sunsetTimeLightmap = new Texture2D(256, 256) { name = "sunset lightmap" };
    scene.stage.nightTimeLightmap = new Texture2D(256, 256) { name = "night lightmap" };
    scene.stage.metroLightmap = new Texture2D(256, 256) { name = "metro lightmap" };

    GameObject player = EngineHost.Prefab("Player");
    player.transform.eulerAngles = new Vector3(0, 180, 0);
    player.AddComponent<PlayerHandler>();
    GameObject genPoint = Shown("Gen Point", player.transform, true);
    genPoint.tag = StageHandler.GEN_OBJECT;
    genPoint.transform.localPosition = new Vector3(0, 0, 60);
    scene.stage.playerPrefab = player.transform;
    scene.stage.blockCityRoadPrefab = Block("City Road", StageHandler.CITY_ROAD);
    scene.stage.blockCityCrossPrefab = Block("City Cross", StageHandler.CITY_CROSS);
    Shown("Blocked Way", scene.stage.blockCityCrossPrefab, true).AddComponent<BlockedEnv>();
    scene.stage.blockMetroUndergroundPrefab = Block("Metro Underground", StageHandler.METRO_UNDERGROUND);
    scene.stage.blockMetroPassageEnterPrefab = Block("Metro Passage Enter", StageHandler.METRO_PASSAGE_ENTER);
    scene.stage.blockMetroPassageExitPrefab = Block("Metro Passage Exit", StageHandler.METRO_PASSAGE_EXIT);
    Shown("Exit_Passage", scene.stage.blockMetroPassageExitPrefab, true);
    scene.stage.generatorScript.elementPrefabs = new[] { Element("Zombie", StageHandler.ZOMBIE), Element("Coin", StageHandler.COIN_01) };

    GameObject textObject = Inactive("Start Text");
    scene.startText = textObject.AddComponent<Simple2TextHandler>();
    scene.startText.firstText = Text("Get Ready", textObject.transform);
    scene.startText.secondText = Text("Run!", textObject.transform);
    scene.stage.startGameTextScript = scene.startText;
    textObject.SetActive(true);
    stageObject.SetActive(true);

    GameObject audioObject = Inactive("Audio Manager");
    scene.audio = audioObject.AddComponent<AudioManager>();
    scene.audio.musicSource = audioObject.AddComponent<AudioSource>();
    scene.audio.soundFxSource = audioObject.AddComponent<AudioSource>();
    scene.audio.musicClips = new[] { new AudioClip("menu music") };
    scene.audio.soundFxClips = new[] { new AudioClip("clear data sound") };
    audioObject.SetActive(true);

    scene.gameCenterManager = new GameObject("GameCenterManager");

    // Each screen element of LoopHandler is an object of the same name, off until a screen shows it.
    GameObject loopObject = Inactive("LoopHandler");
    scene.loop = loopObject.AddComponent<LoopHandler>();
    foreach (FieldInfo field in typeof(LoopHandler).GetFields(BindingFlags.Public | BindingFlags.Instance))
    {
      if (field.FieldType == typeof(Renderer))
        field.SetValue(scene.loop, Shown(field.Name, loopObject.transform, false).GetComponent<MeshRenderer>());
      else if (field.FieldType == typeof(TextMesh))
        field.SetValue(scene.loop, Text(field.Name, loopObject.transform));
    }
    scene.loop.stageHandler = scene.stage;
    loopObject.SetActive(true);
    return scene;
  }

  private static GameObject Inactive(string name)
  {
    var go = new GameObject(name);
    go.SetActive(false);
    return go;
  }

  /// <summary>An object with a mesh renderer under the parent, on or off.</summary>
  private static GameObject Shown(string name, Transform parent, bool active)
  {
    var go = new GameObject(name);
    go.SetActive(active);
    go.transform.parent = parent;
    go.AddComponent<MeshRenderer>();
    return go;
  }

  private static TextMesh Text(string name, Transform parent)
  {
    var go = new GameObject(name);
    go.SetActive(false);
    go.transform.parent = parent;
    TextMesh text = go.AddComponent<TextMesh>();
    text.text = name;
    return text;
  }

  /// <summary>A block prefab turned for the way up, with its renderer and a light effect.</summary>
  private static Transform Block(string name, int blockType)
  {
    GameObject block = EngineHost.Prefab(name);
    block.transform.eulerAngles = new Vector3(0, 180, 0);
    block.AddComponent<MeshRenderer>();
    block.AddComponent<BlockInfo>().blockType = blockType;
    Shown("Street Light", block.transform, true).tag = StageHandler.LIGHT_FX;
    return block.transform;
  }

  private static Transform Element(string name, string tag)
  {
    GameObject element = EngineHost.Prefab(name);
    element.tag = tag;
    element.AddComponent<MeshRenderer>();
    return element.transform;
  }
}
