using UnityEngine;

namespace Assets.Code.Currency {
  /// <summary>The button that opens the surprise box offer.</summary>
  public class BuyBoxButton : MonoBehaviour { }
}
