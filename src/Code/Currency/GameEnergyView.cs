/*
 * Shows fuel as current over maximum, e.g. 3/5, rewriting the text each time the fuel value
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Currency {
  /// <summary>The fuel counter: "fuel/max".</summary>
  public class GameEnergyView : MonoBehaviour {
    [SerializeField] Text text;

    public GameEnergyView init(IRxVal<int> currentFuel, int maxFuel) {
      currentFuel.subscribe(gameObject, f => text.text = $"{f}/{maxFuel}");
      return this;
    }
  }
}
