/*
 * Aims a water cannon at trigger colliders tagged "fire" that touch the body's triggers, and
 * drains the targeted fire while the cannon is enabled. Nothing works until init is called: it
 * stores the body, caches the particle emission module and subscribes to trigger enter and exit
 * streams that keep activeColliders current. FixedUpdate returns early while body is unset.
 * refreshColliders picks the first listed collider when the current target is gone. FixedUpdate
 * drops a destroyed or disabled target, re-aims and turns the cannon toward it.
 */
using System.Linq;
using Assets.Code;
using Assets.Code.Models;
using Assets.Code.Utils;
using Assets.modules.module_sounds;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Firefighters {
  class FirefighterCannon : MonoBehaviour, IMB_Start, IMB_FixedUpdate {
    public ParticleSystem waterParticles;
    public ContinuousSoundPlayer sound;

    Rigidbody2D body;
    public bool hasTarget { get; private set; }
    public Collider2D activeTarget { get; private set; }
    public bool cannonEnabled { get; private set; }
    ParticleSystem.EmissionModule emission;
    /// <summary>
    /// Fire colliders currently inside the body's triggers, in the order they entered; the first
    /// one becomes the next target.
    /// </summary>
    System.Collections.Generic.List<Collider2D> activeColliders;
    bool rotateToTarget = false;
  
    public void Start() {
      if (sound == null) {
        sound = GetComponent<ContinuousSoundPlayer>();
      }
    }

    public void init(Rigidbody2D body, bool rotateToTarget = true) {
      this.rotateToTarget = rotateToTarget;
      this.body = body;
      if (waterParticles) {
        emission = waterParticles.emission;
      }
      activeColliders = new System.Collections.Generic.List<Collider2D>();
      body.gameObject.EnsureComponent<TriggerEnter2D>().triggerEnter
        .filter(filter)
        .subscribe(gameObject, c => {
          activeColliders.Add(c);
          refreshColliders();
        });
      body.gameObject.EnsureComponent<TriggerExit2D>().triggerExit
        .filter(filter)
        .subscribe(gameObject, c => {
          if (activeColliders.Contains(c)) {
            activeColliders.Remove(c);
            refreshColliders();
          }
        });
      enableCannon(false);
    }

    void refreshColliders() {
      // A target still in the list is kept even when other fires have entered, so the cannon stays
      // on one fire until it leaves.
      if (activeTarget == null || !activeColliders.Contains(activeTarget)) {
        if (activeColliders.Contains(activeTarget)) {
          activeColliders.Remove(activeTarget);
        }
        activeTarget = null;
        hasTarget = false;
        if (activeColliders.Count > 0) {
          activeTarget = activeColliders.First();
          hasTarget = true;
        }
      }
    }
  
    bool filter(Collider2D collider) {
      return collider.CompareTag("fire");
    }

    public void enableCannon(bool enable) {
      if (waterParticles) {
        emission.enabled = enable;
      }
      cannonEnabled = enable;
      if (sound) {
        if (enable) {
          sound.play();
        }
        else {
          sound.stop();
        }
      }
    }

    public void FixedUpdate() {
      if (!body) return;
      // Resting angle without a target: the body's own heading tilted up by 10 degrees.
      float angle = body.transform.rotation.eulerAngles.z + 10f;
      if (hasTarget) {
        if (activeTarget == null || !activeTarget.enabled) {
          if (activeColliders.Contains(activeTarget)) {
            activeColliders.Remove(activeTarget);
          }
          activeTarget = null;
          hasTarget = false;
          refreshColliders();
        }
        if (activeTarget) {
          Vector3 distance = (activeTarget.transform.position - transform.position);
          // Raises the aim by a fifth of the distance so the stream arcs onto the fire; a target
          // 10 units right and level gives y = 2 and an angle of about 11.3 degrees.
          distance.y += distance.magnitude * 0.2f;
          angle = Mathf.Atan2(distance.y, distance.x) * Mathf.Rad2Deg;
          if (cannonEnabled) {
            // F.opt yields nothing when the target has no FirefighterFire, so such colliders are
            // aimed at but never damaged.
            foreach (FirefighterFire fire in F.opt(activeTarget.GetComponent<FirefighterFire>())) {
              fire.takeDamage(Time.fixedDeltaTime);
            }
          }
        }
      }
      if (rotateToTarget) {
        // Turns part of the way each step, with factor fixedDeltaTime * 10, so a 0.02 s step
        // closes a fifth of the gap.
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, 0, angle), Time.fixedDeltaTime * 10f);
      }
    }

  }
}
