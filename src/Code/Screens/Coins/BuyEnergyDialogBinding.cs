using UnityEngine;

namespace Assets.Code.Screens.Coins {
  /// <summary>The energy tab of the shop: refill by purchase or by watching an ad.</summary>
  public class BuyEnergyDialogBinding : MonoBehaviour {
    public TabButton buyRefill, watchVideo;
  }
}
