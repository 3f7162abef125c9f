/*
 * Tests the game models without screens: coins, fuel, daily rewards, worlds, cars, boosts and
 * missions, each built with its own constructor. Persistence is checked by calling GameTest's
 * restart between a change and a second construction, then expecting the fresh model to read the
 * stored value back. Where a model depends on elapsed time, the test writes the prefs key that
 * model reads before constructing it, which moves the last refill or last play day into the past.
 */
using System;
using System.Collections.Immutable;
using Assets.Code;
using Assets.Code.Configuration;
using Assets.Code.Endless;
using Assets.Code.Models;
using Assets.Code.Screens.PlayUI;
using UnityEngine;
using Xunit;
using WorldLevelId = Assets.Code.Endless.PlayerMissions.WorldLevelId;

namespace Game.Tests {
  public class ModelTests : GameTest {
    [Fact]
    public void coinsAreAddedSpentAndKeptAfterARestart() {
      var coins = new GameCoinsModel(RxRef.a(false));
      // A new player's coins start at 50. 50 + 30 − 20 = 60, and rx.value must show the same
      // number as coins.
      Assert.Equal(50, coins.coins);
      coins.coins += 30;
      coins.coins -= 20;
      Assert.Equal(60, coins.rx.value);
      restart();
      var again = new GameCoinsModel(RxRef.a(false));
      Assert.Equal(60, again.coins);
      // Taking 100 from 60 gives 0, not −40, so the coins stop at zero.
      again.coins -= 100;
      Assert.Equal(0, again.coins);
    }

    /// <summary>
    /// Writes the given time into the "advanced|lastRefill" player pref. A fuel model constructed
    /// afterwards works its refills out from that time.
    /// </summary>
    static DateTime lastRefill { set => PrefVal.player.dateTime("advanced|lastRefill", value).value = value; }

    [Fact]
    public void fuelIsSpentPerLevelAndRefilledAUnitPerWaitUpToItsMax() {
      // refillAmount 3 is also the starting and maximum fuel here, and one unit returns per 10 s
      // of refillTime.
      var settings = new AdvancedSettings(refillAmount: 3, refillTime: 10.seconds(), randomItemChanceForwardPowerEnabled: true);
      var fuel = new AdvancedGameModel(settings, RxRef.a(false));
      Assert.Equal(3, fuel.currentFuel.value);
      fuel.useFuel();
      fuel.useFuel();
      Assert.Equal(1, fuel.currentFuel.value);

      restart();
      lastRefill = DateTime.Now.AddSeconds(-15);
      fuel = new AdvancedGameModel(settings, RxRef.a(false));
      run(1.1f);
      // The last refill was 15 s ago, which makes one full 10 s period, so one unit comes back: 1
      // + 1 = 2. The run(1.1f) gives the model frames to apply it.
      Assert.Equal(2, fuel.currentFuel.value);

      restart();
      lastRefill = DateTime.Now.AddSeconds(-100);
      fuel = new AdvancedGameModel(settings, RxRef.a(false));
      run(1.1f);
      // 100 s is ten periods, but the fuel stops at its maximum of 3. gotFuel at full does not
      // raise it past 3 either.
      Assert.Equal(3, fuel.currentFuel.value);
      fuel.gotFuel();
      Assert.Equal(3, fuel.currentFuel.value);
      fuel.clearEnergy(); // from full: the refill clock starts again
      run(1.1f);
      Assert.Equal(0, fuel.currentFuel.value);
    }

    /// <summary>
    /// Writes "last-play-day", the pref from which DailyRewardsModel works out whether today's
    /// reward is due and whether the streak goes on.
    /// </summary>
    static DateTime lastPlayDay { set => PrefVal.player.dateTime("last-play-day", value).value = value; }

    [Fact]
    public void dailyRewardStreakGrowsOnConsecutiveDaysAndResetsAfterAMissedOne() {
      var rewards = new DailyRewardsModel(ImmutableArray<DrasatorBoostModel>.Empty);
      Assert.True(rewards.isDailyRewardAvailable);
      rewards.claimReward();
      Assert.False(rewards.isDailyRewardAvailable);
      Assert.Equal(1, rewards.StreakLength);
      // The claim is saved, so a second model built on the same day also sees no reward.
      Assert.False(new DailyRewardsModel(ImmutableArray<DrasatorBoostModel>.Empty).isDailyRewardAvailable);

      lastPlayDay = DateTime.Today.AddDays(-1);
      rewards = new DailyRewardsModel(ImmutableArray<DrasatorBoostModel>.Empty);
      Assert.True(rewards.isDailyRewardAvailable);
      rewards.claimReward();
      Assert.Equal(2, rewards.StreakLength);
      // After yesterday's play and today's claim the streak is 2. The reward for day 3 holds its
      // coin amount, 120, on the Left side of its Either.
      Assert.Equal(120, rewards.getDailyRewardByDay(3).reward.leftValue.get.amount);

      lastPlayDay = DateTime.Today.AddDays(-2);
      rewards = new DailyRewardsModel(ImmutableArray<DrasatorBoostModel>.Empty);
      // A play day two days back breaks the streak, so it drops to 0, yet a reward is still
      // available to start a new one.
      Assert.Equal(0, rewards.StreakLength);
      Assert.True(rewards.isDailyRewardAvailable);
    }

    /// <summary>
    /// A five-level world with no cars, a PermanentIAP priced 99 that uses the prefix as its id,
    /// and achievements only for the first level: TIME with value 30 and BACKFLIPS with value 2.
    /// Tests give worlds built in the same test different prefixes.
    /// </summary>
    static WorldBinding world(string prefix, bool advanced = false) {
      var binding = new GameObject(prefix).AddComponent<WorldBinding>();
      binding.prefix = prefix;
      binding.numberOfLevels = 5;
      binding.advancedMode = advanced;
      binding.cars = new CarSprites[0];
      binding.iapData = new PermanentIAP(new IAPListing { title = prefix }, new Price(99), prefix, F.none<SweetPricingGroup>());
      binding.achievements = new[] {
        new WorldBinding.LevelAchievments {
          achievement1 = new WorldBinding.Achievment { type = WorldBinding.AchievementType.TIME, value = 30 },
          achievement2 = new WorldBinding.Achievment { type = WorldBinding.AchievementType.BACKFLIPS, value = 2 }
        }
      };
      return binding;
    }

    /// <summary>
    /// Each call makes a new billing object with no init data, no products and no sweet pricing,
    /// for the plain Store kind.
    /// </summary>
    static ITLPIAB billing() => TLPIAB.create(
      new LORVARELAnalytics(Log.d), F.none<TLPIAB.InitData>(), ImmutableArray<IAP>.Empty,
      F.none<SweetPricingInitialized>(), new IAP.Store(StoreKind.Store)
    );

    /// <summary>
    /// A won level result with the given time and backflips. Every other field is held fixed, so
    /// only these two decide the stars below.
    /// </summary>
    static LevelCompletedData won(float time, int backflips = 0) => new LevelCompletedData(
      true, 3, 0, 1, time, 60, F.some(new LevelCompletedAdvancedData(backflips, 0, false)), 100,
      F.none<FinishPlace>(), EndlessLevel.GameMode.Normal
    );

    [Fact]
    public void aWonLevelIsCompletedAndTheNextPlayableWithBestTimeAndStarsKept() {
      var model = new WorldModel(billing(), world("W"), ImmutableArray<CarsSkinModel>.Empty, new LORVARELAnalytics(Log.d), 1);
      Assert.True(model.canPlayLevel(new LevelId(0)));
      Assert.False(model.canPlayLevel(new LevelId(1)));
      // Only the first level is open at first. A level never finished reports a best time of −1.
      Assert.Equal(-1, model.bestTime(new LevelId(0)));

      // LevelNumber(1) is the same level as LevelId(0). Of the wins in 40 and 50, the best time
      // keeps the lower one, 40, and the first win opens LevelId(1).
      model.levelCompleted(new LevelNumber(1), won(40));
      model.levelCompleted(new LevelNumber(1), won(50));
      Assert.True(model.canPlayLevel(new LevelId(1)));
      Assert.Equal(40, model.bestTime(new LevelId(0)));

      var advanced = new WorldModel(billing(), world("A", advanced: true), ImmutableArray<CarsSkinModel>.Empty, new LORVARELAnalytics(Log.d), 2);
      var first = advanced.levelCompleted(new LevelNumber(1), won(25)).get;
      // 25 meets the TIME goal of 30, so star2 is got now. 0 backflips is short of 2, so star3 is
      // never got.
      Assert.Equal(AdvancedLevelResult.StarState.GOT_NOW, first.star2);
      Assert.Equal(AdvancedLevelResult.StarState.NEVER_GOT, first.star3);
      var second = advanced.levelCompleted(new LevelNumber(1), won(45, backflips: 2)).get;
      // 45 misses the time goal, yet star2 reads GOT_BEFORE because a star once got is kept. The 2
      // backflips earn star3 on this run.
      Assert.Equal(AdvancedLevelResult.StarState.GOT_BEFORE, second.star2);
      Assert.Equal(AdvancedLevelResult.StarState.GOT_NOW, second.star3);
      Assert.Equal(3, advanced.totalStars.value);
    }

    [Fact]
    public void aWorldUnlocksPermanentlyForATimeOrByItsPurchase() {
      var analytics = new LORVARELAnalytics(Log.d);
      var permanent = new WorldModel(billing(), world("P"), ImmutableArray<CarsSkinModel>.Empty, analytics, 1);
      // permanent is locked until unlockPermanently, and the unlock is saved: a model built after
      // restart for the same prefix is still unlocked.
      Assert.False(permanent.isUnlocked.value);
      permanent.unlockPermanently();
      Assert.True(permanent.isUnlocked.value);
      restart();
      Assert.True(new WorldModel(billing(), world("P"), ImmutableArray<CarsSkinModel>.Empty, analytics, 1).isUnlocked.value);

      var timed = new WorldModel(billing(), world("T"), ImmutableArray<CarsSkinModel>.Empty, analytics, 2);
      timed.unlockTimed(DateTime.Now.AddHours(1));
      Assert.True(timed.isUnlockedTimed);
      // A timed unlock sets only isUnlockedTimed. isUnlocked stays false.
      Assert.False(timed.isUnlocked.value);

      var iab = (TLPIAB) billing();
      var bought = new WorldModel(iab, world("B"), ImmutableArray<CarsSkinModel>.Empty, analytics, 3);
      iab.purchase(bought.binding.iapData);
      // With testCompletePurchases off, a purchase does not go through and the world stays locked.
      Assert.False(bought.isUnlocked.value);
      try {
        TLPIAB.testCompletePurchases = true;
        iab.purchase(bought.binding.iapData);
      }
      finally { TLPIAB.testCompletePurchases = false; }
      Assert.True(bought.isUnlocked.value);
    }

    /// <summary>
    /// A car template with the given uniqueId and the Car type. The tests build a new one each
    /// time, so any state found on it must come from saved prefs for that id.
    /// </summary>
    static CarSprites car(string id) {
      var sprites = new GameObject(id).AddComponent<CarSprites>();
      sprites.uniqueId = id;
      sprites.types = new[] { WorldCarType.Car };
      return sprites;
    }

    [Fact]
    public void aCarsPermanentUnlockIsKeptAndATemporaryOneIsNot() {
      CarsSkinModel.a(car("kept")).unlockPermanently();
      CarsSkinModel.a(car("session")).unlockTemporary();
      restart();
      Assert.True(CarsSkinModel.a(car("kept")).isUnlocked.value);
      // Only the permanent unlock survives the restart for a new model of the same id. The
      // temporary one is gone.
      Assert.False(CarsSkinModel.a(car("session")).isUnlocked.value);
    }

    [Fact]
    public void aBoostCostsMoreEachLevelUpToLevel30() {
      var boost = new DrasatorBoostModel(DrasatorPlayUI.BoostType.JUMP, RxRef.a(true));
      // For JUMP, the next upgrade costs 20 at level 0 and 80 after three upgrades.
      Assert.Equal(20, boost.priceForNextUpgrade());
      boost.upgradeLevel();
      boost.upgradeLevel();
      boost.upgradeLevel();
      Assert.Equal(80, boost.priceForNextUpgrade());
      while (boost.canUpgrade()) boost.upgradeLevel();
      // canUpgrade turns false at level 30, which ends the loop, and a new model after restart
      // reads level 30 back.
      Assert.Equal(30, boost.level.value);
      restart();
      Assert.Equal(30, new DrasatorBoostModel(DrasatorPlayUI.BoostType.JUMP, RxRef.a(true)).level.value);
    }

    /// <summary>
    /// Wraps a MissionData of the given type and goal in its editor form, with the text as
    /// description. The other MissionData arguments are the same for every mission here.
    /// </summary>
    static MissionDataEditor mission(MissionType type, int goal, string text) => new MissionDataEditor {
      description = text,
      data = new MissionData(type, goal, 25, F.none<WorldLevelId>(), new WorldLevelId(1, 1), new WorldLevelId(6, 6))
    };

    static PlayerMissions missions() {
      var missions = new PlayerMissions();
      // SceneBuilding.set fills the private fields: an empty funnel and two missions of different
      // types. init with one world name then sets up the missions.
      SceneBuilding.set(missions, "missionFunnel", new MissionDataEditor[0]);
      SceneBuilding.set(missions, "missions", new[] {
        mission(MissionType.CollectCoins, 10, "Collect 10 coins"),
        mission(MissionType.DontUsePowerup, 0, "Don't use a boost")
      });
      missions.init(new[] { "World 1" });
      return missions;
    }

    [Fact]
    public void theCurrentMissionIsKeptUntilCompletedThenOneOfAnotherTypeIsPicked() {
      var top = new WorldLevelId(1, 2);
      var current = missions().currentMission(top).get;
      restart();
      var afterRestart = missions();
      Assert.Equal(current.description, afterRestart.currentMission(top).get.description);

      afterRestart.resetMission();
      // The current mission is saved across the restart. After resetMission another mission is
      // picked, and with just two of different types it must be the other type.
      Assert.NotEqual(current.data.type, afterRestart.currentMission(top).get.data.type);
    }
  }
}
