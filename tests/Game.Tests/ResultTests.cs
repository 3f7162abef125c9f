/*
 * Drives the game through the host after a race, as a player would: each test sets prefs, boots,
 * plays levels by holding Space, then reads the host's printed screens and the texts and around
 * lines of its screen description. The tests cover the results screen and best times, the endless
 * level's streamed parts and distance score, the mission marker and its reward, and fuel spending
 * and refills. Prefs written before a boot decide what the session unlocks, and each test ends by
 * checking that nothing was logged as an error or exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code;
using Assets.Code.Endless;
using Assets.Code.Models;
using Assets.Code.Screens.ScreenElements;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
  // After the race: the results, the endless run, missions, fuel; driven from the host as a player does.
  public class ResultTests : HostTest {
    /// <summary>
    /// Set before boot so later levels can be picked: 3 before playing level 4, 5 before playing
    /// level 6.
    /// </summary>
    const string completed = "completed|Drasator World 1";
    /// <summary>
    /// Skips components whose object is inactive in the hierarchy, and throws when no active one
    /// exists.
    /// </summary>
    static T find<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(c => c.gameObject.activeInHierarchy);
    /// <summary>
    /// The host's line listing the screen's visible texts, joined by " | "; First throws if the
    /// description has no such line.
    /// </summary>
    string texts => host.look().Split('\n').First(l => l.StartsWith("  texts:"));
    string around => host.look().Split('\n').First(l => l.StartsWith("  around:"));
    static float bestTime(int level) => PlayerPrefs.GetFloat("best-time|Drasator World 1 Level " + level);

    [Fact]
    public void theResultsShowTimeCoinsAndStarsThenNextRetryAndHomeAndWinningLevel5UnlocksTheNextWorld() {
      toWorldSelect((completed, 3));
      host.key("R"); // restarts from the results only
      Assert.Equal("screen: World Select", last);
      play(4);
      // Six seconds of Space is enough to reach the finish of level 4.
      host.hold("Space", 6);
      Assert.Equal("screen: Level Finished", last);
      host.wait(2); // the counters count up
      // The time may read 4 or 5 whole seconds, so small timing drift does not fail the test.
      Assert.Matches(@"texts: Level complete! \| Time \| [45] s \| Score \| 6 \| Stars \| 4$", texts);
      Assert.InRange(bestTime(4), 4, 6);
      // After 3 levels won the finish asks for an interstitial (none here), then the rating prompt.
      Assert.Contains(logs, l => l.Contains("[LORVARELAds] interstitial on Level Finished: no ad to show"));
      Assert.Contains(logs, l => l.Contains("[RateUs]"));

      host.click("next");
      Assert.Equal("screen: Play Drasator World 1 Level 5", last);
      host.hold("Space", 6);
      Assert.Equal(1, PlayerPrefs.GetInt("permanent|Drasator World 2"));
      // The first winning time, to compare against a slower second run of the same level.
      var first = bestTime(5);
      host.key("R");
      Assert.Equal(new[] { "screen: Level Select", "screen: Play Drasator World 1 Level 5" }, seen.TakeLast(2));
      host.click("Boost"); // world 2 unlocked the boost: the race waits for the pick
      // The extra second before driving makes this run slower than the first.
      host.wait(1);
      host.hold("Space", 6);
      Assert.Equal("screen: Level Finished", last);
      Assert.Equal(first, bestTime(5)); // a second later: the best time stays

      host.click("home"); // back to the start screen: the history unwinds
      Assert.Equal("screen: Start", last);
      host.click("start");
      host.click("Drasator World 2");
      Assert.Equal("screen: Level Select", last);
      Assert.Empty(errors);
    }

    [Fact]
    public void theEndlessLevelStreamsPartsAheadShowsTheDistanceAndEndsWithItAsTheScore() {
      toWorldSelect((completed, 5));
      var results = new List<LevelCompletedData>();
      play(6);
      ps.finished.subscribe(new DisposableTracker(), results.Add);
      host.hold("Space", 4);
      var carX = find<Car>().body.position.x;
      var parts = UnityEngine.Object.FindObjectsOfType<EndlessPartBinding>().Where(p => p.gameObject.activeInHierarchy).ToList();
      // At least 200 units of streamed track must lie ahead of the car.
      Assert.True(parts.Max(p => p.endPos.position.x) >= carX + 200);
      Assert.Matches(@"texts: (\d+) \| m$", texts);
      // Split on spaces, "  texts: 12 | m" gives the number at index 3; for carX 50, (50 - 2) / 4
      // floors to 12, and 11 is accepted too for a display one step behind.
      Assert.InRange(int.Parse(texts.Split(' ')[3]), Mathf.FloorToInt((carX - 2) / 4) - 1, Mathf.FloorToInt((carX - 2) / 4));

      host.hold("Space", 30); // every 5-10 parts a pit: the car falls in
      Assert.Equal("screen: Revive", last);
      host.click("cancelButton");
      Assert.Equal("screen: Level Finished", last);
      var data = results.Single();
      Assert.Equal(EndlessLevel.GameMode.Endless, data.gameMode);
      // The pit falls every 5 to 10 parts, so the distance at the fall lands in this range.
      Assert.InRange(data.distance, 42, 110);
      host.wait(2);
      Assert.EndsWith($"Score | {data.distance} | Stars | 6", texts); // level 6 lost counts as completed: its star too
      Assert.Equal(6, PlayerPrefs.GetInt(completed)); // counts as completed, lost too
      Assert.Empty(errors);
    }

    [Fact]
    public void theMissionShowsOnWorldAndLevelSelectAndInTheRaceAndWinningItPaysTheRewardAndPicksTheNext() {
      toWorldSelect();
      // A button is marked when any Text under it reads "mission".
      bool marked(Component c) => c.GetComponentsInChildren<Text>().Any(t => t.text == "mission");
      // Only the first world carries the first mission.
      Assert.Equal(new[] { true, false, false }, host.screen.GetComponentsInChildren<WorldButton>().Take(3).Select(marked));
      host.click("Drasator World 1");
      Assert.Equal(new[] { true, false }, host.screen.GetComponentsInChildren<LevelButton>().Take(2).Select(marked));
      Assert.EndsWith("Win Drasator World 1 Level 1", texts);
      host.click("Level 1");
      host.click("playButton");
      host.wait(1.2f);
      Assert.Contains("Win Drasator World 1 Level 1", around);
      host.hold("Space", 6);
      host.wait(0.5f); // the reward button grows in
      Assert.Contains("Win Drasator World 1 Level 1 | Mission complete! | Take reward", around);
      Assert.DoesNotContain(logs, l => l.Contains("interstitial")); // not before the third level
      // 50 starting coins, 6 collected, 100 for the mission: paid at the win, before the reward
      // button is pressed.
      Assert.Equal(50 + 6 + 100, coins);
      host.click("reward");
      host.wait(2.5f);
      // After the reward animation the shown counter ends on the total already paid.
      Assert.EndsWith("| 156", around);
      host.click("home");
      host.click("start");
      host.click("Drasator World 1");
      Assert.Equal(new[] { false, true }, host.screen.GetComponentsInChildren<LevelButton>().Take(2).Select(marked));
      Assert.EndsWith("Win Drasator World 1 Level 2", texts);
      host.click("Level 2");
      host.click("playButton");
      host.wait(1.5f);
      Assert.False(ps.missionCompleted); // the next race's mission: not before it is won
      Assert.Empty(errors);
    }

    [Fact]
    public void eachLevelSpendsFuelAtZeroTheShopsFuelTabOpensAndRefillsAreUnpaidOrByTheTimer() {
      // Set to now so the refill timer starts fresh at this boot.
      var lastRefill = PrefVal.player.dateTime("advanced|lastRefill", default);
      // One unit of fuel: the first level spends it and leaves none.
      PlayerPrefs.SetInt("advanced|fuel", 1);
      lastRefill.value = DateTime.Now;
      toWorldSelect();
      play(1);
      Assert.Equal(0, PlayerPrefs.GetInt("advanced|fuel"));
      host.hold("Space", 6);
      // With no fuel, restarting opens the shop instead of the race.
      host.click("restart");
      Assert.Equal("screen: Shop", last);
      // The timer, started at boot, reads just under three minutes.
      Assert.Matches(@"Next fuel in 2:5\d$", texts);
      host.click("watchAd");
      // Ads and purchases are off in tests, since the host test resets both flags to false on
      // dispose.
      Assert.Equal("dialog: No videos available. Try again later. [Close]", last);
      host.click("Close");
      host.click("refill");
      Assert.Equal("dialog: Purchase failed Please try again later. [Close]", last);
      host.click("Close");
      host.click("closeButton");
      Assert.Equal("screen: World Select", last);
      Assert.Contains(" 0/10 |", around);

      // Away for two waits and a bit: a unit for each; away long: full, and a refill says so.
      lastRefill.value = DateTime.Now.AddSeconds(-370);
      // Booting again makes the game read the moved refill time; 370 seconds covers two periods of
      // about three minutes, hence two units.
      toWorldSelect();
      host.wait(1);
      Assert.Contains(" 2/10 |", around);
      // A day away refills to the full ten units.
      lastRefill.value = DateTime.Now.AddDays(-1);
      toWorldSelect();
      host.wait(1);
      host.click("backButton");
      host.click("shoppingcartButton");
      host.click("fuelTab");
      host.click("refill");
      Assert.Equal("dialog: Energy is full [Close]", last);
      Assert.Empty(errors);
    }
  }
}
