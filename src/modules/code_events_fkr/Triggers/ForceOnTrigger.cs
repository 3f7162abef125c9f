/*
 * Applies an impulse, and optionally a torque impulse, to a collider entering this trigger, at
 * most once per cooldown seconds. With onlyCarBody set, only car body colliders pass; otherwise
 * any collider does. A body or wheel hit also tells the play screen, or logs a warning when there
 * is no play screen. forceDirection sets whether the force vector is used in world space, in this
 * trigger's space or in the hit object's space.
 */
using com.beltelor.TLPLib.Logger;
using JetBrains.Annotations;
using unity_setting_handles;
using UnityEngine;

namespace Assets.modules.code_events_fkr.Triggers {
  class ForceOnTrigger : MonoBehaviour {
    public bool onlyCarBody = true;
    public Vector2 force = new Vector2(0, 10);
    public ForceMode forceDirection = ForceMode.WORLD;
    public float torque = 0;
    
    public float cooldown = 1;
    /// <summary>
    /// Starting at MinValue makes the first entry always pass the cooldown check.
    /// </summary>
    float lastTrigger = float.MinValue;

    void OnTriggerEnter2D([NotNull] Collider2D collision) {
      if (!enabled) return;
      if (Time.time - lastTrigger < cooldown) return;
      var isBody = collision.gameObject.layer == (int) Layers.Body;
      if (!onlyCarBody || isBody) {
        if (isBody || collision.gameObject.layer == (int) Layers.Wheel) {
          foreach (var screen in Code.Screens.PlayScreen.instance)
            screen.gotForce();
          if (Code.Screens.PlayScreen.instance.isNone && Log.d.isWarn())
            Log.d.warn($"{nameof(ForceOnTrigger)}#{nameof(OnTriggerEnter2D)}({collision}): play screen is empty!");
        }

        // The cooldown starts even when the collider has no rigidbody to push.
        lastTrigger = Time.time;
        if (!collision.attachedRigidbody) return;
        
        var resultForce = force;
        if (forceDirection == ForceMode.TRIGGER) {
          // TransformDirection only rotates the vector; scale does not change its length.
          resultForce = transform.TransformDirection(resultForce);  
        }
        else if (forceDirection == ForceMode.OBJECT) {
          resultForce = collision.gameObject.transform.TransformDirection(resultForce);  
        }

        collision.attachedRigidbody.AddForce(resultForce, ForceMode2D.Impulse);
        if (torque != 0) collision.attachedRigidbody.AddTorque(torque, ForceMode2D.Impulse);
      }
    }

    /// <summary>
    /// WORLD uses force as given, while TRIGGER and OBJECT rotate it by this transform or by the
    /// hit object's transform.
    /// </summary>
    public enum ForceMode { WORLD, TRIGGER, OBJECT }
  }
}
