using UnityEngine;

namespace Assets.modules.module_sounds {
  /// <summary>A sound effect asset: a clip and its volume, played once on demand.</summary>
  public class SoundInfo : ScriptableObject {
    // allScenes keeps the sound playing over a scene switch.
    public enum PlayIn { activeScene, allScenes }

    public AudioClip clip;
    public float volume = 1;

    public void play() => play(1f);
    public void play(float volume) => SoundEffectPlayer.play(this, volume, PlayIn.activeScene, null);
    public void play(PlayIn where) => SoundEffectPlayer.play(this, 1, where, null);
  }
}
