/*
 * Shows one of two optional objects depending on the enabled state, and exposes clicks on this
 * object as an observable.
 */
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.UI;
using com.tinylabproductions.TLPLib.Extensions;

namespace Assets.Code.Screens.Bindings {
  public class ToggleBinding : MonoBehaviour {
    [Header("Optional")]
    public GameObject whenEnabled;
    [Header("Optional")]
    public GameObject whenDisabled;

    public void setEnabled(bool enabled) {
      // Each target is optional, and an unset one is skipped by Unity's null check.
      if (whenEnabled) {
        whenEnabled.SetActive(enabled);
      }

      if (whenDisabled) {
        whenDisabled.SetActive(!enabled);
      }
    }

    public IObservable<Unit> uiClick {
      get { return gameObject.uiClick(); }
    }
  }
}
