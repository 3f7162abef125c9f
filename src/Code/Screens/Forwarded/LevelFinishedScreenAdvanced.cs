/*
 * Shows the end-of-level results for a level with an advanced result: stars, achievement
 * checkmarks, run time against best time, and a new-record badge. refresh first lets the base
 * class hide the buttons and pick the won or lost view. It then gives each newly earned star, and
 * then the record badge, its own 0.4 s slot, counted in the shared starDelay field. On a win, the
 * buttons and the interstitial appear 1.5 s after the last slot; on a loss they appear at once.
 */
using System;
using Assets.Code.Currency;
using Assets.Code.Models;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Functional;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Forwarded {
  public class LevelFinishedScreenAdvanced : LevelFinishedScreenBase {
    private const float DELAY_BETWEEN_STARS = 0.4f;
    private const float DELAY_AFTER_LAST_STAR = 1.5f;
    private const float NEW_RECORD_DELAY = 1f;

    /// <summary>
    /// Star views in result order; each one is either shown at once as earned before, or animated
    /// later when earned this run.
    /// </summary>
    [SerializeField] private StarWithParticlesBinding star1, star2, star3, specialStar;
    [SerializeField] private AchievementInfoEndLevelBinding achievement1;
    [SerializeField] private AchievementInfoEndLevelBinding achievement2;
    [SerializeField] private AchievementInfoEndLevelBinding achievement3;
    [SerializeField] private Text timeText;
    [SerializeField] private Text bestTime;
    [SerializeField] private Text levelLabel;
    [SerializeField] private Text levelFailed;
    [SerializeField] private Image newRecord;
    /// <summary>
    /// Number of 0.4 s slots used so far in the current refresh; doStarStuff and the record badge
    /// each take the next slot, and the button delay starts after the last one.
    /// </summary>
    private int starDelay;
    /// <summary>
    /// Built once in init with auto-kill off, so refresh can Restart it each time a new record
    /// occurs.
    /// </summary>
    private Sequence newRecordTween;

    protected override void init() {
      base.init();
      achievement3.text.text = "Perfect Run";
      // Stays paused until a record occurs; its first callback re-activates the badge that refresh
      // hides.
      newRecordTween = DOTween.Sequence().Pause().SetAutoKill(false);
      newRecordTween.AppendCallback(() => newRecord.gameObject.SetActive(true));
      // Both tweens are inserted at time 0, so the badge shrinks from five times its size while
      // its alpha rises to 1, over 0.4 s.
      newRecordTween.Insert(0, newRecord.transform
                                        .DOScale(1, DELAY_BETWEEN_STARS).SetEase(Ease.InQuint)
                                        .ChangeStartValue(Vector3.one * 5));
      newRecordTween.Insert(0, newRecord.DOFade(1, DELAY_BETWEEN_STARS).SetEase(Ease.Linear)
                                        .ChangeStartValue(new Color(0, 0, 0, 0)));
    }

    protected override ScreenEvent onHomeClicked { get { return ScreenEventHomeClicked.instance; } }

    public override void refresh(
      LevelId levelId, LevelCompletedData data,
      Option<AdvancedLevelResult> advancedResult, Option<Tpl<GameCoinsModel, GameCoinsView>> gameCoinsTpl,
      Option<uint> nextWorldUnlocked, Action<bool, bool> onExit
    ) {
      base.refresh(levelId, data, advancedResult, gameCoinsTpl, nextWorldUnlocked, onExit);
      // Runs only when an advanced result is present; otherwise only the level labels and the
      // button timing below apply.
      foreach (var result in advancedResult) {
        // Starting at slot 1 makes the first new star wait 0.4 s rather than play instantly.
        starDelay = 1;

        doStarStuff(result.star1, star1);
        doStarStuff(result.star2, star2);
        doStarStuff(result.star3, star3);
        doStarStuff(result.specialStar, specialStar);

        var achievements = world.binding.getAchievements(levelId);
        achievement1.text.text = achievements.achievement1.description();
        achievement2.text.text = achievements.achievement2.description();

        // Achievement rows map to the second star, the third star and the special star; a state
        // that is neither GOT_NOW nor GOT_BEFORE leaves both checkmarks hidden.
        setCheckmarks(achievement1, result.star2);
        setCheckmarks(achievement2, result.star3);
        setCheckmarks(achievement3, result.specialStar);

        achievement1.setIconAchievement(achievements.achievement1.type);
        achievement2.setIconAchievement(achievements.achievement2.type);
        achievement3.setIconPerfect();

        timeText.text = timeFormat(data.time, true);
        bestTime.text = "BEST " + timeFormat(world.bestTime(levelId), true);
        newRecord.gameObject.SetActive(false);
        // Example: star1 was earned before, and star2 and star3 are earned now. The two stars
        // animate at 0.4 s and 0.8 s and starDelay is 3, so the badge plays at 3*0.4+1 = 2.2 s and
        // starDelay becomes 4.
        if (result.newRecord) {
          ASync.WithDelay(starDelay * DELAY_BETWEEN_STARS + NEW_RECORD_DELAY, () => newRecordTween.Restart(), null);
          starDelay += 1;
        }
      }

      var levelNumber = (LevelNumber) levelId;
      levelLabel.text = $"Level {levelNumber.value}";
      levelFailed.text = $"Level {levelNumber.value} Failed";


      // Continuing the example, the buttons and the interstitial appear at 4*0.4+1.5 = 3.1 s; a
      // lost level skips the wait.
      if (data.won) {
        ASync.WithDelay(starDelay * DELAY_BETWEEN_STARS + DELAY_AFTER_LAST_STAR, showInterstitialAndButtons);
      }
      else {
        showInterstitialAndButtons();
      }
    }

    private static void setCheckmarks(AchievementInfoEndLevelBinding view,
      AdvancedLevelResult.StarState starState)
    {
      view.checkActive.SetActive(starState == AdvancedLevelResult.StarState.GOT_NOW);
      view.checkGotPreviously.SetActive(starState == AdvancedLevelResult.StarState.GOT_BEFORE);
    }

    /// <summary>
    /// Rounds to tenths of a second before splitting, so 125.46 becomes 1255 tenths, giving 2:05.5,
    /// or 2:05 without the fraction; minutes are not capped.
    /// </summary>
    public static string timeFormat(float floatTime, bool milliseconds) {
      var intTime = Mathf.RoundToInt(floatTime * 10);
      var msecs = milliseconds ? $".{intTime % 10:D1}" : "";
      return $"{intTime / 10 / 60}:{intTime / 10 % 60:D2}{msecs}";
    }

    private void doStarStuff(AdvancedLevelResult.StarState starState, StarWithParticlesBinding star) {
      // Only a star earned before is visible immediately; a newly earned one stays hidden until
      // its animation starts.
      star.setActive(starState == AdvancedLevelResult.StarState.GOT_BEFORE);
      if (starState == AdvancedLevelResult.StarState.GOT_NOW) {
        // The post-increment gives this star the current slot and the next star the following one.
        ASync.WithDelay(starDelay++ * DELAY_BETWEEN_STARS, star.animate);
      }
    }
  }
}
