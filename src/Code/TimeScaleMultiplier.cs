using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code {
  /// <summary>
  /// While active, multiplies Time.timeScale by its value (0 freezes physics and scaled time).
  /// Time.timeScale is always the product of the active ones, so once none is active it is 1.
  /// </summary>
  public class TimeScaleMultiplier {
    static readonly List<TimeScaleMultiplier> actives = new List<TimeScaleMultiplier>();
    static float applied = 1;
    readonly float multiplier;

    TimeScaleMultiplier(float multiplier) { this.multiplier = multiplier; }

    public static TimeScaleMultiplier a(float multiplier, bool active = false) =>
      new TimeScaleMultiplier(multiplier) { active = active };

    public bool active {
      set {
        // A time scale set elsewhere drops the multipliers that were active before it.
        if (Time.timeScale != applied) actives.Clear();
        actives.Remove(this);
        if (value) actives.Add(this);
        var scale = 1f;
        foreach (var m in actives) scale *= m.multiplier;
        Time.timeScale = applied = scale;
      }
    }
  }
}
