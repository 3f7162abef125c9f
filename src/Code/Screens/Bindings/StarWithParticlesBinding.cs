/*
 * A star that plays its tween, particles and a delayed sound when animated. setActive instead
 * pauses and jumps to a fixed tween position without playing. Leftover particles are cleared
 * whenever it is enabled.
 */
using DG.Tweening;
using com.tinylabproductions.TLPLib.Components.Interfaces;
using com.tinylabproductions.TLPLib.Concurrent;
using UnityEngine;

namespace Assets.Code.Screens.Bindings {
  public class StarWithParticlesBinding : MonoBehaviour, IMB_OnEnable {
    public DOTweenAnimation animation;
    public ParticleSystem particles;
    public modules.module_sounds.SoundInfo soundEffect;
    public float soundEffectDelay;

    public void animate() {
      animation.DORestart();
      animation.DOPlay();
      particles.Play();
      // The sound is checked when the delay ends, and a missing SoundInfo plays nothing.
      ASync.WithDelay(soundEffectDelay, () => {
        if (soundEffect) soundEffect.play();
      });
    }

    public void setActive(bool active) {
      // Pausing first keeps the tween still after the jump.
      animation.DOPause();
      if (active) {
        animation.DOGoto(1);
      }
      else {
        animation.DORewind();
      }
    }

    public void OnEnable() {
      particles.Clear();
    }
  }
}
