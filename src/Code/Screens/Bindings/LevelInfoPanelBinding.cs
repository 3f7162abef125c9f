/*
 * Fills the level info panel: Awake writes the fixed captions of rows one and four, and setLevel
 * writes the level name, the two level-specific captions and icons, and all four check marks from
 * the world model.
 */
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Functional;
using Assets.Code.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Bindings
{
    public class LevelInfoPanelBinding : MonoBehaviour, IMB_Awake
    {
        public Text levelName;

        public AchievementInfoBinding achievement1;
        public AchievementInfoBinding achievement2;
        public AchievementInfoBinding achievement3;
        public AchievementInfoBinding achievement4;


        public GameObject playButton;
        public GameObject closeButton;

        public void setLevel(LevelId levelId, WorldModel world)
        {
            // levelId is zero-based, so a value of 0 shows as Level 1.
            levelName.text = "Level " + (levelId.value + 1);

            WorldBinding.LevelAchievments achievmentTypes = world.binding.getAchievements(levelId);
            var achievmentsComplete = world.getCompletedAchievements(levelId);
            // Row one is level completion and row four a perfect run, so the level's own
            // achievement1 and achievement2 land in rows two and three, while the completion tuple
            // maps _1 to _4 straight onto rows one to four.
            achievement1.checkActive.SetActive(achievmentsComplete._1);
            achievement2.checkActive.SetActive(achievmentsComplete._2);
            achievement3.checkActive.SetActive(achievmentsComplete._3);
            achievement4.checkActive.SetActive(achievmentsComplete._4);

            achievement2.text.text = achievmentTypes.achievement1.description();
            achievement3.text.text = achievmentTypes.achievement2.description();

            achievement1.setIconLevelFinished();
            achievement2.setIconAchievement(achievmentTypes.achievement1.type);
            achievement3.setIconAchievement(achievmentTypes.achievement2.type);
            achievement4.setIconPerfect();
        }

        public void Awake()
        {
            achievement1.text.text = "Level Completed";
            //achievement2, achievement3 text is set above when we have world
            achievement4.text.text = "Perfect Run";
        }
    }
}
