/*
 * Tracks car body presence by polling rather than by enter and exit callbacks. Each stay callback
 * with a body collider sets a flag. FixedUpdate compares that flag with the stored inside state,
 * fires enter or exit events when they differ, then clears the flag for the next step.
 */
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.TLPLib.Components.Interfaces;
using JetBrains.Annotations;
using unity_setting_handles;
using UnityEngine;

namespace Assets.modules.code_events_fkr.Triggers {
  public class UnityEventOnTriggerEnterExitPrecise : MonoBehaviour, IMB_OnTriggerStay2D, IMB_FixedUpdate {
    [SerializeField, NotNull, CreateDerived] CodeEvent[] onEnterCodeEvent = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] onExitCodeEvent = CodeEvent.empty;
    
    bool triggeredStay, isInside;
    public void OnTriggerStay2D(Collider2D collision) {
      if (collision.gameObject.layer == (int) Layers.Body) {
        triggeredStay = true;
      }
    }

    public void FixedUpdate() {
      if (triggeredStay != isInside) {
        isInside = triggeredStay;
        if (isInside) {
          onEnterCodeEvent.invoke();
        }
        else {
          onExitCodeEvent.invoke();
        }
      }

      // Cleared each step, so a physics step with no stay callback reads as outside and fires exit
      // at the next FixedUpdate.
      triggeredStay = false;
    }
  }
}
