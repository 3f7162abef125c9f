// Stand-in for the maker's dispose library: subscriptions and trackers that end them (a GameObject ends its own when destroyed).
using System;
using System.Collections.Generic;
using UnityEngine;

public interface ISubscription : IDisposable {
  bool isSubscribed { get; }
  void unsubscribe();
}

public class Subscription : ISubscription {
  public static readonly ISubscription empty = new Subscription(() => { });
  Action onUnsubscribe;
  public Subscription(Action onUnsubscribe) { this.onUnsubscribe = onUnsubscribe; }
  public bool isSubscribed => onUnsubscribe != null;
  public void unsubscribe() {
    var a = onUnsubscribe;
    onUnsubscribe = null;
    a?.Invoke();
  }
  public void Dispose() => unsubscribe();
}

public interface IDisposableTracker {
  void track(IDisposable a, string name = null);
}

// Holds what it tracks until Dispose() ends them all.
public class DisposableTracker : IDisposableTracker, IDisposable {
  readonly List<IDisposable> list = new List<IDisposable>();
  public void track(IDisposable a, string name = null) => list.Add(a);
  public void Dispose() {
    var copy = list.ToArray();
    list.Clear();
    foreach (var a in copy) a.Dispose();
  }
}

// Tracks nothing: what it is given lives until it is ended by hand.
public class NeverDisposeDisposableTracker : IDisposableTracker {
  public static readonly NeverDisposeDisposableTracker instance = new NeverDisposeDisposableTracker();
  public void track(IDisposable a, string name = null) { }
}

namespace com.tinylabproductions.TLPLib.dispose {
  public class NoOpDisposableTracker : NeverDisposeDisposableTracker {
    public static new readonly NoOpDisposableTracker instance = new NoOpDisposableTracker();
  }
}
public class NoOpDisposableTracker : com.tinylabproductions.TLPLib.dispose.NoOpDisposableTracker {}

// Ends what it tracks when its GameObject is destroyed.
public class GameObjectDisposeTracker : MonoBehaviour, IDisposableTracker {
  readonly DisposableTracker tracker = new DisposableTracker();
  bool destroyed;
  public void track(IDisposable a, string name = null) {
    if (destroyed || !this) a.Dispose(); else tracker.track(a, name);
  }
  public void OnDestroy() { destroyed = true; tracker.Dispose(); }
}

public static class DisposableTrackerExts {
  public static IDisposableTracker asDisposableTracker(this GameObject go) {
    if (!go) return DestroyedTracker.instance;
    return go.EnsureComponent<GameObjectDisposeTracker>();
  }

  class DestroyedTracker : IDisposableTracker {
    public static readonly DestroyedTracker instance = new DestroyedTracker();
    public void track(IDisposable a, string name = null) => a.Dispose();
  }
}
