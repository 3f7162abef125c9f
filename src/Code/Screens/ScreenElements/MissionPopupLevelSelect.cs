using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.ScreenElements {
  /// <summary>The current mission's text on the level select screen.</summary>
  public class MissionPopupLevelSelect : MonoBehaviour {
    [SerializeField] Text description;

    public void initInfo(string description) => this.description.text = description;
  }
}
