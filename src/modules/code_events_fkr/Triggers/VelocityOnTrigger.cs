/*
 * Sets the velocity of a body entering this trigger to a fixed world-space vector, at most once
 * per cooldown seconds. onlyCarBody and the play-screen notice work as in the force trigger.
 */
using com.beltelor.TLPLib.Logger;
using JetBrains.Annotations;
using unity_setting_handles;
using UnityEngine;

namespace Assets.modules.code_events_fkr.Triggers {
  class VelocityOnTrigger : MonoBehaviour {
    public bool onlyCarBody = true;
    public Vector2 velocity = new Vector2(0, 10);

    public float cooldown = 1;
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
            Log.d.warn($"{nameof(VelocityOnTrigger)}#{nameof(OnTriggerEnter2D)}({collision}): play screen is empty!");
        }

        lastTrigger = Time.time;
        // Replaces the motion rather than adding to it; for example, a car moving at (12, -3)
        // leaves at exactly (0, 10) with the default setting.
        collision.attachedRigidbody.velocity = velocity;
      }
    }
  }
}
