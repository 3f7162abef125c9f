/*
 * Swaps the engine loop for a sick clip while the car's materialChanged flag is set, playing
 * gotSickSound on that change and healSound plus the normal clip on the change back. The forward
 * flag reaches the base pitch logic only while the flag is clear.
 */
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.Audio;
using Assets.modules.module_sounds;

namespace Assets.Code {
  public class CarAudioWithSick : CarAudio {
    public AudioClip sickAudio;
    public float sickVolume = 1;
    public SoundInfo healSound;
    public SoundInfo gotSickSound;

    private bool previousState = false;

    public override void fixedUpdate(bool goForward) {
      if (car == null) return;
      if (car.materialChanged) {
        if (!previousState) {
          audio.clip = sickAudio;
          audio.pitch = 1;
          audio.volume = sickVolume;
          audio.Play();
          if (gotSickSound) gotSickSound.play();
        }
      } else {
        if (previousState) {
          audio.clip = audioClip;
          audio.Play();
          if (healSound) healSound.play();
        }

        base.fixedUpdate(goForward);
      }
      // Stored after the checks, so each swap runs once per change and not on every physics step.
      previousState = car.materialChanged;
    }
  }
}
