using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Reactive;

namespace Assets.Code.Screens.Bindings {
  public class AccelerometerToggle : ToggleBinding, IMB_Start {
    public bool enablesAccelerometer;

    public void Start() {
      // Clicking sets this toggle's value instead of flipping it, so a pair of these toggles acts
      // like radio buttons.
      uiClick.subscribe(gameObject, _ => Settings.accelerometerControls.value = enablesAccelerometer);
      // The toggle is on when the setting matches its value.
      Settings.accelerometerControls.subscribe(gameObject, b => setEnabled(b == enablesAccelerometer));
    }
  }
}
