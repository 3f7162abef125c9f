/*
 * Holds the outcome of one finished level run and tests it against a world's achievement rules.
 * Constructing it on a win also bumps a persisted finish counter, so each instance created for a
 * win counts once.
 */
using System;
using Assets.Code.Endless;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Models {
  public class LevelCompletedData {
    const string
      FINISHED_TIMES = "finished-times";

    public readonly bool won;
    public readonly int coins;
    public readonly int achievementStars;
    public readonly int clickedGoTimes;
    public readonly float time, averageFPS, distance;
    public readonly Option<LevelCompletedAdvancedData> advanced;
    public readonly Option<FinishPlace> finishPlaceOpt;
    public readonly PrefVal<uint> finishedTimes;
    public readonly EndlessLevel.GameMode gameMode;

    public LevelCompletedData(
      bool won, int coins, int achievementStars, int clickedGoTimes, float time, float averageFps,
      Option<LevelCompletedAdvancedData> advanced, float distance,
      Option<FinishPlace> finishPlaceOpt, EndlessLevel.GameMode gameMode
    ) {
      this.won = won; this.coins = coins; this.achievementStars = achievementStars;
      this.clickedGoTimes = clickedGoTimes; this.time = time;
      this.advanced = advanced; this.distance = distance;
      this.finishPlaceOpt = finishPlaceOpt; this.gameMode = gameMode;
      averageFPS = averageFps;
      // The counter is stored under one fixed key, so it is shared by every world and level rather
      // than kept per level.
      finishedTimes = PrefVal.player.uinteger(FINISHED_TIMES, 0);
      if (won) finishedTimes.value++;
    }

    public bool checkAchievement(WorldBinding.Achievment achievement) {
      switch (achievement.type) {
        // Time is truncated before comparing, so 30.9 seconds against a limit of 30 passes.
        case WorldBinding.AchievementType.TIME: return (int) time <= achievement.value;
        case WorldBinding.AchievementType.STAR: return achievementStars > 0;
        // The flip cases read advanced directly, so they rely on advanced data being set for this
        // run.
        case WorldBinding.AchievementType.BACKFLIPS: return advanced.get.backflips >= achievement.value;
        case WorldBinding.AchievementType.FRONTFLIPS: return advanced.get.frontflips >= achievement.value;
        default: throw new ArgumentOutOfRangeException();
      }
    }
  }
}
