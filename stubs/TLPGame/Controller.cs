// Stand-in for the maker's game-controller helpers: a cursor a gamepad moves over the UI and edge scrolling by that cursor; no gamepad here, so the cursor stays where it is.
using UnityEngine;
using UnityEngine.UI;

public class ControllerMouseCursor : MonoBehaviour {
  public class Init {
    public readonly IRxRef<bool> enabled = RxRef.a(false);
    public readonly IRxVal<ScreenPosition> cursorPosition = RxRef.a(new ScreenPosition(Vector2.zero));

    // The cursor shows while enabled, drawn on the given canvas.
    public Init(ControllerMouseCursor cursor, IRxRef<Canvas> canvas, int sortingLayerOrder) {
      canvas.subscribe(cursor.gameObject, c => { if (c) cursor.transform.SetParent(c.transform, false); });
      enabled.subscribe(cursor.gameObject, e => cursor.gameObject.SetActive(e));
    }
  }
}

// A scroll rect that tells, every frame, whether its content fits in its viewport horizontally.
public class CustomScrollRect : ScrollRect {
  readonly IRxRef<bool> _contentFitsHorizontal = RxRef.a(true);
  public IRxVal<bool> contentFitsHorizontal => _contentFitsHorizontal;
  void LateUpdate() => _contentFitsHorizontal.value =
    !content || content.rect.width <= (viewport ? viewport : (RectTransform) transform).rect.width;
}

public class ControllerScrollingGameObject : MonoBehaviour {
  // Scrolls the rect when the controller cursor nears its edges, while enabled.
  public class Init {
    readonly ControllerScrollingGameObject backing;
    public Init(ControllerScrollingGameObject backing, Camera camera, IRxVal<ScreenPosition> cursor, Option<CustomScrollRect> scrollRect) {
      this.backing = backing;
    }
    public void setEnabled(bool enabled) => backing.enabled = enabled;
  }
}
