/*
 * Counts car body colliders inside the trigger. Enter events fire when the count goes from 0 to 1,
 * and exit events when it drops back to 0. Each side returns early when it has no UnityEvent or
 * plain code events, and with onlyOnce each side fires only once. That early return also skips the
 * count change.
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
  [Help(HelpType.Info, HelpPosition.Before, 
        "onExit might not fire sometimes. Use UnityEventOnTriggerEnterExitPrecise if you want to ensure that onExit fires all the time.")]
  public class UnityEventOnTriggerEnterExit : MonoBehaviour, IMB_OnTriggerEnter2D, IMB_OnTriggerExit2D {
    [SerializeField, FormerlySerializedAs("onEnter")] UnityEvent onEnterUnityEvent;
    [SerializeField, FormerlySerializedAs("onExit")] UnityEvent onExitUnityEvent;
    [SerializeField] bool onlyOnce = true;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] onEnterCodeEvent  = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] onExitCodeEvent   = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEventGameObject[] onEnterCodeEventCollision = CodeEventGameObject.empty;
    [SerializeField, NotNull, CreateDerived] CodeEventGameObject[] onExitCodeEventCollision  = CodeEventGameObject.empty;
    /// <summary>
    /// Example with onlyOnce: two body colliders enter; the first brings this to 1 and fires, the
    /// second returns early, so the first exit brings it to 0 and fires exit.
    /// </summary>
    int collidersInside;
    bool triggeredEnter, triggeredExit;
    
    public void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      if (onEnterUnityEvent == null && !onEnterCodeEvent.isSet()) return;
      if (onlyOnce && triggeredEnter) return;
      if (collision.gameObject.layer == (int) Layers.Body) {
        collidersInside++;
        triggeredEnter = true;
        // Only the first body inside fires enter, so a car with several body colliders triggers
        // once.
        if (collidersInside == 1) {
          onEnterCodeEvent.invoke();
          onEnterCodeEventCollision.invoke(collision.gameObject);
          onEnterUnityEvent?.Invoke();  
        }
      }
    }

    public void OnTriggerExit2D(Collider2D collision) {
      if (!enabled) return;
      if (onExitUnityEvent == null && !onExitCodeEvent.isSet()) return;
      if (onlyOnce && triggeredExit) return;
      if (collision.gameObject.layer == (int) Layers.Body) {
        collidersInside--;
        triggeredExit = true;
        // Fires only when the last counted body leaves.
        if (collidersInside == 0) {
          onExitCodeEvent.invoke();
          onExitCodeEventCollision.invoke(collision.gameObject);
          onExitUnityEvent?.Invoke();
        }
      }
    }
  }
}
