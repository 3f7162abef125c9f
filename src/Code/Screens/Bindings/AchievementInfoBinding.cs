/*
 * Holds the UI references for one achievement row and picks its icon sprite from a shared icon
 * pack, either by achievement type or as the fixed level-finished or perfect sprite; the subclass
 * adds a marker for achievements earned before.
 */
using UnityEngine;
using UnityEngine.UI;
using com.beltelor.TLPLib.Extensions;
using UnityEngine.Serialization;

namespace Assets.Code.Screens.Bindings
{
    public class AchievementInfoBinding : MonoBehaviour
    {
        public Text text;

        /// <summary>
        /// Keeps values that were saved under the old field name star.
        /// </summary>
        [FormerlySerializedAs("star")]
        public GameObject checkActive;

        public Image icon;
        public Advanced.AchievementIcons iconPack;

        public void setIconAchievement(WorldBinding.AchievementType type)
        {
            icon.sprite = iconPack.iconByType(type);
        }

        public void setIconLevelFinished()
        {
            icon.sprite = iconPack.levelFinished;
        }

        public void setIconPerfect()
        {
            icon.sprite = iconPack.perfect;
        }
    }

    public class AchievementInfoEndLevelBinding : AchievementInfoBinding
    {
        public GameObject checkGotPreviously;
    }


}
