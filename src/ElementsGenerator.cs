using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Places the run's elements, zombies and coins, at the generation point ahead of the player while
/// the player runs, more often at each level. They are tagged need_destroy under the stage, which
/// removes them when the run ends.
/// </summary>
[Serializable]
public class ElementsGenerator : MonoBehaviour
{
  [NonSerialized]
  public static float GEN_TTL = 2;
  [NonSerialized]
  public static float LEVEL_GEN_FACTOR = 0.8f;
  [NonSerialized]
  public static float LEVEL_UP_DELAY = 1;

  public Transform[] elementPrefabs;

  private Transform genPointTransform;
  private bool generating = false;
  private float genTimer;
  private float genTTL;

  public virtual void WarmUp()
  {
    this.generating = false;
    this.genTimer = 0;
    this.genTTL = ElementsGenerator.GEN_TTL;
  } //WarmUp

  public virtual void SetGenPoint(Transform genPoint)
  {
    this.genPointTransform = genPoint;
  } //SetGenPoint

  public virtual void Init()
  {
    this.genTimer = 0;
    this.generating = true;
  } //Init

  /// <summary>
  /// Gets the level being left. The elements come more often a moment after the level starts.
  /// </summary>
  public virtual IEnumerator LevelUp(int lastLevel)
  {
    yield return new WaitForSeconds(ElementsGenerator.LEVEL_UP_DELAY);

    this.genTTL = ElementsGenerator.GEN_TTL * (float) Math.Pow(ElementsGenerator.LEVEL_GEN_FACTOR, lastLevel + 1);
  } //LevelUp

  public virtual void Update()
  {
    if (!this.generating || LoopHandler.gameInPause || this.genPointTransform == null)
      return;
    if (StageHandler.stageState != StageHandler.UPDATING || PlayerHandler.causeOfDeath != PlayerHandler.NONE)
      return;

    this.genTimer += Time.deltaTime;
    if (this.genTimer < this.genTTL)
      return;
    this.genTimer = 0;

    Transform elementPrefab = this.elementPrefabs[UnityEngine.Random.Range(0, this.elementPrefabs.Length)];
    Transform elementTransform = (Transform) Instantiate(elementPrefab, this.genPointTransform.position, elementPrefab.rotation);
    elementTransform.parent = this.transform;
    elementTransform.gameObject.tag = StageHandler.NEED_DESTROY;
  } //Update

  public virtual void Clear()
  {
    this.generating = false;
    this.genPointTransform = null;
    this.genTimer = 0;
    this.genTTL = ElementsGenerator.GEN_TTL;
  } //Clear
} //ElementsGenerator
