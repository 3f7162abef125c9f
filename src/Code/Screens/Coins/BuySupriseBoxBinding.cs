using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Coins {
  /// <summary>The surprise box popup; delayStuff appears once the box has flown in.</summary>
  public class BuySupriseBoxBinding : MonoBehaviour {
    public GameObject delayStuff, boxGameObject;
    public UIClickForwarder buyBoxButton, closeButton;
    public Text boxPriceText;
  }
}
