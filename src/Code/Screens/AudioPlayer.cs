using UnityEngine;

namespace Assets.Code.Screens {
  /// <summary>Plays an Audio on the main scene's source, unless sounds are off in the settings.</summary>
  public class AudioPlayer {
    static AudioPlayer instance;
    readonly AudioBinding binding;

    public AudioPlayer(AudioBinding binding) { this.binding = binding; }

    public static void init(AudioPlayer player) => instance = player;

    public static void play(Audio audio) {
      if (instance == null || audio == null || !Settings.soundsEnabled.value) return;
      var source = instance.binding ? instance.binding.source : null;
      if (!source) return;
      source.clip = audio.clip;
      source.volume = audio.volume;
      source.Play();
    }
  }
}
