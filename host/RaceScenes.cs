// The engine's part for the race's scene data: level 3's track (a Drasator event, a gap) and the boosts' prefab values.
using System;
using Assets.Code;
using Assets.Code.Cars;
using Assets.Code.Endless;
using Assets.Code.Screens.PlayUI;
using UnityEngine;
using static UnityEngine.SceneBuilding;

namespace Host {
  public static partial class Scenes {
    // Level 3: a wall that only the Drasator's punch (a Drasator event, in reach just before it) takes away, then a
    // 40-unit gap: a car falls in, below the death line, and a revive puts it on the far part.
    static EndlessPartBinding[] wallAndGap(Func<string, Transform, float, int, EndlessPartBinding> part, Transform root) {
      var parts = new[] { part("part3a", root, 0, 3), part("part3b", root, 80, 3) };
      var wall = box("wall", parts[0].transform, 25, 2, 1, 4);
      var e = box("punch spot", parts[0].transform, 19, 1, 10, 4, true).AddComponent<DrasatorEvent>();
      e.kind = DrasatorEvent.Kind.PUNCH;
      e.drasatorTarget = wall.transform;
      e.removeOnDone = new[] { wall };
      e.forcer = add<DrasatorEventForcer>("forcer", e.transform); // the race waits for the press
      return parts;
    }

    // What the play UI prefab holds for the boosts: the turbo's speed (the car's, faster), and each boost's times.
    static DrasatorPlayUI boostData(DrasatorPlayUI ui, Car car) {
      var turbo = new RCPlayUI.CarSpeedParameters(car);
      set(turbo, "maxSpeed", car.maxSpeed * 1.5f);
      set(turbo, "forceRight", car.forceRight * 2);
      set(ui, "turboParameters", turbo);
      foreach (var (f, v) in new[] { ("turboDuration", 2f), ("breakDuration", 1f), ("jumpSpeedReduction", 2f), ("timeShiftRecordDuration", 1.5f),
        ("timeShiftReverseDuration", 1f), ("rocketDuration", 1.5f), ("rocketSpeed", 25f) }) set(ui, f, v);
      return ui;
    }
  }
}
