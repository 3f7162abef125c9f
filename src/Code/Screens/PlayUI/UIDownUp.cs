using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.Screens.PlayUI {
  /// <summary>A button that is held: isDown from pointer down until pointer up, or until it is disabled.</summary>
  public class UIDownUp : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IMB_OnDisable {
    public bool isDown { get; private set; }

    public virtual void OnPointerDown(PointerEventData eventData) => isDown = true;
    public virtual void OnPointerUp(PointerEventData eventData) => isDown = false;
    public void OnDisable() {
      if (isDown) OnPointerUp(null);
    }
  }
}
