using UnityEngine;

namespace Assets.Code {
  /// <summary>A hidden object in a level; a FindObject mission names its objectId.</summary>
  public class AchievementStar : MonoBehaviour {
    public int objectId;
  }
}
