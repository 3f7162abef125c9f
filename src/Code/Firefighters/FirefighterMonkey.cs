/*
 * Drives a firefighter with horizontal forces: RUNNING pushes right, and after 0.5 s the first
 * cannon target switches it to ACTIVE. ACTIVE sprays that remembered fire, walking on while the
 * fire is farther right than walkDistanceFromFire and braking otherwise. RETURNING flips the
 * sprite, moves the object to the Enemy layer and pushes left with the cannon off. It starts once
 * activeTime passes or the target changes or disappears, and no state follows it.
 */
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.Code.Firefighters {
  class FirefighterMonkey : MonoBehaviour {
    public Rigidbody2D body;
    public float maxSpeed = 20;
    public float force = 10;
    public float activeTime = 5;
    public float brakeRatio = 1f;
    public float walkDistanceFromFire = 17f;
    public FirefighterCannon cannon;
    State curState = State.RUNNING;
    float timeElapsed = 0;
    Collider2D cannonTarget = null;

    enum State {
      RUNNING, ACTIVE, RETURNING
    }

    void Start() {
      cannon.init(body);
    }

    void changeState(State nextState) {
      if (nextState == curState) return;
      curState = nextState;
      switch (nextState) {
        case State.RUNNING:
          break;
        case State.ACTIVE:
          // Remembering the target lets ACTIVE notice when the extinguished fire drops out of the
          // cannon's list and head back.
          cannonTarget = cannon.activeTarget;
          break;
        case State.RETURNING:
          var scale = transform.localScale;
          scale.x *= -1;
          transform.localScale = scale;
          gameObject.setLayerRecursively((int) SRLayers.Enemy);
          break;
      }
    }
    
    void FixedUpdate() {
      timeElapsed += Time.fixedDeltaTime;
      if (timeElapsed > activeTime) {
        changeState(State.RETURNING);
      }
      if (curState == State.RUNNING) {
        goForward();
        if (cannon.activeTarget && timeElapsed > 0.5f) {
          changeState(State.ACTIVE);
        }
        cannon.enableCannon(false);
      } else if (curState == State.ACTIVE) {
        cannon.enableCannon(true);
        if (!cannon.activeTarget || cannon.activeTarget != cannonTarget) {
          changeState(State.RETURNING);
        } else {
          // A fire at x = 30 with the monkey at x = 10 is 20 ahead, over the default 17, so it
          // keeps walking.
          if (cannon.activeTarget.transform.position.x - transform.position.x > walkDistanceFromFire) {
            goForward();
          } else {
            stop();
          }
        }
      } else if (curState == State.RETURNING) {
        cannon.enableCannon(false);
        // Force is only added below maxSpeed, which caps speed without setting velocity directly.
        if (body.velocity.x > -maxSpeed) {
          body.AddForce(new Vector2(-force, 0));
        }
      }
    }

    void stop() {
      // Braking force opposes and scales with speed: velocity 5 with brakeRatio 1 pushes back with
      // 5.
      body.AddForce(new Vector2(-body.velocity.x * brakeRatio, 0));
    }

    void goForward() {
      if (body.velocity.x < maxSpeed) {
        body.AddForce(new Vector2(force, 0));
      }
    }
  }
}
