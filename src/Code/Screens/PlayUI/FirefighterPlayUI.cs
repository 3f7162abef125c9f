/*
 * Wires the firefighter play screen's buttons to a car. The water button is shown only when the
 * car has a FirefighterCannon in its children, and it turns that cannon on while held and off on
 * release. The monkey button spawns a random monkey prefab offset from the car body, and checks
 * targeting on that cannon or on one added to the body. A per-frame poll raises monkeyOn or
 * monkeyOff when that cannon's activeTarget changes.
 */
using Assets.Code.Firefighters;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Screens.PlayUI {
  public class FirefighterPlayUI : StandardPlayUI {
    public GameObject[] monkeys;
    public Vector3 mokeySpawnOffset;
    
    public UIClickForwarder monkey;
    public UIClickForwarder water;

    public UnityEvent monkeyOn;
    public UnityEvent monkeyOff;

    public float monkeySpawnDelay = 1f;
    private float lastSpawnTime = -1;
    
    public void init(BaseCar car) {
      var cannon = car.GetComponentInChildren<FirefighterCannon>().opt();
      water.gameObject.SetActive(cannon.isSome);
      
      // Runs at most once, and only when a cannon was found.
      foreach (var c in cannon) {
        c.init(car.body, true);

        var downUpForwarder = water.gameObject.EnsureComponent<UIDownUpForwarder>();
        downUpForwarder.onUp.subscribe(gameObject, _ => { c.enableCannon(false); });
        downUpForwarder.onDown.subscribe(gameObject, _ => { c.enableCannon(true); });
      }

      var cannonForMonkey = cannon.getOrElse(() => {
        var manualCannon = car.body.gameObject.EnsureComponent<FirefighterCannon>();
        manualCannon.init(car.body, false);
        return manualCannon;
      });
      
      monkey.onClick.subscribe(gameObject, _ => {
        if (!cannonForMonkey.activeTarget) return;
        // With monkeySpawnDelay 1 and a spawn at 5.0, a click at 5.4 is ignored and one at 6.0
        // spawns.
        if (Time.time < lastSpawnTime + monkeySpawnDelay) return;
        lastSpawnTime = Time.time;

        var position = car.body.transform.position + mokeySpawnOffset;
        Instantiate(monkeys.random().get, position, Quaternion.identity);
      });
      
      ASync.EveryFrame(this, () => {
        setMonkeyActive(cannonForMonkey.activeTarget);
        return true;
      });
    }

    /// <summary>
    /// Starting at true means a car with no target at first raises monkeyOff on the first poll,
    /// while monkeyOn waits for a change.
    /// </summary>
    private bool previousActive = true;

    private void setMonkeyActive(bool active) {
      if (active == previousActive) return;
      previousActive = active;

      if (active) {
        monkeyOn.Invoke();
      } else {
        monkeyOff.Invoke();
      }
    }
  }
}
