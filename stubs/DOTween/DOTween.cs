// Stand-in for DOTween's entry points (DG.Tweening): DOTween.To/Sequence, the settings and control extensions, the
// Transform/Image shortcuts src calls, and the hidden runner that advances live tweens every frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
  public static class DOTween {
    static readonly List<Tween> tweens = new List<Tween>();
    static DOTweenRunner runner;

    public static Sequence Sequence() => new Sequence();
    public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
      new TweenerCore<float>(null, getter, setter, endValue, duration, (a, b, e) => a + (b - a) * e);

    // The engine may have been reset (a new boot): then the runner is gone and so are the old tweens.
    internal static void add(Tween t) {
      if (!runner) {
        tweens.Clear();
        var go = new GameObject("[DOTween]");
        UnityEngine.Object.DontDestroyOnLoad(go);
        runner = go.AddComponent<DOTweenRunner>();
      }
      tweens.Add(t);
    }
    internal static void remove(Tween t) => tweens.Remove(t);

    internal static void update() {
      float dt = Time.deltaTime, udt = Time.unscaledDeltaTime;
      foreach (var t in tweens.ToArray()) t.update(t.unscaled ? udt : dt);
      tweens.RemoveAll(t => t.killed);
    }
  }

  sealed class DOTweenRunner : MonoBehaviour {
    public void Update() => DOTween.update();
  }

  public static class TweenSettingsExtensions {
    public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = t.delayLeft = delay; return t; }
    public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
    public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
    public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    // From(): the target jumps to the given value now and tweens back to where it was.
    public static T From<T>(this T t) where T : Tweener { t.from(); return t; }
  }

  public static class TweenExtensions {
    public static T Play<T>(this T t) where T : Tween { t.play(false); return t; }
    public static T Pause<T>(this T t) where T : Tween { if (t.free) t.playing = false; return t; }
    public static void Restart(this Tween t, bool includeDelay = true) => t.restart(includeDelay);
  }

  public static class ShortcutExtensions {
    static Tweener v3(Transform t, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) =>
      new TweenerCore<Vector3>(t, get, set, end, duration, (a, b, e) => a + (b - a) * e);
    static Tweener f(Transform t, Func<float> get, Action<float> set, float end, float duration) =>
      new TweenerCore<float>(t, get, set, end, duration, (a, b, e) => a + (b - a) * e);

    /// <summary>
    /// These moves ignore the snapping flag here, while DOTween rounds the tweened values to whole
    /// numbers when it is true.
    /// </summary>
    public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
      v3(t, () => t.position, v => t.position = v, endValue, duration);
    public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
      v3(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);
    public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
      f(t, () => t.localPosition.x, x => { var p = t.localPosition; p.x = x; t.localPosition = p; }, endValue, duration);
    public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
      f(t, () => t.localPosition.y, y => { var p = t.localPosition; p.y = y; t.localPosition = p; }, endValue, duration);
    public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
      v3(t, () => t.localScale, v => t.localScale = v, endValue, duration);
    public static Tweener DOScale(this Transform t, float endValue, float duration) =>
      t.DOScale(new Vector3(endValue, endValue, endValue), duration);
    // Alpha only: the colour's rgb stays live, as DOTween's ToAlpha does.
    public static Tweener DOFade(this Image target, float endValue, float duration) =>
      new TweenerCore<Color>(target, () => target.color, c => { var k = target.color; k.a = c.a; target.color = k; },
        new Color(0, 0, 0, endValue), duration, (a, b, e) => new Color(a.r, a.g, a.b, a.a + (b.a - a.a) * e));
  }
}
