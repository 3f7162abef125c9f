/*
 * Plays a looping engine sound on an AudioSource that it adds to its own object. The pitch rises
 * with the car body's speed while going forward, and the volume is muted by the sound setting or
 * by pause. init must run first: it stores the car, tracks the sound setting, may play a start
 * sound and schedules the loop audioDelay seconds ahead. fixedUpdate records the forward flag that
 * Update reads each frame, and Update does nothing until a car is set.
 */
using JetBrains.Annotations;
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.Audio;
using Assets.modules.module_sounds;

namespace Assets.Code {
  public class CarAudio : MonoBehaviour, IMB_Update {
    public SoundInfo startEngine;
    public float volume = 1;
    public float initialPitch = 0.8f;
    public float speedPitch = 0.05f;
    public float maxPitch = 3;
    public float audioDelay = 0;
    public AudioClip audioClip;
    public bool onlyOnTouch;
    public float touchFadeSpeed = 1;

    /// <summary>
    /// Zero while sounds are disabled; pauseMultiplier below does the same for pause and resume,
    /// and both scale every volume that is set.
    /// </summary>
    float volumeMultiplier = 1;
    float pauseMultiplier = 1;
    [NotNull] protected BaseCar car;
    protected AudioSource audio;

    // ReSharper disable once ParameterHidesMember
    public void init([NotNull] BaseCar car, AudioMixerGroup carAudioGroup) {
      this.car = car;
      Settings.soundsEnabled.subscribe(gameObject, enabled => {
        volumeMultiplier = enabled ? 1 : 0;
      });
      if (Settings.soundsEnabled.value && startEngine) {
        SoundInfoExts.playIfSet(startEngine, SoundInfo.PlayIn.activeScene, 1.0f, carAudioGroup);
      }
      audio = gameObject.AddComponent<AudioSource>();
      audio.clip = audioClip;
      audio.loop = true;
      audio.volume = volume * volumeMultiplier * pauseMultiplier;
      audio.outputAudioMixerGroup = carAudioGroup;
      audio.PlayScheduled(AudioSettings.dspTime + audioDelay);
    }

    private bool goForward;

    public virtual void fixedUpdate(bool goForward) {
      this.goForward = goForward;
    }

    public void Update() {
      if (car == null) return;
      var speed = car.body.velocity.magnitude;
      // Example: initialPitch 0.8, speedPitch 0.05 and speed 10 give 1.3; the cap of 3 is reached
      // from speed 44.
      audio.pitch = initialPitch + (goForward ? (speed * speedPitch) : 0);
      if (audio.pitch > maxPitch) audio.pitch = maxPitch;
      // The touch fade goes on from the volume that the last frame left.
      var fadedVolume = audio.volume;
      audio.volume = volume * volumeMultiplier * pauseMultiplier;
      if (onlyOnTouch) {
        var touchMultiplier = 0f;
        // A mask of -1 covers all layers, so touching anything at all counts.
        if (car.leftWheel.IsTouchingLayers(-1) || car.rightWheel.IsTouchingLayers(-1)) {
          touchMultiplier = volume;
        }
        // Eases the volume toward the set volume while a wheel touches and toward 0 otherwise;
        // with a touchFadeSpeed of 1 and a frame of 0.02 s, each frame closes 2% of the gap.
        // Unscaled time keeps the fade going when timeScale is 0.
        audio.volume = volumeMultiplier * pauseMultiplier * Mathf.Lerp(fadedVolume, touchMultiplier, Time.unscaledDeltaTime * touchFadeSpeed);
      } else {
        audio.volume = volume * volumeMultiplier * pauseMultiplier;
      }
    }


    public void pause() {
      pauseMultiplier = 0;
    }

    public void resume() {
      pauseMultiplier = 1;
    }
  }
}
