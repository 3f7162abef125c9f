using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Currency {
  /// <summary>A coin pack's button in the shop: how many coins and for what price.</summary>
  public class BuyCoinsButton : MonoBehaviour {
    public Text coins, price;
  }
}
