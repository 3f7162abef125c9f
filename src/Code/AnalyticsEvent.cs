// Base of the AE_* analytics events: one list of named values gives the event's Firebase params.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Models;

namespace Assets.Code {
  public abstract class AnalyticsEvent : IFirebaseEvent {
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

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() {
      var d = FirebaseEvent.createEmptyParams();
      foreach (var (k, v) in pars)
        d[k] = v is int || v is uint || v is long ? Convert.ToInt64(v)
          : v is float || v is double ? Convert.ToDouble(v) : v.ToString().firebaseParam();
      return d;
    }
  }
}
