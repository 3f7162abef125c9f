// Helper: reports AE_FirstRace steps only around the very first race since install, each once.
using System.Collections.Generic;

namespace Assets.Code {
  public static class AE_FirstRaceExts {
    // Steps already reported; a new boot (a new DrasatorPrefs instance) starts afresh.
    static readonly HashSet<AE_FirstRace.Action> sent = new HashSet<AE_FirstRace.Action>();
    static DrasatorPrefs sentFor;

    // A step counts until a second race starts; with inRace only once the first race has started.
    public static void report(this LORVARELAnalytics analytics, AE_FirstRace.Action action, bool inRace = false) {
      var prefs = DrasatorPrefs.instance;
      if (sentFor != prefs) { sentFor = prefs; sent.Clear(); }
      var races = prefs.racesSinceInstallation;
      if ((inRace ? races == 1 : races <= 1) && sent.Add(action)) analytics.report(new AE_FirstRace(action));
    }
  }
}
