// Stand-in for the maker's timing, stage reporting and local notifications: scopes are timed with a stopwatch, stages call back, notifications are logged (there is no OS to post them).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using com.beltelor.LORVARELGame.LocalNotifications;

public interface ITiming {
  void openScope(string name);
  void closeScope();
  void scopeIteration();
}

public class TimingData {
  public readonly string scope;
  public readonly Duration duration;
  public readonly int iterations;
  public TimingData(string scope, Duration duration, int iterations) {
    this.scope = scope;
    this.duration = duration;
    this.iterations = iterations;
  }
  public string durationStr => iterations == 0
    ? $"{duration.millis}ms" : $"{duration.millis}ms, {iterations} iterations";
}

public class Timing : ITiming {
  class Scope {
    public string name;
    public Stopwatch watch;
    public int iterations;
  }
  readonly Act<TimingData> onClose;
  readonly Stack<Scope> scopes = new Stack<Scope>();
  public Timing(Act<TimingData> onClose) { this.onClose = onClose; }
  public void openScope(string name) => scopes.Push(new Scope { name = name, watch = Stopwatch.StartNew() });
  public void scopeIteration() { if (scopes.Count > 0) scopes.Peek().iterations++; }
  public void closeScope() {
    var s = scopes.Pop();
    onClose(new TimingData(s.name, new Duration((int) s.watch.ElapsedMilliseconds), s.iterations));
  }
}

// Calls back when a stage starts and when it finishes.
public class StageReporting<A> {
  readonly Act<A> onStart, onFinish;
  public StageReporting(Act<A> onStart, Act<A> onFinish) {
    this.onStart = onStart;
    this.onFinish = onFinish;
  }
  public void start(A stage) => onStart(stage);
  public void finish(A stage) => onFinish(stage);
}

namespace com.beltelor.LORVARELGame.LocalNotifications {
  public class NotificationBasicParams {
    public readonly string title, text;
    public NotificationBasicParams(string title, string text) {
      this.title = title;
      this.text = text;
    }
    public override string ToString() => $"{title}: {text}";
  }

  public interface ILocalNotifications {
    void schedule(Duration fireIn, NotificationBasicParams notification);
    void cancelAll();
  }
}

// Logs each notification scheduled.
public class LocalNotifications : ILocalNotifications {
  public static ILocalNotifications createInstance() => new LocalNotifications();
  public void schedule(Duration fireIn, NotificationBasicParams notification) =>
    Log.d.info($"[{nameof(LocalNotifications)}] scheduled in {fireIn}: {notification}");
  public void cancelAll() {}
}
