using UnityEngine;

namespace Assets.Code.Screens.Coins {
  /// <summary>A tab or option button of the shop; selected shows its highlight.</summary>
  public class TabButton : MonoBehaviour {
    public UIClickForwarder clickForwarder;
    [SerializeField] GameObject selectedGO;

    public bool selected { set => selectedGO.SetActive(value); }
  }
}
