// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, NotEditable = 8 }

  public class Object {
    static int nextId;
    [NonSerialized] internal int m_id = ++nextId;
    [NonSerialized] internal bool m_destroyed;
    [NonSerialized] string m_name = "";
    public HideFlags hideFlags { get; set; }
    public string name {
      get => this is Component c ? (c.m_go == null ? null : c.m_go.m_name) : m_name;
      set { if (this is Component c) c.m_go.m_name = value; else m_name = value; }
    }
    internal string m_nameRaw { get => m_name; set => m_name = value; }
    public int GetInstanceID() => m_id;
    public override int GetHashCode() => m_id;
    public override bool Equals(object other) => (other == null || other is Object) && same(this, other as Object);
    public override string ToString() => m_destroyed ? "null" : (name ?? "null") + " (" + GetType().FullName + ")";
    static bool same(Object a, Object b) {
      bool an = a is null || a.m_destroyed, bn = b is null || b.m_destroyed;
      if (a is null || b is null) return an && bn;
      return ReferenceEquals(a, b);
    }
    public static bool operator ==(Object a, Object b) => same(a, b);
    public static bool operator !=(Object a, Object b) => !same(a, b);
    public static implicit operator bool(Object o) => !(o is null) && !o.m_destroyed;

    public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t) { if (obj) Engine.destroyLater(obj, t); }
    public static void DestroyImmediate(Object obj) { if (obj) Engine.destroyNow(obj); }
    public static void DontDestroyOnLoad(Object target) {
      var go = target as GameObject ?? (target as Component)?.gameObject;
      if (!go) return;
      if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
      go.setScene(SceneManager.ddolScene());
    }

    public static Object Instantiate(Object original) => Engine.instantiate(original, null, false, null, null);
    public static Object Instantiate(Object original, Transform parent) => Engine.instantiate(original, parent, false, null, null);
    public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Engine.instantiate(original, parent, instantiateInWorldSpace, null, null);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.instantiate(original, null, true, position, rotation);
    public static T Instantiate<T>(T original) where T : Object => (T) Instantiate((Object) original);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T) Instantiate((Object) original, parent);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T) Instantiate((Object) original, parent, worldPositionStays);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T) Instantiate((Object) original, position, rotation);

    public static T FindObjectOfType<T>() where T : Object => (T) FindObjectOfType(typeof(T));
    public static Object FindObjectOfType(Type type) { foreach (var o in Engine.findObjects(type)) return o; return null; }
    public static T[] FindObjectsOfType<T>() where T : Object { var l = new List<T>(); foreach (var o in Engine.findObjects(typeof(T))) l.Add((T) o); return l.ToArray(); }
  }

  public sealed class GameObject : Object {
    [NonSerialized] internal List<Component> m_comps = new List<Component>();
    [NonSerialized] internal Transform m_tr;
    [NonSerialized] internal bool m_active = true;
    [NonSerialized] internal Scene m_scene;
    [NonSerialized] string m_tag = "Untagged";
    [NonSerialized] int m_layer;

    public GameObject(string name) : this(name, false) { }
    public GameObject(string name, params Type[] components) : this(name, false) { foreach (var t in components) AddComponent(t); }
    internal GameObject(string name, bool rect) {
      m_nameRaw = name;
      m_tr = rect ? new RectTransform() : new Transform();
      m_tr.m_go = this;
      m_comps.Add(m_tr);
      m_scene = SceneManager.sceneForNewObjects();
      Engine.objects.Add(this);
    }

    public GameObject gameObject => this;
    public Transform transform => m_tr;
    public bool activeSelf => m_active;
    public bool activeInHierarchy { get { for (var t = m_tr; t != null; t = t.m_parent) if (!t.m_go.m_active) return false; return !m_destroyed; } }
    /// <summary>
    /// In this stub any string is stored as the tag, whereas Unity throws when the tag is not
    /// defined in the project's tag list.
    /// </summary>
    public string tag { get => m_tag; set => m_tag = value; }
    /// <summary>
    /// Here any int is stored as the layer, whereas Unity accepts only 0 to 31 and logs an error
    /// for a value outside that range.
    /// </summary>
    public int layer { get => m_layer; set => m_layer = value; }
    public bool CompareTag(string t) => m_tag == t;
    public void SetActive(bool value) {
      if (m_active == value || m_destroyed) return;
      var was = activeInHierarchy;
      m_active = value;
      var now = activeInHierarchy;
      if (was != now) { if (now) Engine.activate(this); else Engine.deactivate(this); }
    }
    internal void setScene(Scene s) { m_scene = s; foreach (Transform c in m_tr.m_children) c.m_go.setScene(s); }

    public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));
    public Component AddComponent(Type type) => Engine.addComponent(this, type);
    public T GetComponent<T>() => (T) (object) GetComponent(typeof(T));
    public Component GetComponent(Type type) { foreach (var c in m_comps) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c; return null; }
    public T[] GetComponents<T>() { var l = new List<T>(); collect(this, l, false, false); return l.ToArray(); }
    public T GetComponentInChildren<T>(bool includeInactive) { var l = new List<T>(); collect(this, l, true, includeInactive, true); return l.Count > 0 ? l[0] : default; }
    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); collect(this, l, true, includeInactive); return l.ToArray(); }
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); collect(this, result, true, includeInactive); }
    public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
    public T GetComponentInParent<T>(bool includeInactive) {
      for (var t = m_tr; t != null; t = t.m_parent) if (includeInactive || t.m_go.activeInHierarchy) { var c = t.m_go.GetComponent<T>(); if (c != null) return c; }
      return default;
    }
    static void collect<T>(GameObject go, List<T> l, bool deep, bool includeInactive, bool first = false) {
      if (deep && !includeInactive && !go.activeInHierarchy) return;
      foreach (var c in go.m_comps) if (!c.m_destroyed && c is T t) { l.Add(t); if (first) return; }
      if (deep) foreach (var ch in go.m_tr.m_children.ToArray()) { collect(ch.m_go, l, true, includeInactive, first); if (first && l.Count > 0) return; }
    }

    public static GameObject Find(string name) => Engine.findGameObject(name);
  }

  public class Component : Object {
    [NonSerialized] internal GameObject m_go;
    public GameObject gameObject => m_go;
    public Transform transform => m_go?.m_tr;
    public string tag { get => m_go.tag; set => m_go.tag = value; }
    public bool CompareTag(string t) => m_go.CompareTag(t);
    public T GetComponent<T>() => m_go.GetComponent<T>();
    public T[] GetComponents<T>() => m_go.GetComponents<T>();
    public T GetComponentInChildren<T>() => m_go.GetComponentInChildren<T>(false);
    public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => m_go.GetComponentsInChildren<T>(includeInactive);
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_go.GetComponentsInChildren(includeInactive, result);
    public T GetComponentInParent<T>() => m_go.GetComponentInParent<T>();
  }

  public class Behaviour : Component {
    [NonSerialized] internal bool m_enabled = true;
    public bool enabled {
      get => m_enabled;
      set { if (m_enabled == value) return; m_enabled = value; if (this is MonoBehaviour mb) Engine.enabledChanged(mb); }
    }
    public bool isActiveAndEnabled => m_enabled && m_go != null && m_go.activeInHierarchy;
  }

  public class MonoBehaviour : Behaviour {
    [NonSerialized] internal Engine.Msgs m_msgs;
    [NonSerialized] internal bool m_awoken, m_enableCalled, m_started;
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.startCoroutine(this, routine);
    public void StopCoroutine(Coroutine routine) => Engine.stopCoroutine(this, routine);
  }

  public class ScriptableObject : Object {
    public static T CreateInstance<T>() where T : ScriptableObject => (T) CreateInstance(typeof(T));
    public static ScriptableObject CreateInstance(Type type) => Engine.createScriptableObject(type);
  }
}
