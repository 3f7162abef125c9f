// Stand-in for UnityEngine's Transform and RectTransform: hierarchy, local/world position, rotation and scale; rect size.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public enum Space { World, Self }

  public class Transform : Component, IEnumerable {
    [NonSerialized] internal Transform m_parent;
    [NonSerialized] internal List<Transform> m_children = new List<Transform>();
    internal Vector3 m_pos;
    internal Quaternion m_rot = Quaternion.identity;
    internal Vector3 m_scale = Vector3.one;
    internal Transform() { }

    public Transform parent { get => m_parent; set => SetParent(value, true); }
    public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
    public void SetSiblingIndex(int index) {
      // A root transform keeps its place in this stub, unlike Unity, where SetSiblingIndex also
      // reorders a scene's root objects.
      if (m_parent == null) return;
      var l = m_parent.m_children; l.Remove(this); l.Insert(Mathf.Clamp(index, 0, l.Count), this);
    }

    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays) {
      if (p == m_parent || m_go.m_destroyed) return;
      for (var t = p; t != null; t = t.m_parent) if (t == this) { Debug.LogError("Can't parent a transform to its own child"); return; }
      Vector3 wp = position, ws = lossyScale; var wr = rotation;
      var was = m_go.activeInHierarchy;
      m_parent?.m_children.Remove(this);
      m_parent = p;
      if (p != null) { p.m_children.Add(this); if (m_go.m_scene != p.m_go.m_scene) m_go.setScene(p.m_go.m_scene); }
      if (worldPositionStays) {
        position = wp; rotation = wr;
        var ps = p == null ? Vector3.one : p.lossyScale;
        m_scale = new Vector3(div(ws.x, ps.x), div(ws.y, ps.y), div(ws.z, ps.z));
      }
      var now = m_go.activeInHierarchy;
      if (was != now) { if (now) Engine.activate(m_go); else Engine.deactivate(m_go); }
    }
    static float div(float a, float b) => b == 0 ? a : a / b;

    public Vector3 localPosition { get => m_pos; set => m_pos = value; }
    public Quaternion localRotation { get => m_rot; set => m_rot = value; }
    public Vector3 localScale { get => m_scale; set => m_scale = value; }
    public Vector3 position {
      get => m_parent == null ? m_pos : m_parent.TransformPoint(m_pos);
      set => m_pos = m_parent == null ? value : m_parent.InverseTransformPoint(value);
    }
    public Quaternion rotation {
      get => m_parent == null ? m_rot : m_parent.rotation * m_rot;
      set => m_rot = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale { get => m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale); }
    public Vector3 right => rotation * Vector3.right;

    public Vector3 TransformPoint(Vector3 p) {
      for (var t = this; t != null; t = t.m_parent) p = t.m_rot * Vector3.Scale(p, t.m_scale) + t.m_pos;
      return p;
    }
    public Vector3 InverseTransformPoint(Vector3 p) {
      if (m_parent != null) p = m_parent.InverseTransformPoint(p);
      p = Quaternion.Inverse(m_rot) * (p - m_pos);
      return new Vector3(div(p.x, m_scale.x), div(p.y, m_scale.y), div(p.z, m_scale.z));
    }
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
      var q = Quaternion.Euler(eulers);
      if (relativeTo == Space.Self) m_rot = m_rot * q; else rotation = q * rotation;
    }
    public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
    public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) {
      if (relativeTo == Space.Self) m_rot = m_rot * Quaternion.AngleAxis(angle, axis); else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
    }
  }

  public sealed class RectTransform : Transform {
    // Anchors and pivot are at the centre: the anchored position is the local one.
    internal Vector2 m_sizeDelta = new Vector2(100, 100);
    internal RectTransform() { }
    public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
    // A new size is told to the UI behaviours of the rect and under it.
    public Vector2 sizeDelta {
      get => m_sizeDelta;
      set { if (m_sizeDelta == value) return; m_sizeDelta = value; foreach (var b in GetComponentsInChildren<EventSystems.UIBehaviour>()) b.dimensionsChanged(); }
    }
    // A root canvas fills the screen.
    public Rect rect {
      get {
        // Any canvas without a RectTransform parent takes the screen size here, whatever its
        // render mode; in Unity only a screen-space canvas does, and a world-space one keeps its
        // own size.
        var size = !(m_parent is RectTransform) && m_go != null && m_go.GetComponent<Canvas>() != null ? new Vector2(Screen.width, Screen.height) : m_sizeDelta;
        return new Rect(-size / 2f, size);
      }
    }
  }
}
