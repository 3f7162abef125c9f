using System.Collections.Generic;
using Assets.Code.Currency;
using UnityEngine;

namespace Assets.Code.Screens.Coins {
  /// <summary>The coins tab of the shop: one button per coin pack.</summary>
  public class BuyCoinsDialogBinding : MonoBehaviour {
    public List<BuyCoinsButton> buyCoinsButtons;
  }
}
