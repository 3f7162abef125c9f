// The player at the device: boots the game on the host's scenes, steps frames, touches and keys; prints what shows up.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Init;
using Assets.Code.Screens;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Screen = Assets.Code.Screens.Screen;

namespace Host {
  public class GameHost {
    const float Frame = 1f / 60;
    // Where the host prints what the player sees (screen changes, dialogs, loader texts).
    public Action<string> output = Console.WriteLine;
    public Screen screen => ScreensInitPart.currentScreenOpt.fold((Screen) null, s => s ? s : null);
    // Live dialogs and gates: the popups over the screens.
    public IEnumerable<GameObject> popups =>
      objects<DialogBinding>().Select(d => d.gameObject).Concat(objects<ConsentAndAgeGate>().Select(g => g.gameObject))
        .Concat(objects<GDPRConsentBinding>().Select(g => g.gameObject));
    public bool quit => Application.quitRequested;

    public void boot(string prefsFile) {
      lastLoading = lastScreen = null;
      shown.Clear();
      quitShown = false;
      Engine.reset();
      PlayerPrefs.useFile(prefsFile);
      Scenes.register();
      SceneManager.LoadScene("Loader");
      settle();
    }

    // Game time passes: seconds of frames.
    public void wait(float seconds) { for (var t = 0f; t < seconds - 1e-4f; t += Frame) step(); }
    public void step() {
      Engine.step(Frame);
      watch();
    }
    // A touch or key takes Reaction game time to show its effect (a dialog slides out in 0.25 s), and longer while the
    // game is loading by itself (loader or loading screen up, no question asked).
    public const float Reaction = 0.3f;
    void settle() {
      wait(Reaction);
      for (var t = 0f; busy && t < 60; t += Frame) step();
    }
    bool busy => !quit && (any<Loader>() && !popups.Any() || any<LoadingScreen>());
    static bool any<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    static IEnumerable<T> objects<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    public void click(string name) {
      var go = find(name);
      if (!go) { output($"nothing to click: {name}"); return; }
      Engine.click(go);
      watch();
      settle();
    }
    public void key(string name) { Input.pressKey(Enum.Parse<KeyCode>(name, true)); settle(); }
    // A key, or else a button: pressed down, and up after the time.
    public void hold(string name, float seconds) {
      if (!Enum.TryParse<KeyCode>(name, true, out var k)) { holdButton(name, seconds); return; }
      Input.holdKey(k, true);
      wait(seconds);
      Input.holdKey(k, false);
      settle();
    }
    void holdButton(string name, float seconds) {
      var go = find(name);
      if (!go) { output($"nothing to hold: {name}"); return; }
      var ev = new PointerEventData(EventSystem.current) { pointerPress = go };
      ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, ev, (h, e) => h.OnPointerDown((PointerEventData) e));
      wait(seconds);
      ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(go, ev, (h, e) => h.OnPointerUp((PointerEventData) e));
      settle();
    }
    // The phone sends the app to the background and, after the time, back.
    public void background(float seconds) {
      Engine.applicationPause(true);
      wait(seconds);
      Engine.applicationPause(false);
      settle();
    }
    public void type(string name, string text) {
      var field = find(name)?.GetComponent<InputField>();
      if (!field) { output($"no input field: {name}"); return; }
      field.text = text;
      watch();
      settle();
    }
    // The debug console of debug builds: its entries as GROUP/LABEL, or what the entry of that name answers when run.
    public string console(string entry = null) {
      var all = DConsole.instance.show();
      if (entry == null) return string.Join("\n", all.Select(e => $"console: {e._1}/{e._2}"));
      var i = entry.IndexOf('/');
      var r = i < 0 ? Option<string>.None : DConsole.instance.run(entry[..i], entry[(i + 1)..]);
      watch();
      settle();
      return r.fold($"no console entry: {entry}", a => $"console: {entry} -> {a}");
    }

    // In a popup first, then on the screen, then anywhere: a button of that name, or of that "parent/name", or that says so (see look); else any object of that name.
    // A dialog's overlay keeps touches off what is behind it.
    public GameObject find(string name) {
      var modal = objects<DialogBinding>().Any(d => d.overlay && d.overlay.gameObject.activeInHierarchy);
      var roots = popups.Reverse().Concat(screen && !modal ? new[] { screen.gameObject } : new GameObject[0]);
      var all = roots.SelectMany(under).Concat(modal ? new GameObject[0] : objects<Transform>().Select(t => t.gameObject)).ToList();
      // Also as look shows it: NAME "LABEL".
      return all.FirstOrDefault(g => clickable(g) && (named(g, name) || twinName(g) == name || $"{nameOf(g)} \"{twinName(g)}\"" == name))
        ?? all.FirstOrDefault(g => named(g, name));
    }
    static bool named(GameObject g, string name) => g.name == name || g.name == name + "(Clone)";
    static string nameOf(GameObject g) => g.name.Replace("(Clone)", "");

    // --- what the player sees
    static bool clickable(GameObject g) => g.GetComponents<Component>().Any(c => c is IPointerClickHandler || c is IPointerDownHandler);
    // What a button says: its texts.
    static string said(GameObject g) {
      var t = string.Join(" ", g.GetComponentsInChildren<Text>().Where(t => t.enabled && t.text != "").Select(t => t.text.Replace("\n", " ")).Distinct());
      return t == "" ? null : t;
    }
    // What tells a button from its twins (buttons of its name): what it says, or says beside it, or its parent's name.
    static string twinName(GameObject g) {
      var p = g.transform.parent;
      return said(g) ?? (p && p.GetComponentsInChildren<Transform>().Count(t => clickable(t.gameObject)) == 1 ? said(p.gameObject) : null)
        ?? (p ? nameOf(p.gameObject) + "/" : "") + nameOf(g);
    }
    // A button as look shows it; one that has twins shows its twin name: click by either.
    static string control(GameObject g, bool twin) {
      var t = g.GetComponent<Toggle>();
      var n = nameOf(g);
      var l = twin ? twinName(g) : said(g);
      if (l != null && l != n) n = l.EndsWith("/" + n) ? l : $"{n} \"{l}\"";
      return t ? $"[{n}: {(t.isOn ? "on" : "off")}]" : $"[{n}]";
    }
    static IEnumerable<GameObject> under(GameObject root) => root.GetComponentsInChildren<Transform>().Select(t => t.gameObject);
    // A text scaled to nothing (a star not grown yet) is not seen.
    static string texts(IEnumerable<GameObject> gs) => string.Join(" | ", gs.SelectMany(g => g.GetComponents<Text>())
      .Where(t => t.enabled && t.text != "" && t.transform.lossyScale.x != 0).Select(t => t.text.Replace("\n", " ")));
    static string controls(IEnumerable<GameObject> gs) {
      var cs = gs.Where(clickable).ToList();
      return string.Join(" ", cs.Select(g => control(g, cs.Count(c => nameOf(c) == nameOf(g)) > 1))
        .Concat(gs.Where(g => g.GetComponent<InputField>()).Select(g => $"[{nameOf(g)}: type text]")));
    }

    string describe(GameObject popup) {
      var d = popup.GetComponent<DialogBinding>();
      var gs = under(popup).ToList();
      if (d) return $"dialog: {d.text.text.Replace("\n", " ")} {controls(gs)}";
      return $"gate: {texts(gs)} {controls(gs)}";
    }

    public string look() {
      var lines = new List<string>();
      if (loaderShown) lines.Add(loading);
      var s = screen;
      if (s) {
        var gs = under(s.gameObject).ToList();
        lines.Add($"screen: {s.analyticsScreenName}");
        lines.Add($"  buttons: {controls(gs)}");
        lines.Add($"  texts: {texts(gs)}");
        // In a race the player sees the car: where it is and how fast it goes; and where the race camera is.
        foreach (var car in PlayScreen.carInstance) if (s is PlayScreen play && car) {
          lines.Add($"  car: x {car.body.position.x:0.0} y {car.body.position.y:0.0}, speed {car.body.velocity.magnitude:0.0}");
          var c = play.camera.transform.position;
          lines.Add($"  camera: x {c.x:0.0} y {c.y:0.0} z {c.z:0.0}");
        }
      }
      var ps = popups.ToList();
      var others = objects<Transform>().Select(t => t.gameObject)
        .Where(g => !g.GetComponentInParent<Screen>() && !ps.Any(p => g.transform.IsChildOf(p.transform))).ToList();
      if (s) lines.Add($"  around: {controls(others)} {texts(others)}");
      lines.AddRange(ps.Select(describe));
      return string.Join("\n", lines);
    }
    static bool loaderShown => Scenes.loaderSlider && Scenes.loaderSlider.gameObject.activeInHierarchy;
    string loading => $"loading: {Mathf.RoundToInt(Scenes.loaderSlider.value * 100)}% {Scenes.loaderStatus.text}";

    // --- watchers: every screen change, every popup that opens, the loader's progress
    string lastLoading, lastScreen;
    readonly HashSet<GameObject> shown = new HashSet<GameObject>();
    bool quitShown;
    void watch() {
      if (loaderShown && loading != lastLoading)
        output(lastLoading = loading);
      var s = screen;
      var name = s ? s.analyticsScreenName : null;
      if (name != null && name != lastScreen) output($"screen: {name}");
      lastScreen = name;
      var ps = popups.ToList();
      foreach (var p in ps) if (shown.Add(p)) output(describe(p));
      shown.IntersectWith(ps);
      if (quit && !quitShown) { quitShown = true; output("the game quit (Application.Quit)"); }
    }
  }
}
