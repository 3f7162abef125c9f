// Stand-in for UnityEngine.UI (and Canvas/CanvasGroup): graphics, texts and controls holding their state; clicks drive Button/Toggle.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
  [RequireComponent(typeof(RectTransform))]
  public sealed class Canvas : Behaviour {
    public string sortingLayerName { get; set; } = "Default";
    public int sortingOrder { get; set; }
  }
  public sealed class CanvasGroup : Behaviour {
    public float alpha { get; set; } = 1f;
    public bool interactable { get; set; } = true;
  }
}

namespace UnityEngine.UI {
  public abstract class Graphic : UIBehaviour {
    [SerializeField] Color m_Color = Color.white;
    public virtual Color color { get => m_Color; set => m_Color = value; }
    public RectTransform rectTransform => (RectTransform) transform;
  }
  public abstract class MaskableGraphic : Graphic { }
  public class Image : MaskableGraphic {
    [SerializeField] Sprite m_Sprite;
    [SerializeField] float m_FillAmount = 1f;
    public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
  }
  public class Text : MaskableGraphic {
    [SerializeField] string m_Text = "";
    [SerializeField] int m_FontSize = 14;
    public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    public int fontSize { get => m_FontSize; set => m_FontSize = value; }
  }

  public class Selectable : UIBehaviour {
    [SerializeField] bool m_Interactable = true;
    public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    // false when it or an enclosing CanvasGroup is not interactable
    public virtual bool IsInteractable() {
      if (!m_Interactable) return false;
      for (var t = transform; t != null; t = t.parent) foreach (var g in t.GetComponents<CanvasGroup>()) if (g.enabled && !g.interactable) return false;
      return true;
    }
  }
  public class Button : Selectable, IPointerClickHandler {
    [Serializable] public class ButtonClickedEvent : UnityEvent { }
    [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
    public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
  }
  public class Toggle : Selectable, IPointerClickHandler {
    [Serializable] public class ToggleEvent : UnityEvent<bool> { }
    [SerializeField] bool m_IsOn;
    public ToggleEvent onValueChanged = new ToggleEvent();
    public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
    public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
  }
  public class Slider : Selectable {
    [Serializable] public class SliderEvent : UnityEvent<float> { }
    [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
    public SliderEvent onValueChanged = new SliderEvent();
    public float minValue { get => m_MinValue; set { m_MinValue = value; this.value = m_Value; } }
    public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
    public virtual float value {
      get => m_Value;
      set {
        var v = Mathf.Clamp(value, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
        if (m_Value == v) return;
        m_Value = v;
        onValueChanged.Invoke(v);
      }
    }
  }
  public class ScrollRect : UIBehaviour {
    [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
    [SerializeField] RectTransform m_Content, m_Viewport;
    [SerializeField] bool m_Horizontal = true, m_Vertical = true;
    [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
    public RectTransform content { get => m_Content; set => m_Content = value; }
    public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
    public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
    public bool vertical { get => m_Vertical; set => m_Vertical = value; }
    public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
    RectTransform viewRect => m_Viewport ? m_Viewport : (RectTransform) transform;
    // 0..1 along an axis: where the content's hidden part is, as Unity computes it from the rects
    float get(int axis) {
      if (!m_Content) return 0f;
      var hidden = m_Content.rect.size[axis] - viewRect.rect.size[axis];
      if (hidden <= 0) return 0f;
      return (viewRect.rect.position[axis] - (m_Content.localPosition[axis] + m_Content.rect.position[axis])) / hidden;
    }
    void set(int axis, float v) {
      if (!m_Content) return;
      var hidden = Mathf.Max(0, m_Content.rect.size[axis] - viewRect.rect.size[axis]);
      var lp = m_Content.localPosition;
      lp[axis] = viewRect.rect.position[axis] - hidden * v - m_Content.rect.position[axis];
      if (lp == m_Content.localPosition) return;
      m_Content.localPosition = lp;
      m_OnValueChanged.Invoke(normalizedPosition);
    }
    public float horizontalNormalizedPosition { get => get(0); set => set(0, value); }
    public float verticalNormalizedPosition { get => get(1); set => set(1, value); }
    public Vector2 normalizedPosition { get => new Vector2(get(0), get(1)); set { set(0, value.x); set(1, value.y); } }
  }
  public class InputField : Selectable {
    [Serializable] public class OnChangeEvent : UnityEvent<string> { }
    [Serializable] public class SubmitEvent : UnityEvent<string> { }
    [SerializeField] string m_Text = "";
    [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
    [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
    [SerializeField] Graphic m_Placeholder;
    public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
    public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
    public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
    public string text { get => m_Text; set { var v = value ?? ""; if (v == m_Text) return; m_Text = v; m_OnValueChanged.Invoke(v); } }
  }
}
