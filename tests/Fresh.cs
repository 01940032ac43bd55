using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts a test as a new process would: every static of the game and of the stand-ins back to its
/// first value, then the scene that the example builds.
/// </summary>
public static class Fresh
{
  public const float FRAME_TIME = 1f / 30f;

  private static readonly List<(FieldInfo field, object value)> firstValues = typeof(LoopHandler).Assembly.GetTypes()
    .Concat(typeof(Prime31.PlayGameServices).Assembly.GetTypes())
    .Where(type => !type.ContainsGenericParameters)
    .SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
    .Where(field => !field.IsLiteral && !field.IsInitOnly)
    .Select(field => (field, field.GetValue(null))).ToList();

  public static GameScene Scene(RuntimePlatform platform = RuntimePlatform.Android)
  {
    // Arrays and collections are copied, so what a test adds to them goes with it.
    foreach ((FieldInfo field, object value) in firstValues)
      field.SetValue(null, value is Array array ? array.Clone() : value is IEnumerable && !(value is string) ? Activator.CreateInstance(value.GetType()) : value);
    UnityEngine.Random.InitState(1);
    return GameScene.Build(platform);
  }

  public static void Frames(int count) => EngineHost.RunFrames(count, FRAME_TIME);

  /// <summary>Runs frames until the condition holds; fails after the given seconds of game time.</summary>
  public static void RunUntil(Func<bool> condition, float seconds)
  {
    for (int frame = 0; frame < seconds / FRAME_TIME && !condition(); frame++)
      Frames(1);
    Xunit.Assert.True(condition(), "not reached in " + seconds + " s");
  }
}
