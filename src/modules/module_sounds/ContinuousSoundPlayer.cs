using UnityEngine;

namespace Assets.modules.module_sounds {
  /// <summary>
  /// Plays a ContinuousSoundInfo on this object's AudioSource until stopped. A sound played with a
  /// target gets quieter with the target's distance (SoundEffectPlayer.volumeFromPosition).
  /// </summary>
  public class ContinuousSoundPlayer : MonoBehaviour {
    const float FADE_SECONDS = 0.5f;

    public ContinuousSoundInfo sound;
    public bool loop = true;
    AudioSource source;
    GameObject target;
    float volume = 1, fade = 1;
    bool playing, fading;

    // A persistent sound's object stays over scene switches.
    public void init(ContinuousSoundInfo sound, bool isPersistentSound, bool loop) {
      this.sound = sound;
      this.loop = loop;
      if (isPersistentSound) DontDestroyOnLoad(gameObject);
    }

    // Keeps playing if it already is; a fade out in progress is called off.
    public void play() {
      if (!source) source = gameObject.AddComponent<AudioSource>();
      fading = false;
      fade = 1;
      source.clip = sound ? sound.clip : null;
      source.loop = loop;
      apply();
      if (!playing) source.Play();
      playing = true;
    }

    public void stop() {
      playing = fading = false;
      target = null;
      if (source) source.Stop();
    }

    // The volume falls to nothing over FADE_SECONDS of real time, then the sound stops.
    public void fadeOut() => fading = playing;

    public void playWithTarget(GameObject target) {
      this.target = target;
      play();
    }

    public void playWithVolume(float volume) {
      this.volume = volume;
      play();
    }

    public void setVolume(float volume) {
      this.volume = volume;
      apply();
    }

    void apply() {
      if (!source) return;
      var distanceVolume = target ? SoundEffectPlayer.volumeFromPosition(target.transform.position) : 1;
      source.volume = (sound ? sound.volume : 1) * volume * fade * distanceVolume;
    }

    void Update() {
      if (fading && (fade -= Time.unscaledDeltaTime / FADE_SECONDS) <= 0) stop();
      else if (playing) apply();
    }
  }
}
