using UnityEngine;
using System;

/// <summary>
/// The script of each block prefab: its type, set on the prefab, and what the stage keeps of it while
/// it places the block along the track.
/// </summary>
[Serializable]
public class BlockInfo : MonoBehaviour
{
  /// <summary>
  /// How often, in seconds, a passage block checks whether the player has reached it.
  /// </summary>
  [NonSerialized]
  public static float REACH_CHECK_TIME = 0.1f;

  public int blockType = StageHandler.CITY_ROAD;

  [NonSerialized]
  public Transform blockTransform;
  [NonSerialized]
  public MeshRenderer blockRenderer;
  [NonSerialized]
  public int blockDir = PlayerHandler.NONE;
  [NonSerialized]
  public bool recycle = false;
  [NonSerialized]
  public float distTimer = 0;
  [NonSerialized]
  public Transform playerTransform;

  public virtual void Init()
  {
    this.blockTransform = this.transform;
    this.blockRenderer = (MeshRenderer) this.GetComponent(typeof(MeshRenderer));
  } //Init

  /// <summary>
  /// A passage block that the player has come within a passage length of marks the end of the
  /// environment. distTimer holds the check back after the block is placed, then spaces the checks.
  /// </summary>
  public virtual void Update()
  {
    if (this.blockType != StageHandler.METRO_PASSAGE_ENTER && this.blockType != StageHandler.METRO_PASSAGE_EXIT)
      return;
    if (this.playerTransform == null || LoopHandler.gameInPause)
      return;

    this.distTimer -= Time.deltaTime;
    if (this.distTimer > 0)
      return;
    this.distTimer = BlockInfo.REACH_CHECK_TIME;

    if (Vector3.Distance(this.playerTransform.position, this.blockTransform.position) <= StageHandler.PASSAGE_BLOCK_LENGTH)
      StageHandler.reachedEndOfEnv = true;
  } //Update

  public virtual void EnableLightsFx(bool enable)
  {
    Component[] childTransformComps = this.GetComponentsInChildren(typeof(Transform), true);
    foreach (Transform childTransform in childTransformComps)
    {
      if (childTransform.CompareTag(StageHandler.LIGHT_FX) || childTransform.CompareTag(StageHandler.LIGHT_FX_2))
        childTransform.gameObject.SetActive(enable);
    } //foreach
  } //EnableLightsFx

  public virtual void SetLightmapIndex(int index)
  {
    Component[] rendererComps = this.GetComponentsInChildren(typeof(Renderer), true);
    foreach (Renderer childRenderer in rendererComps)
      childRenderer.lightmapIndex = index;
  } //SetLightmapIndex

  public virtual void SetLightmapIndexByName(string childName, int index)
  {
    Component[] rendererComps = this.GetComponentsInChildren(typeof(Renderer), true);
    foreach (Renderer childRenderer in rendererComps)
    {
      if (childRenderer.name == childName)
        childRenderer.lightmapIndex = index;
    } //foreach
  } //SetLightmapIndexByName
} //BlockInfo
