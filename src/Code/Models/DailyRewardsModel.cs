/*
 * Tracks a daily-reward streak, whether today's reward was claimed, and the last day played, all
 * in player preferences. On construction it compares the stored play day with today. On a new day
 * it clears the claim flag, and it resets the streak to 0 unless exactly one day has passed. It
 * then records today. claimReward marks the reward claimed and extends the streak. Debug console
 * commands let these values be set by hand.
 */
using System;
using System.Collections.Immutable;
using Assets.Code.Screens.PlayUI;
using com.tinylabproductions.TLPLib.Components.DebugConsole;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Models {
  public class DailyRewardsModel {
    PrefVal<int> streakLength;
    public int StreakLength {
      get { return streakLength.value; }
    }
    PrefVal<bool> claimed;
    public bool isDailyRewardAvailable {
      get { return claimed.value == false; }
    }

    PrefVal<DateTime> lastPlayDay;

    ImmutableArray<DrasatorBoostModel> boostModels;

    public DailyRewardsModel(ImmutableArray<DrasatorBoostModel> boostModels) {
      streakLength = PrefVal.player.integer("daily-reward-streak");
      // Defaulting to yesterday makes a first run count as a new day with a one-day gap, so the
      // claim is open and the streak is not reset.
      lastPlayDay = PrefVal.player.dateTime("last-play-day", DateTime.Now.AddDays(-1));
      claimed = PrefVal.player.boolean("claimed-todays-reward");
      DConsole.instance.onShow += dc => {
        var reg = dc.registrarFor("DailyRewards");
        reg.register("set day to 0", () => streakLength.value = 0);
        reg.register("set claimed to false", () => claimed.value = false); 
        // The pre-increment already writes the new value, and the assignment stores the same
        // number, so the net change is +1. In the decrease command, 0 becomes -1 and is then
        // stored back as 0.
        reg.register("Increase streak by 1", () => { claimed.value = false; streakLength.value = ++streakLength.value; }); 
        reg.register("Decrease streak by 1", () => { claimed.value = false; streakLength.value = Mathf.Max(--streakLength.value, 0); });
        reg.register("Set last play day yesterday", () => lastPlayDay.value = DateTime.Now.AddDays(-1));
      };
      if (lastPlayDay.value.Date != DateTime.Now.Date) {
        claimed.value = false;
        // If the last play was Monday, playing Tuesday keeps the streak and playing Wednesday
        // resets it. A last play day later than today also resets it.
        if (DateTime.Today - lastPlayDay.value.Date != TimeSpan.FromDays(1)) streakLength.value = 0;
      }

      // The day is saved on every construction, so the reset logic runs only on the first launch
      // of each day.
      lastPlayDay.value = DateTime.Now.Date;
      this.boostModels = boostModels;
    }

    public void claimReward() {                  
      claimed.value = true;
      streakLength.value++;
    }

    public DailyReward getDailyRewardByDay(int day) =>
      new DailyReward(Either<DailyReward.CoinReward, DailyReward.BoostReward>.Left(new DailyReward.CoinReward(40 * day)));

    /// <summary>
    /// The reward is either coins (Left) or a boost (Right).
    /// </summary>
    public struct DailyReward {
      public readonly Either<CoinReward, BoostReward> reward;

      public DailyReward(Either<CoinReward, BoostReward> reward) {
        this.reward = reward;
      }

      public struct CoinReward {
        public readonly int amount;

        public CoinReward(int amount) {
          this.amount = amount;
        }
      }
  
      public struct BoostReward {

        public readonly DrasatorPlayUI.BoostType Boost;

        public BoostReward(DrasatorPlayUI.BoostType boost) {
          this.Boost = boost;
        }
      }
    }
  }
}
