// Stand-in for UnityEngine.SceneManagement: scenes built by host-registered builders, loaded/unloaded over frames.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
  public enum LoadSceneMode { Single, Additive }

  public struct Scene : IEquatable<Scene> {
    internal int m_Handle;
    internal SceneManager.Data data => SceneManager.byHandle(m_Handle);
    public string name => data?.name;
    public bool IsValid() => data != null;
    public GameObject[] GetRootGameObjects() {
      var l = new List<GameObject>();
      foreach (var go in Engine.objects) if (!go.m_destroyed && go.m_scene.m_Handle == m_Handle && go.m_tr.m_parent == null) l.Add(go);
      return l.ToArray();
    }
    public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
    public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    public bool Equals(Scene o) => m_Handle == o.m_Handle;
    public override bool Equals(object o) => o is Scene s && Equals(s);
    public override int GetHashCode() => m_Handle;
  }

  public static class SceneManager {
    internal sealed class Data { public int handle; public string name; }
    static readonly List<Data> scenes = new List<Data>();
    static readonly List<string> buildOrder = new List<string>();
    static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
    static readonly List<AsyncOperation> ops = new List<AsyncOperation>();
    static readonly Stack<Data> buildingStack = new Stack<Data>();
    static Data active, ddol;
    static int nextHandle;

    // host: the builder run when that scene loads; its index in the build is the order of registration.
    public static void register(string sceneName, Action build) {
      if (!builders.ContainsKey(sceneName)) buildOrder.Add(sceneName);
      builders[sceneName] = build;
    }
    internal static Data byHandle(int h) { foreach (var d in scenes) if (d.handle == h) return d; return ddol != null && ddol.handle == h ? ddol : null; }
    static Scene sc(Data d) => new Scene { m_Handle = d?.handle ?? 0 };
    static Data newData(string name) => new Data { handle = ++nextHandle, name = name };

    internal static Scene sceneForNewObjects() {
      if (buildingStack.Count > 0) return sc(buildingStack.Peek());
      if (active == null) { active = newData("Untitled"); scenes.Add(active); }
      return sc(active);
    }
    internal static Scene ddolScene() {
      if (ddol == null) ddol = newData("DontDestroyOnLoad");
      return sc(ddol);
    }

    public static Scene GetActiveScene() { if (active == null) sceneForNewObjects(); return sc(active); }
    public static Scene GetSceneByName(string name) { foreach (var d in scenes) if (d.name == name) return sc(d); return default; }

    static string nameOf(int buildIndex) => buildIndex >= 0 && buildIndex < buildOrder.Count ? buildOrder[buildIndex] : null;
    public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { var op = queueLoad(sceneName, mode); if (op != null) op.immediate = true; }
    public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(nameOf(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode);
    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => queueLoad(sceneName, mode);
    static AsyncOperation queueLoad(string name, LoadSceneMode mode) {
      if (name == null || !builders.ContainsKey(name)) {
        Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        return null;
      }
      var op = new AsyncOperation { onDone = () => load(name, mode) };
      ops.Add(op);
      return op;
    }
    public static AsyncOperation UnloadSceneAsync(Scene scene) {
      var d = scene.data;
      // Unlike Unity, which refuses to unload the only loaded scene, this stub allows it, and the
      // active scene then becomes null.
      if (d == null || d == ddol) { Debug.LogError("Unloading the scene is not valid: " + scene.name); return null; }
      var op = new AsyncOperation { onDone = () => unload(d) };
      ops.Add(op);
      return op;
    }

    // Run at the start of every frame: async operations make progress; done ones run.
    internal static void frameStart() {
      if (ops.Count == 0) return;
      foreach (var op in ops.ToArray()) {
        // Async loads here advance a fixed 0.3 per frame, unlike Unity, where progress follows the
        // real load. A load queued from zero reads 0.3 after the first frame and 0.6 after the
        // second, then is clamped to 0.9 on the third frame and runs in that same frame.
        if (!op.immediate && op.progress < 0.9f) { op.progress = Mathf.Min(0.9f, op.progress + 0.3f); if (op.progress < 0.9f) continue; }
        ops.Remove(op);
        op.onDone();
        op.finish();
      }
    }
    static void unload(Data d) {
      Engine.destroyScene(sc(d));
      scenes.Remove(d);
      if (active == d) active = scenes.Count > 0 ? scenes[0] : null;
    }
    static void load(string name, LoadSceneMode mode) {
      if (mode == LoadSceneMode.Single) foreach (var d in scenes.ToArray()) unload(d);
      var s = newData(name);
      scenes.Add(s);
      if (mode == LoadSceneMode.Single || active == null) active = s;
      buildingStack.Push(s);
      Engine.building++;
      try { builders[name](); }
      catch (Exception e) { Debug.LogException(e); }
      finally { buildingStack.Pop(); Engine.building--; }
      Engine.activateAll();
    }
    internal static void resetAll() {
      scenes.Clear(); buildOrder.Clear(); builders.Clear(); ops.Clear(); buildingStack.Clear();
      active = ddol = null;
    }
  }
}
