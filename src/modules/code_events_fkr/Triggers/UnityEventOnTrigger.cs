/*
 * When a car body collider enters this trigger, fires the code events, then the collision code
 * events with the entering object, then the UnityEvent. With onlyOnce set, this happens only the
 * first time.
 */
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.TLPLib.Components.Interfaces;
using JetBrains.Annotations;
using unity_setting_handles;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;


namespace Assets.modules.code_events_fkr.Triggers {
  public class UnityEventOnTrigger : MonoBehaviour, IMB_OnTriggerEnter2D {
    [SerializeField, FormerlySerializedAs("onTrigger")] UnityEvent unityEvent;
    [SerializeField] bool onlyOnce = true;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] codeEvents = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEventGameObject[] codeEventCollision = CodeEventGameObject.empty;
    bool triggered;
    public void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      // Nothing fires unless the UnityEvent or the plain code events are set; collision events
      // alone do not count.
      if (unityEvent == null && !codeEvents.isSet()) return;
      if (onlyOnce && triggered) return;
      if (collision.gameObject.layer == (int) Layers.Body) {
        // Set before invoking, so a re-entry caused by a handler is already blocked when onlyOnce
        // is on.
        triggered = true;
        codeEvents.invoke();
        codeEventCollision.invoke(collision.gameObject);
        unityEvent?.Invoke();
      }
    }
  }
}
