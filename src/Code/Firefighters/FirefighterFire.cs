/*
 * A fire whose hp starts at lifeTime, so lifeTime is seconds of continuous spraying. Each
 * takeDamage lowers hp and scales every child particle system's emission toward a tenth of its
 * start rate. At zero it fires fireExtinguished once. It also turns off its trigger colliders,
 * which makes the cannon's exit handling drop it, and swaps its looping sound for the extinguished
 * sound. Awake sets the "fire" tag that FirefighterCannon filters on.
 */
using System.Linq;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Utils;
using Assets.modules.module_sounds;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Firefighters {
  class FirefighterFire : MonoBehaviour {
    public UnityEvent fireExtinguished;
    public float lifeTime = 2f;
    bool finished = false;
    float hp;
    ParticleData[] particles;
    ContinuousSoundPlayer sound;
    public SoundInfo extinguishedSound;

    /// <summary>
    /// Keeps each emission module with its rate curve so the changed curve can be written back;
    /// startRate is the full rate read in Awake.
    /// </summary>
    class ParticleData {
      public ParticleSystem.EmissionModule em;
      public ParticleSystem.MinMaxCurve rate;
      public readonly float startRate;

      public ParticleData(ParticleSystem.EmissionModule em, ParticleSystem.MinMaxCurve rate, float startRate) {
        this.em = em;
        this.rate = rate;
        this.startRate = startRate;
      }
    }

    void Awake() {
      particles = GetComponentsInChildren<ParticleSystem>()
      .Select(ps => {
        var em = ps.emission;
        var rate = em.rate;
        return new ParticleData(em, rate, rate.constantMax);
      })
      .ToArray();

      gameObject.tag = "fire";
      hp = lifeTime;
    }

    void Start() {
      sound = GetComponent<ContinuousSoundPlayer>();
      if(sound) sound.play();
    }

    public void takeDamage(float amount) {
      // The finished guard makes extinguishing happen once; later calls change neither hp nor
      // particles.
      if (finished) return;
      hp -= amount;
      if (hp <= 0) {
        finished = true;
        if (fireExtinguished != null) {
          fireExtinguished.Invoke();
        }
        foreach (Collider2D collider in GetComponents<Collider2D>()) {
          if (collider.isTrigger)
            collider.enabled = false;
        }
        if(sound) sound.stop();
        if (extinguishedSound) extinguishedSound.play();
      }
      for (int i = 0; i < particles.Length; i++) {
        var ps = particles[i];
        // Rate falls linearly with remaining hp; startRate 50, hp 1 of lifeTime 2 gives Lerp(5,
        // 50, 0.5) = 27.5.
        var newRate = Mathf.Lerp(ps.startRate * 0.1f, ps.startRate, (hp / lifeTime));
        if (hp <= 0) { // Cut rates all the way at finish.
          newRate = 0;
        }
        ps.rate.constantMax = newRate;
        ps.em.rate = ps.rate;
      }
    }

    public void extinguishOverTime() {
      // Returning !finished keeps the per-frame callback going until hp reaches zero, about
      // lifeTime seconds from full hp.
      ASync.EveryFrame(this, () => {
        takeDamage(Time.deltaTime);
        return !finished;
      });
    }
    
  }
}
