using UnityEngine;

namespace Assets.Code.UI {
  /// <summary>The game's logo prefab for the start screen.</summary>
  public class LogoUIBinding : MonoBehaviour { }
}
