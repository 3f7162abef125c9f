// Icon pack of the level achievements.
using UnityEngine;

namespace Assets.Code.Advanced {
  /// <summary>
  /// Lets the editor create this pack as an asset from the Build/Achievement icons menu. The six
  /// sprites are set on that asset.
  /// </summary>
  [CreateAssetMenu(menuName = "Build/Achievement icons")]
  public class AchievementIcons : ScriptableObject {
    public Sprite time, star, backflips, frontflips, levelFinished, perfect;

    public Sprite iconByType(WorldBinding.AchievementType type) {
      switch (type) {
        case WorldBinding.AchievementType.TIME: return time;
        case WorldBinding.AchievementType.STAR: return star;
        case WorldBinding.AchievementType.BACKFLIPS: return backflips;
        // Every type other than TIME, STAR and BACKFLIPS reaches this branch and gets the
        // frontflips sprite.
        default: return frontflips;
      }
    }
  }
}
