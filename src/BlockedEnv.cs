using UnityEngine;
using System;

/// <summary>
/// Marks the blocked way of a crossing. The stage switches its object on or off each time it places
/// the crossing.
/// </summary>
[Serializable]
public class BlockedEnv : MonoBehaviour
{
} //BlockedEnv
