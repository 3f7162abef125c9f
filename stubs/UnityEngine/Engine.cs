// Stand-in for the Unity engine's player loop: messages, frame step, coroutines, destroy, Instantiate; host hooks step/reset/click/applicationPause.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public static class Engine {
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
    static readonly List<(Object obj, double at)> pendingDestroys = new List<(Object, double)>();
    static readonly List<Coroutine> routines = new List<Coroutine>();
    // > 0 while a scene is being built: Awake/OnEnable wait until the builder is done, as a scene's objects are deserialised first.
    internal static int building;

    internal sealed class Msgs {
      public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnApplicationPause, OnApplicationFocus;
    }
    static readonly Dictionary<Type, Msgs> msgCache = new Dictionary<Type, Msgs>();
    static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
    internal static MethodInfo findMethod(Type t, string name, int nparams, Type stop) {
      if (methodCache.TryGetValue((t, name, nparams), out var r)) return r;
      return methodCache[(t, name, nparams)] = findMethod0(t, name, nparams, stop);
    }
    static MethodInfo findMethod0(Type t, string name, int nparams, Type stop) {
      for (var x = t; x != null && x != stop; x = x.BaseType)
        foreach (var m in x.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
          if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length == nparams) return m;
      return null;
    }
    internal static Msgs msgsOf(Type t) {
      if (msgCache.TryGetValue(t, out var r)) return r;
      var s = t.IsSubclassOf(typeof(ScriptableObject)) ? typeof(ScriptableObject) : typeof(MonoBehaviour);
      r = new Msgs {
        Awake = findMethod(t, "Awake", 0, s), OnEnable = findMethod(t, "OnEnable", 0, s), Start = findMethod(t, "Start", 0, s),
        Update = findMethod(t, "Update", 0, s), FixedUpdate = findMethod(t, "FixedUpdate", 0, s), LateUpdate = findMethod(t, "LateUpdate", 0, s),
        OnDisable = findMethod(t, "OnDisable", 0, s), OnDestroy = findMethod(t, "OnDestroy", 0, s),
        OnApplicationPause = findMethod(t, "OnApplicationPause", 1, s), OnApplicationFocus = findMethod(t, "OnApplicationFocus", 1, s)
      };
      msgCache[t] = r;
      return r;
    }
    internal static object call(object target, MethodInfo m, params object[] args) {
      if (m == null) return null;
      try { return m.Invoke(target, args.Length == 0 ? null : args); }
      catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
      catch (ArgumentException e) { Debug.LogException(e); }
      return null;
    }

    // --- components and activation
    internal static Component addComponent(GameObject go, Type type) {
      if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("AddComponent asking for invalid type " + type); return null; }
      if (type == typeof(Transform)) return go.m_tr;
      if (type == typeof(RectTransform)) return makeRect(go);
      foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
        if (go.GetComponent(rc.m_Type0) == null) addComponent(go, rc.m_Type0);
      // No DisallowMultipleComponent check is made, so a second copy of such a component is added;
      // Unity refuses it and logs an error.
      var c = (Component) createRaw(type);
      c.m_go = go;
      go.m_comps.Add(c);
      if (c is MonoBehaviour mb) {
        mb.m_msgs = msgsOf(type);
        behaviours.Add(mb);
        if (building == 0 && go.activeInHierarchy) awakeAndEnable(mb);
      }
      return c;
    }
    static RectTransform makeRect(GameObject go) {
      if (go.m_tr is RectTransform r) return r;
      var old = go.m_tr; r = new RectTransform { m_go = go, m_parent = old.m_parent, m_children = old.m_children, m_pos = old.m_pos, m_rot = old.m_rot, m_scale = old.m_scale };
      if (old.m_parent != null) { var l = old.m_parent.m_children; l[l.IndexOf(old)] = r; }
      foreach (var ch in r.m_children) ch.m_parent = r;
      go.m_tr = r; go.m_comps[0] = r; old.m_destroyed = true;
      return r;
    }
    internal static object createRaw(Type t) {
      try { return Activator.CreateInstance(t, true); }
      catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
      catch (TargetInvocationException e) { throw e.InnerException ?? e; }
    }
    static void awakeAndEnable(MonoBehaviour b) {
      if (b.m_destroyed) return;
      if (!b.m_awoken) { b.m_awoken = true; call(b, b.m_msgs.Awake); }
      if (!b.m_destroyed && b.m_enabled && !b.m_enableCalled && b.m_go.activeInHierarchy) {
        b.m_enableCalled = true;
        if (!b.m_started) pendingStarts.Add(b);
        call(b, b.m_msgs.OnEnable);
      }
    }
    static void disable(MonoBehaviour b) {
      if (!b.m_enableCalled) return;
      b.m_enableCalled = false;
      call(b, b.m_msgs.OnDisable);
    }
    internal static void activate(GameObject go) {
      if (building > 0 || go.m_destroyed || !go.activeInHierarchy) return;
      foreach (var c in go.m_comps.ToArray()) if (c is MonoBehaviour b && !b.m_destroyed && go.activeInHierarchy) awakeAndEnable(b);
      foreach (var ch in go.m_tr.m_children.ToArray()) if (ch.m_go.m_active) activate(ch.m_go);
    }
    internal static void deactivate(GameObject go) {
      foreach (var c in go.m_comps.ToArray()) if (c is MonoBehaviour b) { stopAllCoroutines(b); disable(b); }
      foreach (var ch in go.m_tr.m_children.ToArray()) deactivate(ch.m_go);
    }
    internal static void enabledChanged(MonoBehaviour b) {
      if (b.m_enabled) { if (building == 0 && b.m_awoken && b.m_go.activeInHierarchy) awakeAndEnable(b); }
      else disable(b);
    }
    // After a scene build: Awake/OnEnable for everything live that is active and still waiting.
    internal static void activateAll() {
      if (building > 0) return;
      foreach (var go in objects.ToArray()) if (!go.m_destroyed && go.m_tr.m_parent == null && go.activeInHierarchy) activate(go);
    }
    // SendMessage without a receiver required: the message with the value, or else without it.
    internal static void sendMessage(GameObject go, string name, object value) {
      foreach (var c in go.m_comps.ToArray())
        if (c is MonoBehaviour b && !b.m_destroyed) {
          var m = findMethod(b.GetType(), name, 1, typeof(MonoBehaviour));
          if (m != null) call(b, m, value); else call(b, findMethod(b.GetType(), name, 0, typeof(MonoBehaviour)));
        }
    }

    // --- destroy
    internal static void destroyLater(Object o, float t) => pendingDestroys.Add((o, Time.m_time + t));
    internal static void destroyNow(Object o) {
      if (o.m_destroyed) return;
      switch (o) {
        case GameObject go: destroyGameObject(go); break;
        case Transform tr: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead: " + tr.name); break;
        case Component c:
          if (c is MonoBehaviour b) { stopAllCoroutines(b); disable(b); if (b.m_awoken) call(b, b.m_msgs.OnDestroy); behaviours.Remove(b); }
          c.m_destroyed = true; c.m_go.m_comps.Remove(c);
          break;
        case ScriptableObject so: { var m = msgsOf(so.GetType()); call(so, m.OnDisable); call(so, m.OnDestroy); so.m_destroyed = true; break; }
        default: o.m_destroyed = true; break;
      }
    }
    static void destroyGameObject(GameObject go) {
      var all = new List<GameObject>(); subtree(go, all);
      foreach (var g in all) foreach (var c in g.m_comps.ToArray()) if (c is MonoBehaviour b) { stopAllCoroutines(b); disable(b); }
      foreach (var g in all) foreach (var c in g.m_comps.ToArray()) if (c is MonoBehaviour b && b.m_awoken && !b.m_destroyed) call(b, b.m_msgs.OnDestroy);
      foreach (var g in all) {
        foreach (var c in g.m_comps) { c.m_destroyed = true; if (c is MonoBehaviour b) behaviours.Remove(b); }
        g.m_destroyed = true;
        objects.Remove(g);
      }
      go.m_tr.m_parent?.m_children.Remove(go.m_tr);
    }
    static void subtree(GameObject go, List<GameObject> l) { l.Add(go); foreach (var ch in go.m_tr.m_children) subtree(ch.m_go, l); }
    static void processDestroys(bool all) {
      if (pendingDestroys.Count == 0) return;
      var now = pendingDestroys.ToArray(); pendingDestroys.Clear();
      foreach (var (o, at) in now) {
        if (!all && at > Time.m_time) { pendingDestroys.Add((o, at)); continue; }
        if (!o.m_destroyed) destroyNow(o);
      }
    }
    // Destroys the objects of a scene with their messages (scene unload).
    internal static void destroyScene(Scene s) {
      foreach (var go in objects.ToArray()) if (!go.m_destroyed && go.m_scene == s && go.m_tr.m_parent == null) destroyNow(go);
    }

    // --- the frame
    public static void step(float dt = 1f / 60f) {
      Time.beginFrame(dt);
      Input.beginFrame();
      SceneManager.frameStart();
      runStarts();
      // This runs as many fixed steps as the elapsed time needs, with no cap. Unity limits them
      // through Time.maximumDeltaTime, so a long frame here, say dt = 1 at a fixed step of 0.02,
      // gives 50 FixedUpdate calls in one step.
      while (Time.m_fixedTime + Time.fixedDeltaTime <= Time.m_time + 1e-7) {
        Time.m_fixedTime += Time.fixedDeltaTime;
        Time.inFixed = true;
        try {
          runStarts();
          foreach (var b in behaviours.ToArray()) if (b.m_started && b.m_enableCalled && !b.m_destroyed && b.m_msgs.FixedUpdate != null) call(b, b.m_msgs.FixedUpdate);
          Physics2DSim.step();
          resume(Wait.Fixed);
        } finally { Time.inFixed = false; }
      }
      runStarts();
      foreach (var b in behaviours.ToArray()) if (b.m_started && b.m_enableCalled && !b.m_destroyed && b.m_msgs.Update != null) call(b, b.m_msgs.Update);
      resume(Wait.Frame);
      foreach (var b in behaviours.ToArray()) if (b.m_started && b.m_enableCalled && !b.m_destroyed && b.m_msgs.LateUpdate != null) call(b, b.m_msgs.LateUpdate);
      processDestroys(false);
    }
    static void runStarts() {
      while (pendingStarts.Count > 0) {
        var l = pendingStarts.ToArray(); pendingStarts.Clear();
        foreach (var b in l)
          if (!b.m_started && !b.m_destroyed && b.m_enableCalled) {
            b.m_started = true;
            if (call(b, b.m_msgs.Start) is IEnumerator e) startCoroutine(b, e);
          }
      }
    }

    public static void reset() {
      foreach (var go in objects) { go.m_destroyed = true; foreach (var c in go.m_comps) c.m_destroyed = true; }
      foreach (var c in routines) c.done = true;
      objects.Clear(); behaviours.Clear(); pendingStarts.Clear(); pendingDestroys.Clear(); routines.Clear();
      building = 0;
      SceneManager.resetAll();
      Time.reset();
      Input.reset();
      Application.quitRequested = false;
      Application.openedUrls.Clear();
      EventSystem.m_current = null;
      Physics2D.gravity = new Vector2(0f, -9.81f);
    }

    /// <summary>
    /// Pointer down, up and click go to the object through ExecuteHierarchy in one call, with no
    /// raycast, no drag events and no frames between them. Unity's event system finds the target
    /// from real input and spreads these over frames.
    /// </summary>
    public static void click(GameObject go) {
      if (!go || !go.activeInHierarchy) return;
      var ev = new PointerEventData(EventSystem.current) { pointerPress = go };
      ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, ev, (h, e) => h.OnPointerDown((PointerEventData) e));
      ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(go, ev, (h, e) => h.OnPointerUp((PointerEventData) e));
      ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(go, ev, (h, e) => h.OnPointerClick((PointerEventData) e));
    }

    public static void applicationPause(bool paused) {
      void send(bool focus) {
        foreach (var b in behaviours.ToArray())
          if (!b.m_destroyed && b.m_awoken && b.m_go.activeInHierarchy) call(b, focus ? b.m_msgs.OnApplicationFocus : b.m_msgs.OnApplicationPause, focus ? !paused : paused);
      }
      if (paused) { send(true); send(false); } else { send(false); send(true); }
    }

    // --- coroutines
    internal enum Wait { None, Frame, Time, Fixed, Routine, Async }
    internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator e) {
      if (e == null) throw new NullReferenceException("routine is null");
      if (owner.m_destroyed || !owner.m_go.activeInHierarchy) {
        Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
        return null;
      }
      var c = new Coroutine { owner = owner };
      c.stack.Push(e);
      routines.Add(c);
      advance(c);
      return c;
    }
    internal static void stopCoroutine(MonoBehaviour owner, Coroutine c) { if (c != null && c.owner == owner) finish(c); }
    internal static void stopAllCoroutines(MonoBehaviour owner) {
      foreach (var c in routines.ToArray()) if (c.owner == owner) finish(c);
    }
    static void finish(Coroutine c) { c.done = true; routines.Remove(c); }
    static void advance(Coroutine c) {
      while (!c.done) {
        var top = c.stack.Peek();
        bool moved;
        try { moved = top.MoveNext(); }
        catch (Exception e) { Debug.LogException(e); finish(c); return; }
        if (c.done) return;
        if (!moved) { c.stack.Pop(); if (c.stack.Count == 0) { finish(c); return; } continue; }
        switch (top.Current) {
          case WaitForSeconds w: c.wait = Wait.Time; c.until = Time.m_time + w.m_Seconds; return;
          case WaitForFixedUpdate _: c.wait = Wait.Fixed; return;
          case Coroutine o: c.wait = o.done ? Wait.Frame : Wait.Routine; c.waitOn = o; c.frame = Time.frameCount; return;
          case AsyncOperation op: c.wait = op.isDone ? Wait.Frame : Wait.Async; c.waitOn = op; c.frame = Time.frameCount; return;
          case IEnumerator e: c.stack.Push(e); continue;
          default: c.wait = Wait.Frame; c.frame = Time.frameCount; return;
        }
      }
    }
    static void resume(Wait phase) {
      if (routines.Count == 0) return;
      foreach (var c in routines.ToArray()) {
        if (c.done) continue;
        bool ready;
        if (phase == Wait.Frame)
          ready = c.wait == Wait.Frame && c.frame < Time.frameCount || c.wait == Wait.Time && Time.m_time >= c.until - 1e-7
            || c.wait == Wait.Routine && ((Coroutine) c.waitOn).done || c.wait == Wait.Async && ((AsyncOperation) c.waitOn).isDone;
        else ready = c.wait == phase;
        if (ready) { c.wait = Wait.None; c.waitOn = null; advance(c); }
      }
    }

    // --- finding
    // active ones only
    internal static IEnumerable<Object> findObjects(Type type) {
      foreach (var go in objects.ToArray())
        if (!go.m_destroyed && go.activeInHierarchy) {
          if (type.IsInstanceOfType(go)) yield return go;
          foreach (var c in go.m_comps.ToArray()) if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
        }
    }
    internal static GameObject findGameObject(string path) {
      var parts = path.Split('/');
      var rootOnly = path.StartsWith("/");
      foreach (var go in objects.ToArray()) {
        if (go.m_destroyed || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
        var t = go.m_tr; var ok = true;
        for (var i = parts.Length - 2; i >= 0 && ok; i--) {
          if (parts[i] == "") { ok = i == 0 && t.m_parent == null; break; }
          t = t.m_parent; ok = t != null && t.m_go.name == parts[i];
        }
        if (ok && rootOnly && t.m_parent != null) ok = false;
        if (ok) return go;
      }
      return null;
    }

    // --- Instantiate
    internal static Object instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) {
      if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
      if (original is GameObject || original is Component) {
        var src = original as GameObject ?? ((Component) original).m_go;
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        var clone = cloneTree(src, map);
        clone.m_nameRaw = src.name + "(Clone)";
        foreach (var kv in map) if (kv.Key is Component) copyFields(kv.Key, kv.Value, map);
        var t = clone.m_tr;
        if (parent != null) {
          t.m_parent = parent; parent.m_children.Add(t); clone.setScene(parent.m_go.m_scene);
          if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
          else if (worldStays) { t.position = src.m_tr.position; t.rotation = src.m_tr.rotation; }
        } else {
          if (pos.HasValue) { t.m_pos = pos.Value; t.m_rot = rot.Value; }
          else { t.m_pos = src.m_tr.position; t.m_rot = src.m_tr.rotation; t.m_scale = src.m_tr.lossyScale; }
        }
        activate(clone);
        return original is GameObject ? clone : (Object) map[original];
      } else {
        var o = (Object) createRaw(original.GetType());
        copyFields(original, o, null);
        o.name = original.name + "(Clone)";
        if (o is ScriptableObject so) awakeScriptable(so);
        return o;
      }
    }
    static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map) {
      var go = new GameObject(src.name, src.m_tr is RectTransform) { m_active = src.m_active, tag = src.tag, layer = src.layer, hideFlags = src.hideFlags };
      map[src] = go; map[src.m_tr] = go.m_tr;
      foreach (var c in src.m_comps) {
        if (c is Transform || c.m_destroyed) continue;
        var n = (Component) createRaw(c.GetType());
        n.m_go = go; go.m_comps.Add(n);
        if (n is Behaviour nb) nb.m_enabled = ((Behaviour) c).m_enabled;
        if (n is MonoBehaviour mb) { mb.m_msgs = msgsOf(mb.GetType()); behaviours.Add(mb); }
        map[c] = n;
      }
      foreach (var ch in src.m_tr.m_children) {
        var cg = cloneTree(ch.m_go, map);
        cg.m_tr.m_parent = go.m_tr; go.m_tr.m_children.Add(cg.m_tr);
      }
      return go;
    }
    internal static ScriptableObject createScriptableObject(Type type) {
      var so = (ScriptableObject) createRaw(type);
      so.name = "";
      awakeScriptable(so);
      return so;
    }
    internal static void awakeScriptable(ScriptableObject so) { var m = msgsOf(so.GetType()); call(so, m.Awake); call(so, m.OnEnable); }

    // --- serialization rules (what Unity would serialize, and so copy on Instantiate)
    internal static bool isEngineType(Type t) => t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
    internal static FieldInfo[] serializedFields(Type type) {
      if (fieldCache.TryGetValue(type, out var r)) return r;
      var l = new List<FieldInfo>();
      for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
        foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
          if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
          if (isEngineType(t)) { l.Add(f); continue; }
          if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !serializableType(f.FieldType)) continue;
          l.Add(f);
        }
      return fieldCache[type] = l.ToArray();
    }
    internal static bool serializableType(Type t) {
      if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
      if (typeof(Object).IsAssignableFrom(t)) return true;
      if (t.IsArray) { var e = t.GetElementType(); return t.GetArrayRank() == 1 && !e.IsArray && !isList(e) && serializableType(e); }
      if (isList(t)) { var e = t.GetGenericArguments()[0]; return !e.IsArray && !isList(e) && serializableType(e); }
      if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
      if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
      return isEngineType(t) && t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
    }
    internal static bool isList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
    internal static void copyFields(object src, object dst, Dictionary<Object, Object> map) {
      foreach (var f in serializedFields(src.GetType())) f.SetValue(dst, copyValue(f.GetValue(src), map));
    }
    static object copyValue(object v, Dictionary<Object, Object> map) {
      if (v == null) return null;
      if (v is Object o) return map != null && map.TryGetValue(o, out var m) ? m : o;
      var t = v.GetType();
      if (t.IsPrimitive || t.IsEnum || v is string) return v;
      if (v is Array a) {
        var n = Array.CreateInstance(t.GetElementType(), a.Length);
        for (var i = 0; i < a.Length; i++) n.SetValue(copyValue(a.GetValue(i), map), i);
        return n;
      }
      if (isList(t)) {
        var l = (IList) Activator.CreateInstance(t);
        foreach (var e in (IList) v) l.Add(copyValue(e, map));
        return l;
      }
      if (!serializableType(t)) return v;
      if (t.IsValueType && isEngineType(t)) return v;
      var r = t.IsValueType ? RuntimeHelpers.GetUninitializedObject(t) : createRaw(t);
      copyFields(v, r, map);
      return r;
    }
  }

  public class YieldInstruction { }
  public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
  public sealed class WaitForFixedUpdate : YieldInstruction { }
  public sealed class Coroutine : YieldInstruction {
    internal MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal bool done;
    internal Engine.Wait wait;
    internal double until;
    internal int frame;
    internal object waitOn;
    internal Coroutine() { }
  }
  public class AsyncOperation : YieldInstruction {
    public bool isDone { get; internal set; }
    public float progress { get; internal set; }
    /// <summary>
    /// In this stub a handler added after finish has run is never called. Unity calls a handler
    /// added to an already finished operation at once.
    /// </summary>
    public event Action<AsyncOperation> completed;
    internal Action onDone;
    internal bool immediate;
    internal void finish() { isDone = true; progress = 1f; completed?.Invoke(this); }
  }
}
