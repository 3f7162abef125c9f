using UnityEngine;

namespace Assets.Code.Screens {
  /// <summary>The "more games" bubble that floats over a screen; it is cloned per screen and destroyed on leaving it.</summary>
  public class FloatingBubble : MonoBehaviour { }
}
