// Stand-in for DOTween's Tween, Tweener and Sequence (DG.Tweening): timed interpolation with delay, ease and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
  public delegate void TweenCallback();
  /// <summary>
  /// This stub has only these eases, while DOTween's Ease has many more; Easing.eval handles
  /// OutQuad, and any value it does not list, with the OutQuad curve.
  /// </summary>
  public enum Ease { Linear, InSine, InQuad, OutQuad, OutCubic, InQuint, InOutElastic }

  public abstract class Tween {
    // pos: time played, delay excluded; started: positioned since the last rewind.
    internal float delay, delayLeft, duration, pos;
    internal Ease ease = Ease.OutQuad;
    internal bool unscaled, autoKill = true, playing = true, backwards, killed, started;
    internal Sequence parent;
    internal object owner;
    internal TweenCallback onComplete;

    internal abstract bool apply(float t, float prev);

    internal void update(float dt) {
      if (killed || !playing) return;
      if (!backwards && delayLeft > 0) { delayLeft -= dt; if (delayLeft > 0) return; dt = -delayLeft; delayLeft = 0; }
      if (!goTo(backwards ? pos - dt : pos + dt)) { kill(); return; }
      if (backwards) { if (pos <= 0) playing = false; return; }
      if (pos < duration) return;
      playing = false;
      onComplete?.Invoke();
      if (autoKill && !playing && pos >= duration) kill();
    }

    // Moves to time p; false when a target died (the tween is then dropped, as DOTween's safe mode does).
    internal bool goTo(float p) {
      p = Math.Clamp(p, 0, duration);
      var prev = started ? pos : -1;
      started = true; pos = p;
      return apply(p, prev);
    }

    internal virtual void rewind() {
      if (started) goTo(0);
      started = false; pos = 0; backwards = false; delayLeft = delay;
    }

    internal void kill() { killed = true; playing = false; }
    internal bool free => parent == null && !killed;
    internal void play(bool back) { if (free && (back ? pos > 0 : !started || pos < duration)) { backwards = back; playing = true; } }
    internal void restart(bool includeDelay) { if (!free) return; rewind(); if (!includeDelay) delayLeft = 0; playing = true; }
    internal void goTo(float p, bool andPlay) { if (!free) return; delayLeft = 0; backwards = false; goTo(p); playing = andPlay; }
  }

  public abstract class Tweener : Tween {
    public abstract Tweener ChangeStartValue(object newStartValue);
    internal abstract void from();
  }

  internal sealed class TweenerCore<T> : Tweener {
    readonly object target;
    readonly Func<T> getter;
    readonly Action<T> setter;
    readonly Func<T, T, float, T> lerp;
    T start, end;
    bool startSet;

    internal TweenerCore(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp) {
      this.target = target; this.getter = getter; this.setter = setter; this.end = end; this.duration = duration; this.lerp = lerp;
      DOTween.add(this);
    }

    bool dead => target is UnityEngine.Object o && !o;

    internal override bool apply(float t, float prev) {
      if (dead) return false;
      if (!startSet) { start = getter(); startSet = true; }
      setter(lerp(start, end, Easing.eval(ease, duration > 0 ? t / duration : 1)));
      return true;
    }

    /// <summary>
    /// Here this only sets the start value, while DOTween's ChangeStartValue also rewinds the tween
    /// and takes an optional new duration.
    /// </summary>
    public override Tweener ChangeStartValue(object newStartValue) { start = (T) newStartValue; startSet = true; return this; }

    internal override void from() {
      var now = getter();
      start = end; end = now; startSet = true;
      if (!dead) setter(start);
    }
  }

  public sealed class Sequence : Tween {
    readonly List<(float at, Tween t)> items = new List<(float, Tween)>();
    readonly List<(float at, TweenCallback cb)> callbacks = new List<(float, TweenCallback)>();

    internal Sequence() { DOTween.add(this); }

    public Sequence Append(Tween t) => Insert(duration, t);
    public Sequence AppendInterval(float interval) { duration += interval; return this; }
    public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);
    public Sequence InsertCallback(float atPosition, TweenCallback callback) {
      callbacks.Add((atPosition, callback));
      duration = Math.Max(duration, atPosition);
      return this;
    }
    public Sequence Insert(float atPosition, Tween t) {
      if (t == null || !t.free) return this;
      DOTween.remove(t);
      t.parent = this;
      items.Add((atPosition + t.delay, t));
      items.Sort((a, b) => a.at.CompareTo(b.at));
      duration = Math.Max(duration, atPosition + t.delay + t.duration);
      return this;
    }

    internal override bool apply(float t, float prev) {
      if (t >= prev) {
        foreach (var (at, c) in items.ToArray()) {
          if (at > t || at + c.duration < prev) continue;
          var was = c.pos;
          if (!c.goTo(t - at)) return false;
          if (c.pos >= c.duration && (was < c.duration || prev < at)) c.onComplete?.Invoke();
        }
        foreach (var (at, cb) in callbacks.ToArray()) if (prev < at && at <= t) cb();
      } else {
        for (var i = items.Count - 1; i >= 0; i--) {
          var (at, c) = items[i];
          if (at <= prev && at + c.duration >= t && c.started && !c.goTo(Math.Max(t - at, 0))) return false;
        }
      }
      return true;
    }

    internal override void rewind() {
      for (var i = items.Count - 1; i >= 0; i--) items[i].t.rewind();
      base.rewind();
    }
  }

  static class Easing {
    internal static float eval(Ease e, float t) {
      switch (e) {
        case Ease.Linear: return t;
        case Ease.InSine: return 1 - MathF.Cos(t * MathF.PI / 2);
        case Ease.InQuad: return t * t;
        case Ease.OutCubic: t -= 1; return t * t * t + 1;
        case Ease.InQuint: return t * t * t * t * t;
        case Ease.InOutElastic:
          if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
          const float p = 0.45f, s = p / 4;
          t = t * 2 - 1;
          var w = MathF.Sin((t - s) * 2 * MathF.PI / p) * 0.5f;
          return t < 0 ? -MathF.Pow(2, 10 * t) * w : MathF.Pow(2, -10 * t) * w + 1;
        default: return -t * (t - 2);
      }
    }
  }
}
