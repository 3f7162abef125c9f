using UnityEngine;

namespace Assets.Code {
  /// <summary>On a car prefab: the stars its world needs before the car unlocks.</summary>
  public class CarUnlockCondition : MonoBehaviour {
    public int starCount;
  }
}
