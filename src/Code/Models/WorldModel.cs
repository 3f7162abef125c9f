/*
 * Builds one world's progression state: which car skins belong to it, per-level play counts, best
 * times and achievement bits kept in player prefs, and whether the world is unlocked. The
 * constructor loads all prefs, then wires the purchase and permanent-unlock streams so that either
 * one can raise the reactive unlocked flag. Results come in through levelStarted and
 * levelCompleted, which write the prefs and then push on anyLevelCompletedObs, whose subscriber
 * recomputes totalStars. Car unlocks compare totalStars with a per-car star requirement, and timed
 * unlocks combine a persisted end date with an in-memory game-clock deadline.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Reactive;
using System.Linq;
using com.beltelor.LORVARELLib.Data.scenes;
using System.Collections.Specialized;
using Assets.Code.Init;
using Assets.Code.Endless;

namespace Assets.Code.Models {
  public class WorldModel {
    public readonly WorldBinding binding;
    public readonly ImmutableArray<CarsSkinModel> carsSkinModels;
    public readonly ImmutableArray<CarsSkinModel> currentWorldCarsSkinModels;
    /// <summary>
    /// Starts false and is only ever set to true in this class.
    /// </summary>
    readonly IRxRef<bool> _isUnlocked = new RxRef<bool>(false);

    public IRxVal<bool> isUnlocked { get { return _isUnlocked; } }

    /// <summary>
    /// Compares against Unity's game clock, so the deadline is not persisted itself and is rebuilt
    /// from unlockedEndDate by refreshTimed during construction.
    /// </summary>
    public bool isUnlockedTimed { get { return tempUnlockTime >= Time.time; } }
    public double tempUnlockTime { get; private set; }

    public readonly IRxRef<int> levelsCompleted;
    readonly IRxRef<bool> permanentlyUnlocked;
    readonly PrefVal<DateTime> unlockedEndDate;
    public readonly IAPState purchaseInfo;

    readonly List<PrefVal<int>> timesPlayed = new List<PrefVal<int>>();
    readonly List<PrefVal<float>> bestTimes = new List<PrefVal<float>>();
    public readonly Subject<Unit> anyLevelCompletedObs = new Subject<Unit>();
    public readonly bool isAdvanced;
    readonly List<PrefVal<int>> achievements = new List<PrefVal<int>>();
    public readonly IOnLevelLoad[] onLoadCallbacks;
    public readonly RxRef<int> totalStars = new RxRef<int>(0);
    readonly IDisposableTracker tracker = NeverDisposeDisposableTracker.instance;
    public readonly LORVARELAnalytics analytics;
    public readonly uint worldNr;

    public WorldModel(IAPStateProvider iab, WorldBinding binding, ImmutableArray<CarsSkinModel> cModels,
      LORVARELAnalytics analytics, uint worldNr
    ) {
      this.analytics = analytics;
      this.worldNr = worldNr;
      this.binding = binding;
      // binding.init runs before any binding data such as cars, prefix or level count is read
      // below.
      binding.init();
      // Keeps only the supplied skins that share at least one sprite type with this world.
      carsSkinModels =
        cModels.RemoveAll(c => !binding.carSpriteTypes.Intersect(c.types).Any());
      var i = 0;
      foreach (var carSprite in binding.cars) {
        i++;
        // Each world car without a matching skin prefab gets a new model, and only the first car
        // in binding.cars is unlocked temporarily, and only if it had no existing skin.
        if (carsSkinModels.Any(c => c.prefab == carSprite)) continue;
        var model = CarsSkinModel.a(carSprite);
        carsSkinModels = carsSkinModels.Add(model);
        if(i == 1) model.unlockTemporary();
      }
      // Built from all of binding.cars, regardless of the filtering above.
      currentWorldCarsSkinModels = binding.cars.Select(CarsSkinModel.a).ToImmutableArray();
      onLoadCallbacks = binding.GetComponents<IOnLevelLoad>();
      isAdvanced = binding.advancedMode;
      // Pref keys combine a type tag with the world prefix or the level label, so each world and
      // each level keeps its own stored values.
      levelsCompleted = PrefVal.player.integer("completed|" + binding.prefix, 0);
      permanentlyUnlocked = PrefVal.player.boolean("permanent|" + binding.prefix, false);
      unlockedEndDate = PrefVal.player.dateTime("time|" + binding.prefix, new DateTime(2000, 1, 1));

      // The three lists are indexed by zero-based LevelId; achievements is filled only in advanced
      // mode, so it stays empty otherwise.
      for (var id = 0; id < binding.numberOfLevels; id++) {
        var level = (LevelNumber) new LevelId(id);
        var levelName = getLevelLabel(level);
        timesPlayed.Add(PrefVal.player.integer("times|" + levelName, 0));
        bestTimes.Add(PrefVal.player.flt("best-time|" + levelName, -1));
        if (isAdvanced) {
          achievements.Add(PrefVal.player.integer("achievments|" + levelName, 0));
        }
      }

      purchaseInfo = iab.getState(binding.iapData);
      // A purchase or the permanent flag turning true calls unlockTemporary; neither path lowers
      // the flag when its source turns false.
      purchaseInfo.isPurchasedBool().subscribe(tracker, purchased => {
        // ReSharper disable once ImplicitlyCapturedClosure
        if (purchased) unlockTemporary();
      });

      permanentlyUnlocked.subscribe(tracker, unlocked => {
        // ReSharper disable once ImplicitlyCapturedClosure
        if (unlocked) unlockTemporary();
      });

      // refreshTimed turns the persisted end date into a game-clock deadline, and refreshStars
      // seeds totalStars from stored prefs before any level completes.
      refreshTimed();
      refreshStars();

      // Every push recomputes the whole sum instead of adjusting it, so extra pushes leave the
      // same total.
      anyLevelCompletedObs.subscribe(tracker, a => refreshStars());
    }

    static int one(bool val) => val ? 1 : 0;

    void refreshStars() {
      var totalStars = 0;
      for (var lvl = 0; lvl < binding.numberOfLevels; lvl++) {
        // Each level adds one per true flag (completed, first achievement, second achievement,
        // perfect run), at most 4; a completed level with only a perfect run adds 2.
        totalStars += getCompletedAchievements(new LevelId(lvl))
          .mapVal(t => one(t._1) + one(t._2) + one(t._3) + one(t._4));
      }
      this.totalStars.value = totalStars;
    }

    public void unlockTemporary() { _isUnlocked.value = true; }

    public void unlockPermanently() { permanentlyUnlocked.value = true; }

    public void levelStarted(LevelId level) {
      timesPlayed[level.value].value++;
      if (isAdvanced) {
        var achievement = binding.getAchievements(level);
        if (Log.d.isDebug()) Log.d.debug($"Achievements for level {level}: {achievement}");
      }
    }

    public Option<AdvancedLevelResult> levelCompleted(
      LevelNumber levelNumber, LevelCompletedData data
    ) {
      // The timesPlayed index below subtracts one, so levelNumber is one-based here: finishing
      // number 3 while levelsCompleted is 2 counts as new.
      var isNewLevel = levelNumber.value > levelsCompleted.value;
      var isNewLevelWin = data.won && isNewLevel;
      // The play count is reported only on a first-time win.
      analytics.report(new AE_LevelFinished(
        getLevelLabel(levelNumber), data.won, data.averageFPS,
        isNewLevelWin
          ? timesPlayed[levelNumber.value - 1].value.some()
          : Option<int>.None
      ));
      
      // world specific code - custom unlocks levels when certain lvl is completed
      if (levelNumber.value == EndlessLevel.ENDLESS_LVL) {
        // Level 6 counts as completed even when it was lost, and a loss pushes the completion too.
        if (isNewLevel) levelsCompleted.value = levelNumber.value;
        // A first-time loss of the endless level still pushes because levelsCompleted changed,
        // while a first-time win pushes in the won branch.
        if (isNewLevel && !data.won) anyLevelCompletedObs.push(F.unit);
      }

      var advancedLevelResult = F.none<AdvancedLevelResult>();

      if (data.won) {
        // levelsCompleted only rises on a first-time win, so replaying an earlier level never
        // lowers it.
        if (isNewLevelWin) levelsCompleted.value = levelNumber.value;
        var id = (LevelId) levelNumber;
        var bestTimePref = bestTimes[id.value];
        var isNewBestTime = false;
        // A stored -1 means no best time yet, so the first win always records its time.
        if (bestTimePref.value < 0 || data.time < bestTimePref.value) {
          bestTimePref.value = data.time;
          isNewBestTime = true;
        }

        if (isAdvanced) {
          var achievementsPref = achievements[id.value];
          var achievement = binding.getAchievements(id);
          // Masks 1, 2 and 4 hold the first achievement, the second achievement and the perfect
          // run; the BitVector32 int indexer reads or sets the bits of that mask.
          var bitVector = new BitVector32(achievementsPref.value);
          var achievement1Prev = bitVector[1];
          var achievement2Prev = bitVector[2];
          var perfectRunPrev = bitVector[4];
          var achievement1Now = data.checkAchievement(achievement.achievement1);
          var achievement2Now = data.checkAchievement(achievement.achievement2);
          var perfectRunNow = data.advanced.get.perfectRun;
          // Each flag is OR-ed with its previous value, so a star once earned is kept after a
          // worse run.
          bitVector[1] = achievement1Prev || achievement1Now;
          bitVector[2] = achievement2Prev || achievement2Now;
          bitVector[4] = perfectRunPrev || perfectRunNow;
          achievementsPref.value = bitVector.Data;

          // The completion star is reported as GOT_NOW on every win, replays included.
          advancedLevelResult = new AdvancedLevelResult(
            AdvancedLevelResult.StarState.GOT_NOW,
            AdvancedLevelResult.calcStarState(
              achievement1Prev, achievement1Now
            ), AdvancedLevelResult.calcStarState(
              achievement2Prev, achievement2Now
            ), AdvancedLevelResult.calcStarState(
              perfectRunPrev, perfectRunNow
            ), isNewBestTime
          ).some();
        }
        // This is pushed after the prefs are written, so refreshStars sees the new values. Other
        // losses push nothing.
        anyLevelCompletedObs.push(F.unit);
      }

      return advancedLevelResult;
    }

    public Tpl<bool, bool, bool, bool> getCompletedAchievements(LevelId levelId) {
      // Level id 0 counts as completed once levelsCompleted is at least 1.
      var levelCompleted = levelId.value + 1 <= levelsCompleted.value;
      var achievement1 = false;
      var achievement2 = false;
      var perfectRun = false;

      if (isAdvanced) {
        var bitVector = new BitVector32(achievements[levelId.value].value);
        achievement1 = bitVector[1];
        achievement2 = bitVector[2];
        perfectRun = bitVector[4];
      }
      return F.t(levelCompleted, achievement1, achievement2, perfectRun);
    }

    /// <summary>
    /// The first uncompleted level is playable too: with 2 levels completed, ids 0 to 2 pass.
    /// </summary>
    public bool canPlayLevel(LevelId levelId) { return levelId.value <= levelsCompleted.value; }

    public string getLevelLabel(LevelNumber levelNumber) { return binding.getLevelLabel(levelNumber); }
    public SceneName getSceneName(LevelNumber levelNumber) { return binding.getSceneName(levelNumber); }

    /** 
     * Gives the sorted by locked status - skins that aren't locked are first
     * */
    public ImmutableArray<CarsSkinModel> getSortedCarsSkinModels() =>
      carsSkinModels.OrderBy(c => !c.isUnlocked.value).ToImmutableArray();

    public void unlockTimed(double seconds) {
      // Keeps the later of the current deadline and the new one, so a shorter timed unlock does
      // not cut an existing one short.
      tempUnlockTime = Math.Max(tempUnlockTime, Time.time + seconds);
    }

    public void unlockTimed(DateTime date) {
      var prevDateTime = unlockedEndDate.value;
      // The persisted end date only moves forward, and refreshTimed applies it even when it is
      // unchanged.
      if (prevDateTime < date) unlockedEndDate.value = date;
      refreshTimed();
    }

    /// <summary>
    /// A past end date gives negative seconds, and Math.Max in unlockTimed then keeps the existing
    /// deadline.
    /// </summary>
    void refreshTimed() =>
      // ReSharper disable once PossibleLossOfFraction
      unlockTimed(unlockedEndDate.value.Subtract(DateTime.Now).TotalSeconds);

    public override string ToString() => $"World[{name}]";
    public string name => binding.prefix;

    /// <summary>
    /// Cars without a CarUnlockCondition need 0 stars, so this check always passes for them.
    /// </summary>
    public bool isCarUnlocked(CarSprites car) =>
      totalStars.value >= carRequiredStars(car);

    public int carRequiredStars(CarSprites car) {
      var condition = car.GetComponent<CarUnlockCondition>();
      // Uses Unity's object-to-bool conversion, which is false when the component is not found.
      if (condition) return condition.starCount;
      return 0;
    }

    public float bestTime(LevelId levelId) => bestTimes[levelId.value].value;

    public static int countLevelsCompleted(ImmutableArray<WorldModel> wmodels) => 
      wmodels.Sum(worldModel => worldModel.levelsCompleted.value);
  }
}
