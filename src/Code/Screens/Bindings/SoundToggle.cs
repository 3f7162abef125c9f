/*
 * Toggle that flips the sounds-enabled setting on each click and mirrors the setting's current
 * value whenever it changes.
 */
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Reactive;

namespace Assets.Code.Screens.Bindings {
  public class SoundToggle : ToggleBinding, IMB_Start {
    public void Start() {
      uiClick.subscribe(gameObject, _ => Settings.soundsEnabled.value = !Settings.soundsEnabled.value);
      Settings.soundsEnabled.subscribe(gameObject, setEnabled);
    }
  }
}
