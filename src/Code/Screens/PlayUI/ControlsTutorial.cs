using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.PlayUI {
  /// <summary>The controls help shown over a race; boost is the part about the boost button.</summary>
  public class ControlsTutorial : MonoBehaviour {
    public GameObject boost;
    public Button button;
  }
}
