/*
 * Pushes a unit on onDown or onUp after the base has updated isDown, so subscribers already see
 * the new state.
 */
using UnityEngine.EventSystems;

namespace Assets.Code.Screens.PlayUI {
  /// <summary>A held button that also reports each press and release.</summary>
  public class UIDownUpForwarder : UIDownUp {
    readonly Subject<Unit> _onDown = new Subject<Unit>(), _onUp = new Subject<Unit>();
    public IObservable<Unit> onDown => _onDown;
    public IObservable<Unit> onUp => _onUp;

    public override void OnPointerDown(PointerEventData eventData) {
      base.OnPointerDown(eventData);
      _onDown.push(F.unit);
    }

    /// <summary>
    /// The base's OnDisable also calls this while the button is held, so disabling a pressed button
    /// emits onUp.
    /// </summary>
    public override void OnPointerUp(PointerEventData eventData) {
      base.OnPointerUp(eventData);
      _onUp.push(F.unit);
    }
  }
}
