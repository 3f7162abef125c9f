/*
 * Pushes colliders whose layer is in layerMask with a fixed world-space impulse and an optional
 * torque, at most once per cooldown seconds. Body and wheel hits also tell the play screen.
 */
using com.beltelor.TLPLib.Logger;
using JetBrains.Annotations;
using unity_setting_handles;
using UnityEngine;

namespace Assets.modules.code_events_fkr.Triggers {
  public class ForceOnTriggerLayer : MonoBehaviour {
    public LayerMask layerMask;
    public Vector2 force = new Vector2(0, 10);
    public float torque = 0;
    
    public float cooldown = 1;
    float lastTrigger = float.MinValue;

    void OnTriggerEnter2D([NotNull] Collider2D collision) {
      if (!enabled) return;
      if (Time.time - lastTrigger < cooldown) return;
      var layer = collision.gameObject.layer;
      // Tests the collider's layer bit against the mask; for example, layer 8 gives 256 and passes
      // only if bit 8 is set.
      if ((1<<layer & layerMask) != 0) {
        if (layer == (int) Layers.Body || layer == (int) Layers.Wheel) {
          foreach (var screen in Code.Screens.PlayScreen.instance)
            screen.gotForce();
          if (Code.Screens.PlayScreen.instance.isNone && Log.d.isWarn())
            Log.d.warn($"{nameof(ForceOnTriggerLayer)}#{nameof(OnTriggerEnter2D)}({collision}): play screen is empty!");
        }

        // The cooldown is shared by all colliders, so a second one entering within cooldown
        // seconds is ignored.
        lastTrigger = Time.time;
        collision.attachedRigidbody.AddForce(force, ForceMode2D.Impulse);
        if (torque != 0) collision.attachedRigidbody.AddTorque(torque, ForceMode2D.Impulse);
      }
    }
  }
}
