// Stand-in for the maker's extension methods on engine, collection and system types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class AnyExts {
    public static B mapVal<A, B>(this A a, Fn<A, B> f) => f(a);
    // Evaluates the expression it is called on for its side effects only.
    public static void forSideEffects<A>(this A a) { }
  }
}

public static class CollectionExts {
  public static Option<A> get<A>(this IList<A> list, int index) =>
    index >= 0 && index < list.Count ? list[index].some() : Option<A>.None;
  public static Option<V> get<K, V>(this IDictionary<K, V> dict, K key) =>
    dict.TryGetValue(key, out var v) ? v.some() : Option<V>.None;
  public static V getOrUpdate<K, V>(this IDictionary<K, V> dict, K key, Fn<V> create) {
    if (!dict.TryGetValue(key, out var v)) dict[key] = v = create();
    return v;
  }
  public static Option<A> random<A>(this IList<A> list) =>
    list.Count == 0 ? Option<A>.None : list[UnityEngine.Random.Range(0, list.Count)].some();
  public static bool anyGCFree<A>(this IList<A> list, Fn<A, bool> p) {
    for (var i = 0; i < list.Count; i++) if (p(list[i])) return true;
    return false;
  }
  public static Option<A> find<A>(this IEnumerable<A> e, Fn<A, bool> p) {
    foreach (var a in e) if (p(a)) return a.some();
    return Option<A>.None;
  }
  public static Option<B> collectFirst<A, B>(this IEnumerable<A> e, Fn<A, Option<B>> f) {
    foreach (var a in e) { var b = f(a); if (b.isSome) return b; }
    return Option<B>.None;
  }
  public static IEnumerable<A> Concat<A>(this IEnumerable<A> e, A a) => Enumerable.Concat(e, new[] { a });
  public static A[] concat<A>(this A[] a, A[] b) {
    var res = new A[a.Length + b.Length];
    a.CopyTo(res, 0);
    b.CopyTo(res, a.Length);
    return res;
  }
  public static B[] map<A, B>(this A[] arr, Fn<A, B> f) {
    var res = new B[arr.Length];
    for (var i = 0; i < arr.Length; i++) res[i] = f(arr[i]);
    return res;
  }
  public static A[] ensureNotNull<A>(this A[] arr) => arr ?? new A[0];
  public static bool nonEmpty<A>(this ICollection<A> c) => c.Count != 0;
  public static string mkString<A>(this IEnumerable<A> e, string separator) => string.Join(separator, e);
  public static string asDebugString<A>(this IEnumerable<A> e) => $"[{string.Join(", ", e)}]";
  public static IDictionary<K, V> addAnd<K, V>(this IDictionary<K, V> dict, K key, V value) {
    dict.Add(key, value);
    return dict;
  }
  public static IDictionary<K, V> addOptAnd<K, V>(this IDictionary<K, V> dict, K key, Option<V> value) {
    if (value.isSome) dict.Add(key, value.get);
    return dict;
  }
}

public static class StringExts {
  public static Either<string, int> parseInt(this string s) =>
    int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
      ? Either<string, int>.Right(i) : Either<string, int>.Left($"Can't parse '{s}' as int");
}

public static class CastExts {
  public struct CastBuilder<A> {
    readonly A a;
    public CastBuilder(A a) { this.a = a; }
    // Throws InvalidCastException when the value is not a B.
    public B to<B>() where B : A => (B)a;
  }
  public static CastBuilder<A> cast<A>(this A a) => new CastBuilder<A>(a);
}

public static class NumExts {
  public static int roundToInt(this float f) => Mathf.RoundToInt(f);
}

public static class VectorExts {
  public static Vector3 with3(this Vector3 v, Option<float> x = default, Option<float> y = default, Option<float> z = default) =>
    new Vector3(x.getOrElse(v.x), y.getOrElse(v.y), z.getOrElse(v.z));
  public static Vector3 withZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
  public static Color withAlpha(this Color c, float a) => new Color(c.r, c.g, c.b, a);
}

public static class SceneExts {
  // Every component of type A in the scene, inactive objects included.
  public static List<A> findObjectsOfTypeAll<A>(this UnityEngine.SceneManagement.Scene scene) {
    var res = new List<A>();
    foreach (var root in scene.GetRootGameObjects()) res.AddRange(root.GetComponentsInChildren<A>(true));
    return res;
  }
}

public static class ParticleSystemExts {
  public static void setEmissionEnabled(this ParticleSystem ps, bool enabled) {
    var em = ps.emission;
    em.enabled = enabled;
  }
}

public static class ImageExts {
  // Shows the whole texture as the image's sprite.
  public static void replaceSpriteTexture(this UnityEngine.UI.Image image, Texture2D texture) =>
    image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
}

public static class GameObjectExts {
  public static A EnsureComponent<A>(this GameObject go) where A : Component {
    var c = go.GetComponent<A>();
    return c ? c : go.AddComponent<A>();
  }

  public static Option<A> GetComponentOpt<A>(this Component c) where A : Component => F.opt(c.GetComponent<A>());

  public static void setLayerRecursively(this GameObject go, int layer) {
    go.layer = layer;
    foreach (Transform child in go.transform) child.gameObject.setLayerRecursively(layer);
  }

  // Clicks on the object (its UIClickForwarder, added if missing).
  public static IObservable<Unit> uiClick(this GameObject go) => go.EnsureComponent<UIClickForwarder>().onClick;
  public static IObservable<Unit> uiClick(this Component c) => c.gameObject.uiClick();

  // A copy of a prefab (GameObject or component), optionally placed and put under a parent.
  public static A clone<A>(
    this A prefab, Vector3? position = null, Quaternion? rotation = null, Transform parent = null
  ) where A : Object {
    var a = parent ? Object.Instantiate(prefab, parent, false) : Object.Instantiate(prefab);
    var t = a is GameObject go ? go.transform : (a as Component)?.transform;
    if (t) {
      if (position.HasValue) t.position = position.Value;
      if (rotation.HasValue) t.rotation = rotation.Value;
    }
    return a;
  }
}
