// The game's own base of its AE_* analytics events: one list of named values gives the GA, Firebase and Flurry forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Models;

namespace Assets.Code {
  public abstract class AnalyticsEvent : IFirebaseEvent, IFlurryEvent {
    public string eventName { get; }
    readonly (string key, object value)[] pars;

    // Option values are unwrapped; None and null values are left out.
    protected AnalyticsEvent(string eventName, params (string, object)[] pars) {
      this.eventName = eventName;
      this.pars = pars
        .Select(p => (p.Item1, p.Item2 is IEnumerable e && !(p.Item2 is string) ? e.Cast<object>().FirstOrDefault() : p.Item2))
        .Where(p => p.Item2 != null).ToArray();
    }

    protected static string highest(HighestWorldLevelUnlocked h) => $"{h.world.worldNr}-{h.level.value + 1}";

    static string str(object o) => o is float f ? f.ToString("0.##") : o.ToString();

    // GA takes the first two values as its action and label.
    public GAEvent toGA() =>
      new GAEvent(eventName, pars.Length > 0 ? str(pars[0].value) : null, pars.Length > 1 ? str(pars[1].value) : null);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() {
      var d = FirebaseEvent.createEmptyParams();
      foreach (var (k, v) in pars)
        d[k] = v is int || v is uint || v is long ? Convert.ToInt64(v)
          : v is float || v is double ? Convert.ToDouble(v) : str(v).firebaseParam();
      return d;
    }

    public IDictionary<string, string> flurryParams() {
      var d = FlurryEvent.createEmptyParams();
      foreach (var (k, v) in pars) d[k] = str(v);
      return d;
    }
  }
}
