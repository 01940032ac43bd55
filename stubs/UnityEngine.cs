// Stand-in for the game engine (UnityEngine): a plain replacement, not a rebuild of the engine.
// It holds only the members that the game's scripts call, and does the engine's own work plainly:
// a scene of game objects with components, Awake/Start/Update each frame, coroutines, prefab
// instances, Destroy at the end of the frame, renderer visibility from the main camera and
// PlayerPrefs kept in a file. EngineHost is the host's entry: it runs frames and starts empty scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public class Object
  {
    public string name;
    internal bool destroyed;

    public static bool operator ==(Object a, Object b)
    {
      bool aNull = a is null || a.destroyed;
      bool bNull = b is null || b.destroyed;
      if (aNull || bNull)
        return aNull && bNull;
      return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static void Destroy(Object obj)
    {
      if (!(obj is null))
        EngineHost.destroyQueue.Add(obj);
    }

    /// <summary>Copies the whole hierarchy of a game object, or of a component's game object, with
    /// its components, and returns the copy of what was given.</summary>
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
      GameObject source = original is Component comp ? comp.gameObject : (GameObject) original;
      var copies = new Dictionary<Object, Object>();
      GameObject clone = CloneHierarchy(source, null, copies);
      clone.name = source.name + "(Clone)";
      clone.transform.position = position;
      clone.transform.rotation = rotation;
      EngineHost.Awaken(clone);
      return copies[original];
    }

    private static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> copies)
    {
      var clone = new GameObject(source.name, false);
      clone.tag = source.tag;
      clone.layer = source.layer;
      clone.activeSelf = source.activeSelf;
      clone.transform.localPosition = source.transform.localPosition;
      clone.transform.localRotation = source.transform.localRotation;
      clone.transform.SetParentKeepLocal(parent);
      copies[source] = clone;
      copies[source.transform] = clone.transform;
      foreach (Component component in source.components)
      {
        if (component is Transform)
          continue;
        // MemberwiseClone copies each field as it stands, so a field of a copied script that
        // points to another object in the same hierarchy (a child's TextMesh, say) still points to
        // the original's object. Unity's Instantiate redirects such references to the matching
        // copies.
        var copy = (Component) component.MemberwiseClone();
        copy.gameObject = clone;
        if (copy is MonoBehaviour behaviour)
        {
          behaviour.awoken = false;
          behaviour.started = false;
        }
        clone.components.Add(copy);
        copies[component] = copy;
      }
      foreach (Transform child in source.transform.children)
        CloneHierarchy(child.gameObject, clone.transform, copies);
      EngineHost.Register(clone);
      return clone;
    }
  }

  public class Component : Object
  {
    public GameObject gameObject;
    public Transform transform => this.gameObject.transform;
    public new string name { get => this.gameObject.name; set => this.gameObject.name = value; }
    public string tag { get => this.gameObject.tag; set => this.gameObject.tag = value; }

    public Component GetComponent(Type type) => this.gameObject.GetComponent(type);
    public T GetComponent<T>() where T : Component => (T) this.gameObject.GetComponent(typeof(T));
    public bool CompareTag(string tag) => this.gameObject.tag == tag;

    /// <summary>Components of the type on this object and every object below it, this one first.</summary>
    public Component[] GetComponentsInChildren(Type type, bool includeInactive)
    {
      var found = new List<Component>();
      Collect(this.gameObject, type, includeInactive, found);
      return found.ToArray();
    }

    private static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
    {
      if (!includeInactive && !go.activeInHierarchy)
        return;
      found.AddRange(go.components.Where(c => type.IsInstanceOfType(c)));
      foreach (Transform child in go.transform.children.ToList())
        Collect(child.gameObject, type, includeInactive, found);
    }
  }

  public class Behaviour : Component
  {
    public bool enabled = true;
  }

  public sealed class Coroutine
  {
    internal IEnumerator routine;
    internal MonoBehaviour owner;
    internal bool done;
    internal Coroutine waitFor;
    internal float wakeTime;
    internal int lastStepFrame;
  }

  public class MonoBehaviour : Behaviour
  {
    internal bool awoken;
    internal bool started;

    public Coroutine StartCoroutine(IEnumerator routine)
    {
      var coroutine = new Coroutine { routine = routine, owner = this };
      EngineHost.Step(coroutine);
      if (!coroutine.done)
        EngineHost.coroutines.Add(coroutine);
      return coroutine;
    }

    /// <summary>Calls the named method of this script; what it returns, when an IEnumerator, runs as a
    /// coroutine.</summary>
    public Coroutine StartCoroutine(string methodName)
    {
      MethodInfo method = this.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      if (method.Invoke(this, null) is IEnumerator routine)
        return this.StartCoroutine(routine);
      return new Coroutine { owner = this, done = true };
    }
  }

  public sealed class GameObject : Object
  {
    internal readonly List<Component> components = new List<Component>();
    internal bool isAsset;
    public string tag = "Untagged";
    public int layer;
    public bool activeSelf { get; internal set; } = true;

    public GameObject(string name) : this(name, true)
    {
    }

    internal GameObject(string name, bool register)
    {
      this.name = name;
      var transform = new Transform { gameObject = this };
      this.components.Add(transform);
      if (register)
        EngineHost.Register(this);
    }

    public Transform transform => (Transform) this.components[0];

    public bool activeInHierarchy => this.activeSelf && (this.transform.parent is null || this.transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
      this.activeSelf = value;
      if (value)
        EngineHost.Awaken(this);
    }

    public Component GetComponent(Type type) => this.components.FirstOrDefault(c => type.IsInstanceOfType(c));
    public T GetComponent<T>() where T : Component => (T) this.GetComponent(typeof(T));

    public T AddComponent<T>() where T : Component, new()
    {
      var component = new T { gameObject = this };
      this.components.Add(component);
      EngineHost.Awaken(this);
      return component;
    }

    public static GameObject Find(string name) => EngineHost.ActiveSceneObjects().FirstOrDefault(go => go.name == name);

    /// <summary>
    /// Any tag string is searched for here, and one that no object carries gives null. Unity throws
    /// for a tag that is not defined in its tag list.
    /// </summary>
    public static GameObject FindWithTag(string tag) => EngineHost.ActiveSceneObjects().FirstOrDefault(go => go.tag == tag);
  }

  public class Transform : Component
  {
    internal readonly List<Transform> children = new List<Transform>();
    private Transform parentTransform;
    public Vector3 localPosition = Vector3.zero;
    public Quaternion localRotation = Quaternion.identity;

    public Transform parent
    {
      get => this.parentTransform;
      set
      {
        Vector3 worldPosition = this.position;
        Quaternion worldRotation = this.rotation;
        this.SetParentKeepLocal(value);
        this.position = worldPosition;
        this.rotation = worldRotation;
        if (value != null && value.gameObject.isAsset)
          EngineHost.MarkAsset(this.gameObject);
      }
    }

    internal void SetParentKeepLocal(Transform value)
    {
      this.parentTransform?.children.Remove(this);
      this.parentTransform = value;
      value?.children.Add(this);
    }

    public Vector3 position
    {
      get => this.parentTransform is null ? this.localPosition : this.parentTransform.position + this.parentTransform.rotation * this.localPosition;
      set => this.localPosition = this.parentTransform is null ? value : Quaternion.Inverse(this.parentTransform.rotation) * (value - this.parentTransform.position);
    }

    public Quaternion rotation
    {
      get => this.parentTransform is null ? this.localRotation : this.parentTransform.rotation * this.localRotation;
      set => this.localRotation = this.parentTransform is null ? value : Quaternion.Inverse(this.parentTransform.rotation) * value;
    }

    public Vector3 eulerAngles { get => this.rotation.eulerAngles; set => this.rotation = Quaternion.Euler(value); }
    public Vector3 localEulerAngles { get => this.localRotation.eulerAngles; set => this.localRotation = Quaternion.Euler(value); }
  }

  public class Renderer : Component
  {
    public bool enabled = true;
    public int lightmapIndex = -1;

    /// <summary>Seen by the main camera: shown, not behind it by more than about a block and within
    /// its far distance.</summary>
    public bool isVisible
    {
      get
      {
        Camera camera = Camera.main;
        if (!this.enabled || !this.gameObject.activeInHierarchy || camera == null)
          return false;
        Transform view = camera.transform;
        // Only the distance along the camera's forward axis is tested: anything up to
        // BEHIND_DISTANCE behind the camera, or off to any side, counts as seen. Unity's isVisible
        // depends instead on the renderer's bounds passing some camera's culling.
        float ahead = Vector3.Dot(this.transform.position - view.position, view.rotation * new Vector3(0, 0, 1));
        return ahead >= -Camera.BEHIND_DISTANCE && ahead <= camera.farClipPlane;
      }
    }
  }

  public class MeshRenderer : Renderer
  {
  }

  public class TextMesh : Component
  {
    public string text = string.Empty;
  }

  public class Camera : Behaviour
  {
    internal const float BEHIND_DISTANCE = 100f;
    public Color backgroundColor = Color.black;
    public float farClipPlane = 1000f;

    public static Camera main => (Camera) EngineHost.ActiveSceneObjects().Where(go => go.tag == "MainCamera")
      .Select(go => go.GetComponent(typeof(Camera))).FirstOrDefault(c => c != null && ((Camera) c).enabled);
  }

  public class AudioClip : Object
  {
    public AudioClip(string name)
    {
      this.name = name;
    }
  }

  public class AudioSource : Behaviour
  {
    public AudioClip clip;
    public bool loop;
    public bool isPlaying { get; private set; }

    public void Play()
    {
      // No sound is produced, and isPlaying never goes back to false here. In Unity it turns false
      // once a non-looping clip ends.
      this.isPlaying = this.clip != null;
      Debug.Log("Audio: " + this.name + " plays " + this.clip?.name);
    }
  }

  public class Texture2D : Object
  {
    /// <summary>
    /// The size is ignored and no pixels are kept, unlike Unity, which creates a texture of that
    /// size.
    /// </summary>
    public Texture2D(int width, int height)
    {
    }
  }

  public class LightmapData
  {
    public Texture2D lightmapFar;
  }

  public static class LightmapSettings
  {
    public static LightmapData[] lightmaps = new LightmapData[0];
  }

  public enum FogMode
  {
    Linear = 1,
    Exponential = 2,
    ExponentialSquared = 3,
  }

  public static class RenderSettings
  {
    public static bool fog;
    public static FogMode fogMode = FogMode.ExponentialSquared;
    public static Color fogColor = Color.black;
    public static Color ambientLight = Color.black;
  }

  public enum RuntimePlatform
  {
    OSXPlayer = 1,
    WindowsPlayer = 2,
    IPhonePlayer = 8,
    Android = 11,
    LinuxPlayer = 13,
  }

  public static class Application
  {
    /// <summary>The device the game runs on; the host sets it.</summary>
    public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
  }

  public static class Debug
  {
    public static void Log(object message) => Console.WriteLine(message);
  }

  public static class Time
  {
    public static float deltaTime;
    public static float time;
    public static int frameCount;
  }

  public static class Random
  {
    private static System.Random generator = new System.Random();

    public static void InitState(int seed) => generator = new System.Random(seed);

    /// <summary>An int from min up to max, max left out.</summary>
    public static int Range(int min, int max) => generator.Next(min, max);
  }

  public class WaitForSeconds
  {
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
      this.seconds = seconds;
    }
  }

  public static class PlayerPrefs
  {
    private static Dictionary<string, int> values;

    /// <summary>The file that holds the saved values: PLAYERPREFS_FILE, else playerprefs.txt in the
    /// temporary folder.</summary>
    public static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? Path.Combine(Path.GetTempPath(), "playerprefs.txt");

    private static Dictionary<string, int> Values
    {
      get
      {
        if (values == null)
        {
          values = new Dictionary<string, int>();
          if (File.Exists(FilePath))
            foreach (string line in File.ReadAllLines(FilePath))
            {
              int split = line.LastIndexOf('=');
              values[line.Substring(0, split)] = int.Parse(line.Substring(split + 1));
            }
        }
        return values;
      }
    }

    public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out int value) ? value : defaultValue;
    public static void SetInt(string key, int value) => Values[key] = value;
    public static void DeleteAll() => Values.Clear();
    public static void Save() => File.WriteAllLines(FilePath, Values.Select(pair => pair.Key + "=" + pair.Value));

    /// <summary>As at a new launch: the saved values are read from the file again at their next use.</summary>
    internal static void Reload() => values = null;
  }

  public struct Color
  {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a)
    {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public static Color white => new Color(1, 1, 1, 1);
    public static Color black => new Color(0, 0, 0, 1);
    public override string ToString() => $"RGBA({this.r:0.###}, {this.g:0.###}, {this.b:0.###}, {this.a:0.###})";
  }

  public struct Vector3
  {
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static float Distance(Vector3 a, Vector3 b) => (float) Math.Sqrt(Dot(a - b, a - b));
    public override string ToString() => $"({this.x:0.##}, {this.y:0.##}, {this.z:0.##})";
  }

  public struct Quaternion
  {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w)
    {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    /// <summary>Turns by z degrees about Z, then x about X, then y about Y.</summary>
    public static Quaternion Euler(Vector3 euler)
    {
      Quaternion Axis(float degrees, float ax, float ay, float az)
      {
        double half = degrees * Math.PI / 360.0;
        float s = (float) Math.Sin(half);
        return new Quaternion(ax * s, ay * s, az * s, (float) Math.Cos(half));
      }
      return Axis(euler.y, 0, 1, 0) * Axis(euler.x, 1, 0, 0) * Axis(euler.z, 0, 0, 1);
    }

    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
      a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
      a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
      a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
      a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
      Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
      return new Vector3(r.x, r.y, r.z);
    }

    /// <summary>The angles, each from 0 to 360, that Euler turns back into this rotation.</summary>
    public Vector3 eulerAngles
    {
      get
      {
        double sinX = Math.Clamp(2.0 * (this.w * this.x - this.y * this.z), -1.0, 1.0);
        double ax = Math.Asin(sinX);
        double ay = Math.Atan2(2.0 * (this.w * this.y + this.x * this.z), 1.0 - 2.0 * (this.x * this.x + this.y * this.y));
        double az = Math.Atan2(2.0 * (this.w * this.z + this.x * this.y), 1.0 - 2.0 * (this.x * this.x + this.z * this.z));
        // Each angle is rounded to three decimals before being wrapped into 0 to 360, so 0.0004
        // degrees reads as 0. Unity's eulerAngles are not rounded.
        float Degrees(double radians) => (float) (Math.Round(radians * 180.0 / Math.PI, 3) % 360.0 + 360.0) % 360f;
        return new Vector3(Degrees(ax), Degrees(ay), Degrees(az));
      }
    }
  }

  /// <summary>The host's entry into the engine (not part of the engine's own surface).</summary>
  public static class EngineHost
  {
    private static List<GameObject> sceneObjects = new List<GameObject>();
    internal static List<Coroutine> coroutines = new List<Coroutine>();
    internal static List<Object> destroyQueue = new List<Object>();
    private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

    /// <summary>Begins from an empty scene and time 0, as a new launch does: PlayerPrefs are read from
    /// their file at their first use.</summary>
    public static void NewScene()
    {
      sceneObjects = new List<GameObject>();
      coroutines = new List<Coroutine>();
      destroyQueue = new List<Object>();
      PlayerPrefs.Reload();
      LightmapSettings.lightmaps = new LightmapData[0];
      Time.time = 0;
      Time.frameCount = 0;
    }

    /// <summary>Makes an object, and all that it holds, an asset the game can instantiate: a prefab.</summary>
    public static GameObject Prefab(string name)
    {
      var prefab = new GameObject(name, false);
      prefab.isAsset = true;
      return prefab;
    }

    /// <summary>Runs frames: Start then Update on each enabled script of an active object, then the
    /// coroutines, then the Destroys of the frame.</summary>
    public static void RunFrames(int count, float deltaTime)
    {
      for (int frame = 0; frame < count; frame++)
      {
        Time.frameCount++;
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        // Only Awake, Start and Update ever reach scripts here. Unity also sends LateUpdate,
        // FixedUpdate, OnEnable, OnDisable and OnDestroy, among others.
        foreach (MonoBehaviour script in sceneObjects.ToList().SelectMany(go => go.components.OfType<MonoBehaviour>().ToList()))
        {
          if (script.destroyed || !script.enabled || !script.gameObject.activeInHierarchy)
            continue;
          if (!script.started)
          {
            script.started = true;
            if (Send(script, "Start") is IEnumerator routine)
              script.StartCoroutine(routine);
          }
          if (!script.destroyed && script.enabled && script.gameObject.activeInHierarchy)
            Send(script, "Update");
        }
        foreach (Coroutine coroutine in coroutines.ToList())
        {
          // Only a destroyed owner ends a coroutine here, so the coroutines of a deactivated
          // object keep stepping. Unity stops an object's coroutines when it is deactivated.
          if (coroutine.owner.destroyed)
            coroutine.done = true;
          else if (coroutine.lastStepFrame != Time.frameCount && (coroutine.waitFor == null || coroutine.waitFor.done) && Time.time >= coroutine.wakeTime)
            Step(coroutine);
        }
        coroutines.RemoveAll(c => c.done);
        List<Object> destroyed = destroyQueue;
        destroyQueue = new List<Object>();
        foreach (Object obj in destroyed)
          DestroyNow(obj);
      }
    }

    internal static void Step(Coroutine coroutine)
    {
      coroutine.lastStepFrame = Time.frameCount;
      coroutine.waitFor = null;
      if (!coroutine.routine.MoveNext())
      {
        coroutine.done = true;
        return;
      }
      object current = coroutine.routine.Current;
      if (current is WaitForSeconds wait)
        coroutine.wakeTime = Time.time + wait.seconds;
      else if (current is Coroutine other)
        coroutine.waitFor = other;
      else if (current is IEnumerator nested)
        coroutine.waitFor = coroutine.owner.StartCoroutine(nested);
    }

    internal static void Register(GameObject go)
    {
      if (!go.isAsset)
        sceneObjects.Add(go);
    }

    internal static void MarkAsset(GameObject go)
    {
      go.isAsset = true;
      sceneObjects.Remove(go);
      foreach (Transform child in go.transform.children)
        MarkAsset(child.gameObject);
    }

    internal static IEnumerable<GameObject> ActiveSceneObjects() => sceneObjects.Where(go => !go.destroyed && go.activeInHierarchy);

    /// <summary>Calls Awake on each script that has come alive in the scene.</summary>
    internal static void Awaken(GameObject go)
    {
      if (go.isAsset || !go.activeInHierarchy)
        return;
      foreach (MonoBehaviour script in go.components.OfType<MonoBehaviour>().ToList())
        if (!script.awoken)
        {
          script.awoken = true;
          Send(script, "Awake");
        }
      foreach (Transform child in go.transform.children.ToList())
        Awaken(child.gameObject);
    }

    private static object Send(MonoBehaviour script, string message)
    {
      var key = (script.GetType(), message);
      if (!messages.TryGetValue(key, out MethodInfo method))
        messages[key] = method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
      return method?.Invoke(script, null);
    }

    private static void DestroyNow(Object obj)
    {
      if (obj is GameObject go)
      {
        go.transform.SetParentKeepLocal(null);
        MarkDestroyed(go);
      }
      else if (obj is Component component)
      {
        component.gameObject.components.Remove(component);
        component.destroyed = true;
      }
      else
        obj.destroyed = true;
    }

    private static void MarkDestroyed(GameObject go)
    {
      go.destroyed = true;
      sceneObjects.Remove(go);
      foreach (Component component in go.components)
        component.destroyed = true;
      foreach (Transform child in go.transform.children)
        MarkDestroyed(child.gameObject);
    }
  }
}
