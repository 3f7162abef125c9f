/*
 * Shrinks the object by downScale while it is pressed, and on release restores the scale it had at
 * its first press.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.Utils {
  /// <summary>Shrinks its object to downScale while it is pressed.</summary>
  public class UIDownScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    public float downScale = 0.9f;
    Vector3? normal;

    public void pointerDown() {
      // The scale is stored only once, so a second press before a release still scales from the
      // first scale and not from the shrunk one.
      normal ??= transform.localScale;
      transform.localScale = normal.Value * downScale;
    }

    public void pointerUp() {
      if (normal.HasValue) transform.localScale = normal.Value;
    }

    public void OnPointerDown(PointerEventData eventData) => pointerDown();
    public void OnPointerUp(PointerEventData eventData) => pointerUp();
  }
}
