using UnityEngine;
using System;

/// <summary>
/// Plays the game's music and sound effects through the scene's two audio sources.
/// </summary>
[Serializable]
public class AudioManager : MonoBehaviour
{
  /// <summary>
  /// Index into musicClips, as UI_CLEAR_DATA is into soundFxClips.
  /// </summary>
  [NonSerialized]
  public static int MENU_MUSIC = 0;
  [NonSerialized]
  public static int UI_CLEAR_DATA = 0;

  public AudioSource musicSource;
  public AudioSource soundFxSource;
  public AudioClip[] musicClips;
  public AudioClip[] soundFxClips;

  private static AudioManager instance;

  public virtual void Awake()
  {
    // PlayMusic and PlaySoundFX go through this instance, so they throw if they are called before
    // Awake.
    AudioManager.instance = this;
  } //Awake

  public static void PlayMusic(int music)
  {
    // Music loops on its own source. Each call restarts that source with the given clip.
    AudioManager.instance.musicSource.clip = AudioManager.instance.musicClips[music];
    AudioManager.instance.musicSource.loop = true;
    AudioManager.instance.musicSource.Play();
  } //PlayMusic

  public static void PlaySoundFX(int soundFx)
  {
    // One source serves all sound effects, so a new effect cuts off the one still playing.
    AudioManager.instance.soundFxSource.clip = AudioManager.instance.soundFxClips[soundFx];
    AudioManager.instance.soundFxSource.Play();
  } //PlaySoundFX
} //AudioManager
