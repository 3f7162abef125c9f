// Stand-in for UnityEngine.EventSystems: UIBehaviour, pointer event data, handler interfaces, EventSystem.current, ExecuteEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
  [RequireComponent(typeof(RectTransform))]
  public abstract class UIBehaviour : MonoBehaviour {
    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { }
    protected virtual void OnRectTransformDimensionsChange() { }
    internal void dimensionsChanged() => OnRectTransformDimensionsChange();
  }

  public interface IEventSystemHandler { }
  public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
  public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

  public class BaseEventData { }
  public class PointerEventData : BaseEventData {
    /// <summary>
    /// In this stub the event system argument is ignored and not stored, whereas Unity's
    /// constructor keeps it on the event data.
    /// </summary>
    public PointerEventData(EventSystem eventSystem) { }
    public GameObject pointerPress { get; set; }
  }

  public class EventSystem : UIBehaviour {
    internal static EventSystem m_current;
    public static EventSystem current { get => m_current ? m_current : null; set => m_current = value; }
    protected override void OnEnable() { if (!m_current) m_current = this; }
    protected override void OnDisable() { if (m_current == this) m_current = null; }
  }

  public static class ExecuteEvents {
    public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
    static List<T> handlers<T>(GameObject go) where T : IEventSystemHandler {
      var l = new List<T>();
      if (go && go.activeInHierarchy) foreach (var c in go.m_comps.ToArray()) if (!c.m_destroyed && c is T t && (!(c is Behaviour b) || b.isActiveAndEnabled)) l.Add(t);
      return l;
    }
    public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
      var l = handlers<T>(target);
      foreach (var h in l) {
        try { functor(h, eventData); }
        catch (Exception e) { Debug.LogException(e); }
      }
      return l.Count > 0;
    }
    // the nearest object, from root up its parents, with an active handler of T
    public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler {
      for (var t = root ? root.transform : null; t != null; t = t.parent) if (handlers<T>(t.gameObject).Count > 0) return t.gameObject;
      return null;
    }
    public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
      var go = GetEventHandler<T>(root);
      if (go != null) Execute(go, eventData, callbackFunction);
      return go;
    }
  }
}
