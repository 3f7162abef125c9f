/*
 * Dirties the screen when the car splashes into mud. init merges the splash streams of every
 * WaterFloatSimple under the car and keeps those tagged "mud". It lets at most one through per
 * second, and each spawns random dirt prefabs.
 */
using System.Linq;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.GamePlugins {
  public class ScreenDirt : BaseGamePlugin {
    public float forceThreshold = 1f;
    public GameObject[] dirtPrefabs;

    public override void init(WorldBinding world, Screens.PlayScreen playScreen, BaseCar car) {
      car.GetComponentsInChildren<WaterFloatSimple>()
      .Select(c => c.splash).ToArray().joinAll()
      .filter(t => t.CompareTag("mud"))
      .onceEvery(1.second())
      .subscribe(gameObject, _ => spawn());
    }

    void spawn() {
      // Loops over what random() yields, so nothing spawns when it yields nothing.
      foreach (var prefab in dirtPrefabs.random()) Instantiate(prefab);
    }
  }
}
