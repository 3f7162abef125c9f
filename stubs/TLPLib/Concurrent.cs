// Stand-in for the maker's concurrency library: Future/Promise, Duration, ASync coroutine helpers on a hidden engine object.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public interface Promise<A> {
  void complete(A a);
  bool tryComplete(A a);
}

// Completes once; callbacks registered after completion run at once.
public class Future<A> : Promise<A> {
  List<Act<A>> callbacks = new List<Act<A>>();
  public Option<A> value { get; private set; }
  public bool isCompleted => value.isSome;

  public static Future<A> async(out Promise<A> promise) { var f = new Future<A>(); promise = f; return f; }
  public static Future<A> async(Act<Promise<A>> body) { var f = new Future<A>(); body(f); return f; }

  public void complete(A a) {
    if (!tryComplete(a)) throw new InvalidOperationException($"Future already completed with {value}, tried {a}");
  }

  public bool tryComplete(A a) {
    if (isCompleted) return false;
    value = a.some();
    var cbs = callbacks;
    callbacks = null;
    foreach (var cb in cbs) cb(a);
    return true;
  }

  public void onComplete(Act<A> f) {
    if (isCompleted) f(value.get); else callbacks.Add(f);
  }

  public ISubscription onCompleteCancellable(Act<A> f) {
    var sub = new Subscription(() => { });
    onComplete(a => { if (sub.isSubscribed) f(a); });
    return sub;
  }

  public Future<B> map<B>(Fn<A, B> f) => Future<B>.async(p => onComplete(a => p.complete(f(a))));
  public Future<B> flatMap<B>(Fn<A, Future<B>> f) => Future<B>.async(p => onComplete(a => f(a).onComplete(p.complete)));

  // Right with the value, or Left with the duration if that much time passed first.
  public Future<Either<Duration, A>> timeout(Duration d, TimeContext tc) =>
    Future<Either<Duration, A>>.async(p => {
      onComplete(a => p.tryComplete(Either<Duration, A>.Right(a)));
      if (!isCompleted) ASync.WithDelay(d.seconds, () => p.tryComplete(Either<Duration, A>.Left(d)), timeScale: tc.timeScale);
    });

  public IRxVal<Option<A>> toRxVal() => new RxVal<Option<A>>(value, set => onComplete(a => set(a.some())));
}

public static class Future {
  public static Future<A> async<A>(Act<Promise<A>> body) => Future<A>.async(body);
  public static Future<A> a<A>(Act<Promise<A>> body) => Future<A>.async(body);
  public static Future<A> successful<A>(A a) => Future<A>.async(p => p.complete(a));
  public static Future<A> unfulfilled<A>() => new Future<A>();
  public static Future<A> firstOf<A>(IEnumerable<Future<A>> futures) =>
    Future<A>.async(p => { foreach (var f in futures) f.onComplete(a => p.tryComplete(a)); });
}

public static class FutureExts {
  // The future inside, or one that never completes.
  public static Future<A> extract<A>(this Option<Future<A>> opt) => opt.getOrElse(Future.unfulfilled<A>);

  // The inner value once the future completes, `whileNotCompleted` before.
  public static IRxVal<A> toRxVal<A>(this Future<IRxVal<A>> f, A whileNotCompleted) =>
    RxValOps.flatMap(f.toRxVal(), opt => opt.fold(() => RxVal.cached(whileNotCompleted), rx => rx));
}

public struct Duration {
  public readonly int millis;
  public Duration(int millis) { this.millis = millis; }
  public float seconds => millis / 1000f;
  public override string ToString() => $"{millis}ms";
}

public static class DurationExts {
  public static Duration seconds(this int s) => new Duration(s * 1000);
  public static Duration second(this int s) => s.seconds();
  public static Duration seconds(this float s) => new Duration((int)Math.Round(s * 1000));
  public static Duration second(this float s) => s.seconds();
  public static Duration fromSeconds(this float s) => s.seconds();
  public static Duration toDuration(this TimeSpan ts) => new Duration((int)ts.TotalMilliseconds);
}

public enum TimeScale {
  // Scaled game time (Time.deltaTime).
  Game,
  // Real time: passes while the game is frozen.
  Realtime
}

public class TimeContext {
  public static readonly TimeContext realTime = new TimeContext(TimeScale.Realtime);
  public readonly TimeScale timeScale;
  public TimeContext(TimeScale timeScale) { this.timeScale = timeScale; }
}

static class TimeScaleExts {
  public static float now(this TimeScale ts) => ts == TimeScale.Realtime ? Time.realtimeSinceStartup : Time.time;
}

public static class WaitForFuture {
  // Waits until the future completes or `max` of real time passes.
  public static IEnumerator coroutineWait<A>(Future<A> f, Duration max) {
    var end = Time.realtimeSinceStartup + max.seconds;
    while (!f.isCompleted && Time.realtimeSinceStartup < end) yield return null;
  }
}

// Counts the fraction of a duration passed, from 0 to 1, once per frame.
public class CoroutineInterval : IEnumerable<CoroutineInterval.Percentage> {
  public struct Percentage { public float value; }
  readonly Duration duration;
  readonly TimeScale timeScale;
  public CoroutineInterval(Duration duration, TimeScale timeScale) { this.duration = duration; this.timeScale = timeScale; }
  public IEnumerator<Percentage> GetEnumerator() {
    var start = timeScale.now();
    var d = duration.seconds;
    for (var t = 0f; t < d; t = timeScale.now() - start)
      yield return new Percentage { value = t / d };
  }
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

namespace com.beltelor.TLPLib.Concurrent {
  // A running engine coroutine that can be stopped.
  public class Coroutine {
    readonly MonoBehaviour behaviour;
    readonly UnityEngine.Coroutine handle;
    bool finished;

    public Coroutine(MonoBehaviour behaviour, IEnumerator enumerator) {
      this.behaviour = behaviour;
      handle = behaviour.StartCoroutine(run(enumerator));
    }

    IEnumerator run(IEnumerator e) {
      while (!finished && e.MoveNext()) yield return e.Current;
      finished = true;
    }

    public void stop() {
      if (finished) return;
      finished = true;
      if (behaviour && handle != null) behaviour.StopCoroutine(handle);
    }
  }

  public class ASync {
    class Helper : MonoBehaviour { }
    static Helper helper;

    // The hidden object that runs the coroutines; made again if the engine destroyed it.
    static MonoBehaviour behaviour {
      get {
        if (!helper) {
          var go = new GameObject("ASync helper");
          Object.DontDestroyOnLoad(go);
          helper = go.AddComponent<Helper>();
        }
        return helper;
      }
    }

    public static Coroutine StartCoroutine(IEnumerator e) => new Coroutine(behaviour, e);

    static IEnumerator wait(float seconds, TimeScale ts) {
      var end = ts.now() + seconds;
      while (ts.now() < end) yield return null;
    }

    public static Coroutine WithDelay(float seconds, Action act, MonoBehaviour monoBehaviour = null, TimeScale timeScale = TimeScale.Game) {
      IEnumerator run() { yield return wait(seconds, timeScale); act(); }
      return new Coroutine(monoBehaviour ? monoBehaviour : behaviour, run());
    }

    public static Coroutine NextFrame(Action act) => NextFrame(behaviour, act);
    public static Coroutine NextFrame(MonoBehaviour behaviour, Action act) {
      IEnumerator run() { yield return null; act(); }
      return new Coroutine(behaviour, run());
    }

    // Runs `f` every frame, starting now, until it returns false.
    public static Coroutine EveryFrame(Fn<bool> f) => EveryFrame(behaviour, f);
    public static Coroutine EveryFrame(MonoBehaviour behaviour, Fn<bool> f) {
      IEnumerator run() { while (f()) yield return null; }
      return new Coroutine(behaviour, run());
    }

    // Runs `f` every `seconds` of game time, first after one period, until it returns false.
    public static Coroutine EveryXSeconds(float seconds, Fn<bool> f) => EveryXSeconds(seconds, behaviour, f);
    public static Coroutine EveryXSeconds(float seconds, MonoBehaviour behaviour, Fn<bool> f) {
      IEnumerator run() {
        do yield return wait(seconds, TimeScale.Game); while (f());
      }
      return new Coroutine(behaviour, run());
    }

    // Everything here runs on the one engine thread, so the action runs at once.
    public static void OnMainThread(Action act) => act();
  }
}
public class ASync : com.beltelor.TLPLib.Concurrent.ASync {}
