// Stand-in for the engine's scene deserialising when the scene's art is blank: serialized fields left null get blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
  public static class SceneBuilding {
    const int MaxDepth = 4;

    // host: fills every serialized field left null in root's hierarchy; never overwrites a value.
    public static void fillBlanks(GameObject root) {
      Engine.building++;
      try {
        foreach (var c in root.GetComponentsInChildren<Component>(true)) if (!(c is Transform)) fillObject(c, c.gameObject, 0);
      } finally { Engine.building--; }
      Engine.activateAll();
    }

    // host: sets a serialized field (a private [SerializeField] one too), as a scene's data would.
    public static T set<T>(T target, string field, object value) {
      foreach (var f in fields(target.GetType()))
        if (f.Name == field) { f.SetValue(target, value); return target; }
      throw new ArgumentException($"{target.GetType().Name} has no serialized field {field}");
    }

    static IEnumerable<FieldInfo> fields(Type type) {
      for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
        foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
          if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Engine.serializableType(f.FieldType))
            yield return f;
    }

    static void fillObject(object obj, GameObject owner, int depth) {
      foreach (var f in fields(obj.GetType())) {
        var v = f.GetValue(obj);
        var n = fillValue(v, f.FieldType, fieldName(f), owner, depth);
        if (!ReferenceEquals(n, v) || f.FieldType.IsValueType) f.SetValue(obj, n);
      }
    }
    static string fieldName(FieldInfo f) {
      var n = f.Name;
      if (n.StartsWith("<")) n = n.Substring(1, n.IndexOf('>') - 1);
      return n.StartsWith("m_") ? n.Substring(2) : n;
    }

    static object fillValue(object v, Type t, string name, GameObject owner, int depth) {
      // Unity leaves an unassigned object reference null, but here it gets a blank placeholder
      // named after the field, unless placeholder returns null.
      if (typeof(Object).IsAssignableFrom(t)) return !(v is null) ? v : placeholder(t, name, owner, depth);
      if (t == typeof(string)) return v ?? "";
      if (t.IsPrimitive || t.IsEnum) return v;
      if (t.IsArray) {
        var e = t.GetElementType();
        if (v == null) return Array.CreateInstance(e, 0);
        var a = (Array) v;
        if (!typeof(Object).IsAssignableFrom(e)) for (var i = 0; i < a.Length; i++) a.SetValue(fillValue(a.GetValue(i), e, name, owner, depth), i);
        return v;
      }
      if (Engine.isList(t)) {
        if (v == null) return Activator.CreateInstance(t);
        var e = t.GetGenericArguments()[0]; var l = (IList) v;
        if (!typeof(Object).IsAssignableFrom(e)) for (var i = 0; i < l.Count; i++) l[i] = fillValue(l[i], e, name, owner, depth);
        return v;
      }
      if (Engine.isEngineType(t) && t.IsValueType) return v;
      if (depth >= MaxDepth * 2) return v;
      if (v == null) v = Engine.createRaw(t);
      fillObject(v, owner, depth + 1);
      return v;
    }

    static Object placeholder(Type t, string name, GameObject owner, int depth) {
      if (t.IsAbstract || t.IsInterface || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
      if (t == typeof(GameObject)) return child(name, owner, false);
      if (typeof(Component).IsAssignableFrom(t)) {
        if (depth >= MaxDepth) return null;
        var go = child(name, owner, t == typeof(RectTransform));
        var c = t == typeof(Transform) ? go.transform : go.AddComponent(t);
        if (c == null) return null;
        foreach (var o in go.GetComponents<Component>()) if (!(o is Transform)) fillObject(o, go, depth + 1);
        return c;
      }
      if (typeof(ScriptableObject).IsAssignableFrom(t)) {
        if (depth >= MaxDepth) return null;
        var so = (ScriptableObject) Engine.createRaw(t);
        so.name = name;
        fillObject(so, owner, depth + 1);
        Engine.awakeScriptable(so);
        return so;
      }
      var r = t == typeof(Texture2D) ? new Texture2D(4, 4) : t == typeof(Sprite) ? Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)) : (Object) Engine.createRaw(t);
      r.name = name;
      return r;
    }
    static GameObject child(string name, GameObject owner, bool rect) {
      var go = new GameObject(name, rect || owner.transform is RectTransform);
      go.transform.SetParent(owner.transform, false);
      return go;
    }
  }
}
