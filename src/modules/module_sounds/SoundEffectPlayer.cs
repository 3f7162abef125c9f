using System;
using Assets.Code;
using UnityEngine;
using UnityEngine.Audio;
using Object = UnityEngine.Object;

namespace Assets.modules.module_sounds {
  /// <summary>Plays SoundInfo effects, each on an object of its own that goes when the clip is over.</summary>
  public static class SoundEffectPlayer {
    // Volume of a sound made at a position; a race makes far sounds quieter while it runs.
    public static Fn<Vector3, float> volumeFromPosition { get; set; } = _ => 1;

    // Nothing plays while sounds are off in the settings.
    internal static void play(SoundInfo sound, float volume, SoundInfo.PlayIn where, AudioMixerGroup group) {
      if (!Settings.soundsEnabled.value) return;
      var go = new GameObject("Sound " + sound.name);
      if (where == SoundInfo.PlayIn.allScenes) Object.DontDestroyOnLoad(go);
      var source = go.AddComponent<AudioSource>();
      source.clip = sound.clip;
      source.volume = sound.volume * volume;
      source.outputAudioMixerGroup = group;
      source.Play();
      Object.Destroy(go, sound.clip ? sound.clip.length : 0);
    }
  }
}
