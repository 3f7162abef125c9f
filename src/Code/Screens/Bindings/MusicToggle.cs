/*
 * Toggle that flips the music-enabled setting on each click and follows every change to that
 * setting to show its state.
 */
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Reactive;

namespace Assets.Code.Screens.Bindings {
  public class MusicToggle : ToggleBinding, IMB_Start {
    public void Start() {
      uiClick.subscribe(gameObject, _ => Settings.musicEnabled.value = !Settings.musicEnabled.value);
      Settings.musicEnabled.subscribe(gameObject, setEnabled);
    }
  }
}
