using UnityEngine.Audio;

namespace Assets.modules.module_sounds {
  public static class SoundInfoExts {
    // Plays the sound if one is set, through the mixer group if one is given.
    public static void playIfSet(this SoundInfo sound, SoundInfo.PlayIn where, float volume, AudioMixerGroup group) {
      if (sound) SoundEffectPlayer.play(sound, volume, where, group);
    }
  }
}
