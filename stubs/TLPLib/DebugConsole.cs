// Stand-in for the maker's debug console (DConsole): no UI; show() runs the onShow handlers and lists the entries, run(group, label) runs one.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class DConsole {
  static DConsole _instance;
  // Marks the engine session the console belongs to; a reset engine gets a fresh console.
  static GameObject session;

  public static DConsole instance {
    get {
      if (_instance == null || !session) {
        _instance = new DConsole();
        session = new GameObject("DConsole");
        Object.DontDestroyOnLoad(session);
      }
      return _instance;
    }
  }

  public event Act<DConsole> onShow;
  class Entry { public string group, label; public Fn<string> run; }
  readonly List<Entry> entries = new List<Entry>();

  // Hook for hosts and tests: runs the onShow handlers and lists the (group, label) of every entry.
  public List<Tpl<string, string>> show() {
    entries.Clear();
    onShow?.Invoke(this);
    return entries.ConvertAll(e => F.t(e.group, e.label));
  }

  // Hook for hosts and tests: runs the entry registered last under that group and label, and gives
  // its result as text; None if there is no such entry (call show() first). An entry that throws is
  // logged, as a failing button is, and answers its exception's message.
  public Option<string> run(string group, string label) {
    var e = entries.FindLast(t => t.group == group && t.label == label);
    if (e == null) return Option<string>.None;
    try { return e.run().some(); }
    catch (Exception ex) { Debug.LogException(ex); return ex.Message.some(); }
  }

  public DConsoleRegistrar registrarFor(string group) => new DConsoleRegistrar(this, group);

  internal void add(string group, string label, Fn<string> run) => entries.Add(new Entry { group = group, label = label, run = run });
}

public class DConsoleRegistrar {
  readonly DConsole console;
  readonly string group;
  internal DConsoleRegistrar(DConsole console, string group) { this.console = console; this.group = group; }

  public void register(string name, Action run) => console.add(group, name, () => { run(); return ""; });
  public void register<A>(string name, Fn<A> run) => console.add(group, name, () => $"{run()}");

  public void registerToggle(string name, IRxRef<bool> rx) =>
    console.add(group, name, () => $"{rx.value = !rx.value}");

  public void registerNumeric<A>(string name, IRxRef<A> rx, Numeric<A> n, A step) {
    console.add(group, $"{name}: +{step}", () => $"{rx.value = n.add(rx.value, step)}");
    console.add(group, $"{name}: -{step}", () => $"{rx.value = n.subtract(rx.value, step)}");
  }
}

public interface Numeric<A> {
  A add(A a1, A a2);
  A subtract(A a1, A a2);
}

public static class Numeric {
  public static readonly Numeric<int> integer = new Int();
  class Int : Numeric<int> {
    public int add(int a1, int a2) => a1 + a2;
    public int subtract(int a1, int a2) => a1 - a2;
  }
}
