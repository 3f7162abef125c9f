/*
 * Pushes colliders that carry the chosen tag with a fixed world-space impulse and an optional
 * torque, at most once per cooldown seconds. It tells the play screen when the collider is on the
 * body or wheel layer.
 */
using AdvancedInspector;
using com.beltelor.TLPLib.Logger;
using JetBrains.Annotations;
using unity_setting_handles;
using UnityEngine;

namespace Assets.modules.code_events_fkr.Triggers {
  public class ForceOnTriggerTag : MonoBehaviour {
    [TextField(TextFieldType.Tag)]
    public string tag;
    public Vector2 force = new Vector2(0, 10);
    public float torque = 0;

    public float cooldown = 1;
    float lastTrigger = float.MinValue;

    void OnTriggerEnter2D([NotNull] Collider2D collision) {
      if (!enabled) return;
      if (Time.time - lastTrigger < cooldown) return;
      var layer = collision.gameObject.layer;
      if (collision.CompareTag(tag)) {
        if (layer == (int) Layers.Body || layer == (int) Layers.Wheel) {
          foreach (var screen in Code.Screens.PlayScreen.instance)
            screen.gotForce();
          if (Code.Screens.PlayScreen.instance.isNone && Log.d.isWarn())
            Log.d.warn($"{nameof(ForceOnTriggerTag)}#{nameof(OnTriggerEnter2D)}({collision}): play screen is empty!");
        }

        // One cooldown covers every collider, so any entry within cooldown seconds of the last
        // push is ignored.
        lastTrigger = Time.time;
        collision.attachedRigidbody.AddForce(force, ForceMode2D.Impulse);
        if (torque != 0) collision.attachedRigidbody.AddTorque(torque, ForceMode2D.Impulse);
      }
    }
  }
}
