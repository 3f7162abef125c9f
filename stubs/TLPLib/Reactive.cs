// Stand-in for the maker's reactive library: observables, subjects, reactive values (RxVal/RxRef) and their operators.
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IObserver<in A> {
  void push(A a);
}

public interface IObservable<out A> {
  ISubscription subscribe(IDisposableTracker tracker, Act<A> onEvent);
}

// A stream of events: delivers to its subscribers only what is pushed after they subscribed.
public class Observable<A> : IObservable<A> {
  readonly List<Subscriber> subscribers = new List<Subscriber>();
  readonly Fn<Act<A>, ISubscription> source;

  class Subscriber {
    public Act<A> f;
    public ISubscription sub;
  }

  public Observable() { }
  // Built over other streams: each subscriber subscribes to the source on its own.
  internal Observable(Fn<Act<A>, ISubscription> source) { this.source = source; }

  public virtual ISubscription subscribe(IDisposableTracker tracker, Act<A> onEvent) {
    ISubscription sub;
    if (source != null) sub = source(onEvent);
    else {
      var s = new Subscriber { f = onEvent };
      sub = s.sub = new Subscription(() => subscribers.Remove(s));
      subscribers.Add(s);
    }
    tracker.track(sub);
    return sub;
  }

  protected void submit(A a) {
    foreach (var s in subscribers.ToArray()) if (s.sub.isSubscribed) s.f(a);
  }
}

public class Subject<A> : Observable<A>, IObserver<A> {
  public void push(A a) => submit(a);
}

public static class Observable {
  static Observable<Unit> _everyFrame;
  // Pushes once per engine frame (Update).
  public static IObservable<Unit> everyFrame =>
    _everyFrame ??= new Observable<Unit>(f => {
      var c = ASync.EveryFrame(() => { f(F.unit); return true; });
      return new Subscription(c.stop);
    });
}

public interface IRxVal<out A> : IObservable<A> {
  A value { get; }
}

public interface IRxRef<A> : IRxVal<A> {
  new A value { get; set; }
}

// A value that can be observed: a subscriber gets the current value at once, then every change.
public class RxVal<A> : Observable<A>, IRxVal<A> {
  protected A current;

  protected RxVal(A initial) { current = initial; }
  // Derived value: `wire` is given the setter and subscribes it to the sources, once.
  internal RxVal(A initial, Act<Act<A>> wire) : this(initial) { wire(set); }

  public A value => current;

  protected void set(A a) {
    if (EqualityComparer<A>.Default.Equals(current, a)) return;
    current = a;
    submit(a);
  }

  public override ISubscription subscribe(IDisposableTracker tracker, Act<A> onEvent) {
    var sub = base.subscribe(tracker, onEvent);
    if (sub.isSubscribed) onEvent(current);
    return sub;
  }
}

public static class RxVal {
  public static IRxVal<A> cached<A>(A value) => new RxVal<A>(value, _ => { });
}

public class RxRef<A> : RxVal<A>, IRxRef<A> {
  public RxRef(A initial = default) : base(initial) { }
  public new virtual A value { get => current; set => set(value); }
}

public static class RxRef {
  public static IRxRef<A> a<A>(A value) => new RxRef<A>(value);
}

public static class ObservableOps {
  static readonly IDisposableTracker none = NeverDisposeDisposableTracker.instance;

  // Ends when the GameObject is destroyed (the engine sends no OnDestroy to an object never active,
  // so an event reaching a destroyed object also ends it).
  public static ISubscription subscribe<A>(this IObservable<A> o, GameObject tracker, Act<A> onEvent) {
    ISubscription sub = null;
    sub = o.subscribe(tracker.asDisposableTracker(), a => { if (tracker) onEvent(a); else sub?.unsubscribe(); });
    return sub;
  }

  // Ends the subscription held in `sub` and keeps the new one there instead.
  public static ISubscription subscribeLast<A>(this IObservable<A> o, ref IDisposable sub, Act<A> onEvent) {
    sub.Dispose();
    var s = o.subscribe(none, onEvent);
    sub = s;
    return s;
  }

  public static ISubscription subscribeForOneEvent<A>(this IObservable<A> o, IDisposableTracker tracker, Act<A> onEvent) {
    ISubscription sub = null;
    var done = false;
    sub = o.subscribe(tracker, a => {
      if (done) return;
      done = true;
      sub?.unsubscribe();
      onEvent(a);
    });
    if (done) sub.unsubscribe();
    return sub;
  }

  public static IObservable<B> map<A, B>(this IObservable<A> o, Fn<A, B> f) =>
    new Observable<B>(push => o.subscribe(none, a => push(f(a))));

  public static IObservable<A> filter<A>(this IObservable<A> o, Fn<A, bool> p) =>
    new Observable<A>(push => o.subscribe(none, a => { if (p(a)) push(a); }));

  public static IObservable<A> join<A>(this IObservable<A> o, IObservable<A> other) => joinAll(new[] { o, other });

  public static IObservable<Unit> joinDiscard<A, B>(this IObservable<A> o, IObservable<B> other) =>
    joinAll(new[] { o.map(_ => F.unit), other.map(_ => F.unit) });

  public static IObservable<A> joinAll<A>(this IEnumerable<IObservable<A>> os) {
    var list = new List<IObservable<A>>(os);
    return new Observable<A>(push => {
      var subs = list.ConvertAll(o => o.subscribe(none, push));
      return new Subscription(() => { foreach (var s in subs) s.unsubscribe(); });
    });
  }

  // Lets an event through only when `d` of game time has passed since the last one let through.
  public static IObservable<A> onceEvery<A>(this IObservable<A> o, Duration d) =>
    new Observable<A>(push => {
      var last = float.NegativeInfinity;
      return o.subscribe(none, a => {
        if (Time.time - last < d.seconds) return;
        last = Time.time;
        push(a);
      });
    });

  // Pairs of (previous, new) value on each change; the current value is not delivered.
  public static IObservable<Tpl<A, A>> changes<A>(this IRxVal<A> rx) =>
    new Observable<Tpl<A, A>>(push => {
      var first = true;
      var last = default(A);
      return rx.subscribe(none, a => {
        if (first) { first = false; last = a; return; }
        var prev = last;
        last = a;
        push(F.t(prev, a));
      });
    });

  // Latest values of both, once each has a value.
  public static IObservable<Tpl<A, B>> zip<A, B>(this IObservable<A> a, IObservable<B> b) =>
    new Observable<Tpl<A, B>>(push => {
      Option<A> la = Option<A>.None;
      Option<B> lb = Option<B>.None;
      var sa = a.subscribe(none, v => { la = v.some(); if (lb.isSome) push(F.t(v, lb.get)); });
      var sb = b.subscribe(none, v => { lb = v.some(); if (la.isSome) push(F.t(la.get, v)); });
      return new Subscription(() => { sa.unsubscribe(); sb.unsubscribe(); });
    });

  public static IRxVal<R> zip<A, B, R>(this IRxVal<A> a, IRxVal<B> b, Fn<A, B, R> f) =>
    new RxVal<R>(f(a.value, b.value), set => {
      a.subscribe(none, _ => set(f(a.value, b.value)));
      b.subscribe(none, _ => set(f(a.value, b.value)));
    });

  public static IRxVal<R> zip<A, B, C, R>(this IRxVal<A> a, IRxVal<B> b, IRxVal<C> c, Fn<A, B, C, R> f) =>
    new RxVal<R>(f(a.value, b.value, c.value), set => {
      Action upd = () => set(f(a.value, b.value, c.value));
      a.subscribe(none, _ => upd());
      b.subscribe(none, _ => upd());
      c.subscribe(none, _ => upd());
    });
}

public static class RxValOps {
  static readonly IDisposableTracker none = NeverDisposeDisposableTracker.instance;

  public static IRxVal<B> map<A, B>(this IRxVal<A> rx, Fn<A, B> f) =>
    new RxVal<B>(f(rx.value), set => rx.subscribe(none, a => set(f(a))));

  // Follows the value of the inner reactive value chosen by the latest outer value.
  public static IRxVal<B> flatMap<A, B>(this IRxVal<A> rx, Fn<A, IRxVal<B>> f) {
    var first = f(rx.value);
    return new RxVal<B>(first.value, set => {
      ISubscription inner = null;
      rx.subscribe(none, a => {
        inner?.unsubscribe();
        inner = (inner == null ? first : f(a)).subscribe(none, set);
      });
    });
  }
}
