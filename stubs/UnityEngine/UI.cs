// Stand-in for UnityEngine.UI (and Canvas): graphics, texts and controls holding their state.
using UnityEngine.EventSystems;

namespace UnityEngine {
  [RequireComponent(typeof(RectTransform))]
  public sealed class Canvas : Behaviour {
    public string sortingLayerName { get; set; } = "Default";
    public int sortingOrder { get; set; }
  }
}

namespace UnityEngine.UI {
  public abstract class Graphic : UIBehaviour {
    [SerializeField] Color m_Color = Color.white;
    public virtual Color color { get => m_Color; set => m_Color = value; }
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

  public class Selectable : UIBehaviour { }
  public class Button : Selectable { }
  public class Toggle : Selectable {
    [SerializeField] bool m_IsOn;
    /// <summary>
    /// Setting isOn raises no onValueChanged here, unlike Unity's Toggle.
    /// </summary>
    public bool isOn { get => m_IsOn; set => m_IsOn = value; }
  }
  public class Slider : Selectable {
    [SerializeField] float m_Value;
    /// <summary>
    /// This stub clamps to 0..1 and raises no event, unlike Unity, which clamps to
    /// minValue..maxValue and raises onValueChanged.
    /// </summary>
    public virtual float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
  }
  public class ScrollRect : UIBehaviour {
    [SerializeField] RectTransform m_Content, m_Viewport;
    public RectTransform content { get => m_Content; set => m_Content = value; }
    public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
    // 0..1: where the content's hidden part is along x; the content moves as Unity places it from the rects
    public float horizontalNormalizedPosition {
      set {
        if (!m_Content) return;
        var view = (m_Viewport ? m_Viewport : (RectTransform) transform).rect;
        var hidden = Mathf.Max(0, m_Content.rect.width - view.width);
        var lp = m_Content.localPosition;
        lp.x = view.x - hidden * value - m_Content.rect.x;
        m_Content.localPosition = lp;
      }
    }
  }
  public class InputField : Selectable {
    [SerializeField] string m_Text = "";
    [SerializeField] Graphic m_Placeholder;
    public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
    public string text { get => m_Text; set => m_Text = value ?? ""; }
  }
}
