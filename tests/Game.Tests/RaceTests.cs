using System.Collections.Generic;
using System.Linq;
using Assets.Code;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.PlayUI;
using UnityEngine;
using Xunit;

namespace Game.Tests {
  public class RaceTests : HostTest {
    // Boots (prefs set beforehand: key, value) and starts level n of world 1 with the first car, as a player does.
    void play(int level, params (string key, int value)[] prefs) {
      toWorldSelect(prefs);
      base.play(level);
    }
    static Car car => UnityEngine.Object.FindObjectsOfType<Car>().First(c => c.gameObject.activeInHierarchy);

    [Fact]
    public void aLevelStartedFromCarSelectDrivesOnTheGoKeyCollectsCoinsAndFinishesWon() {
      play(1);
      Assert.Equal("screen: Play Drasator World 1 Level 1", last);
      var results = new List<LevelCompletedData>();
      ps.finished.subscribe(new DisposableTracker(), results.Add);
      var start = car.body.position;
      var camera = ps.camera.transform;
      var startY = camera.position.y;
      host.wait(1);
      Assert.Equal(start.x, car.body.position.x, 2);
      host.hold("Space", 1);
      Assert.True(car.body.position.x > start.x + 10);
      var left = UnityEngine.Object.FindObjectsOfType<BoxCollider2D>().Count(c => c.CompareTag("coin"));
      Assert.InRange(left, 3, 5);
      Assert.Equal(50 + 6 - left, coins); // each coin taken is in the total at once
      // The track's camera triggers: the camera chases a lookout far ahead, comes back to the car, then rises.
      Assert.True(camera.position.x > car.body.position.x + 20);
      host.hold("Space", 1.5f);
      Assert.InRange(camera.position.x - car.body.position.x, 2, 8);
      Assert.True(camera.position.y > startY + 1.5f);
      host.hold("Space", 1.5f);
      Assert.Equal("screen: Level Finished", last);
      // The first race's checkpoints.
      foreach (var a in new[] { "FirstFireSkip", "FirstElevatorCleared", "FirstBehindTheWallsCleared" })
        Assert.Contains($"[INFO] [LORVARELAnalytics] first_race {{action={a}}}", logs);
      var data = results.Single();
      Assert.True(data.won);
      Assert.Equal(6, data.coins);
      Assert.InRange(data.time, 4.5f, 5.5f); // from the level's start, the second before driving too
      Assert.Empty(errors);
    }

    // Boosts unlock with world 2: the picker offers the boost and the race waits; the boost (key B) works, then waits its cooldown.
    [Fact]
    public void theBoostPickerHoldsTheRaceAndTheBoostWorksAgainAfterItsCooldown() {
      play(1, ("permanent|Drasator World 2", 1));
      var picker = UnityEngine.Object.FindObjectOfType<BoostPopup>();
      Assert.Equal(new[] { "Boost" }, picker.buttons.Where(b => b.gameObject.activeSelf).Select(b => b.name));
      var x = car.body.position.x;
      host.hold("Space", 1);
      Assert.Equal(x, car.body.position.x, 2);
      host.click("Boost");
      Assert.False(picker.gameObject.activeSelf);
      var c = car;
      host.key("B");
      Assert.Equal(30, c.maxSpeed); // the turbo: half as fast again, for 2 s
      host.wait(2);
      Assert.Equal(20, c.maxSpeed);
      host.key("B");
      Assert.Equal(20, c.maxSpeed); // 15 s at level 0
      host.wait(12.5f);
      host.key("B");
      Assert.Equal(30, c.maxSpeed);
      Assert.Empty(errors);
    }

    // Level 3: a wall in the way, with a Drasator event (a punch) in reach before it; then a gap.
    [Fact]
    public void theEventButtonShowsInReachOfAnEventAndItsPunchTakesTheWallAway() {
      play(3, ("completed|Drasator World 1", 2));
      Assert.DoesNotContain("[eventButton]", host.look());
      host.hold("Space", 1);
      Assert.Contains("[eventButton]", host.look());
      Assert.Equal(0, Time.timeScale); // the race waits for the press
      host.wait(1.5f);
      Assert.NotNull(GameObject.Find("forcer/animatedHand")); // and a hand shows it
      var wall = GameObject.Find("wall");
      host.click("eventButton");
      Assert.Equal(1, Time.timeScale);
      Assert.True(wall.activeSelf); // the Drasator punches for a second
      host.wait(1);
      Assert.False(wall.activeSelf);
      host.hold("Space", 1);
      Assert.True(car.body.position.x > 30);
      Assert.Empty(errors);
    }

    [Fact]
    public void pauseFreezesTheRaceAndItsPanelResumesRestartsAndGoesHome() {
      play(1);
      host.hold("Space", 0.5f);
      host.click("pause");
      var x = car.body.position.x;
      Assert.Equal(0, Time.timeScale);
      Assert.Contains("[pause] [restart] [home] [resume]", host.look());
      host.hold("Space", 1);
      Assert.Equal(x, car.body.position.x);
      host.click("resume");
      Assert.Equal(1, Time.timeScale);
      Assert.True(car.body.position.x > x);
      host.key("Escape");
      host.click("restart");
      Assert.Equal(new[] { "screen: Level Select", "screen: Play Drasator World 1 Level 1" }, seen.TakeLast(2));
      Assert.Equal(2, car.body.position.x, 1);
      Assert.Equal(1, Time.timeScale);
      host.key("Escape");
      host.click("home");
      Assert.Equal("screen: Start", last);
      Assert.Equal(1, Time.timeScale);
      Assert.Empty(errors);
    }

    // Level 3 from its start into the gap (past the wall, punched away), with a car that has its own engine sound or not.
    void fallIntoTheGap(int coins, bool carAudio = true) {
      play(3, ("completed|Drasator World 1", 2), ("currency-total", coins));
      if (!carAudio) car.carSprites.customAudio = null;
      host.hold("Space", 1);
      host.click("eventButton");
      host.wait(1);
      host.hold("Space", 3);
    }

    [Fact]
    public void fallingBelowTheDeathLineOpensTheReviveAndCoinsPutTheCarBackOnTheFarSide() {
      fallIntoTheGap(50, carAudio: false);
      Assert.Equal("screen: Revive", last);
      Assert.Equal(PlayScreen.PlayState.LOST, ps.state.value);
      Assert.Contains("texts: 48", host.look());
      host.click("reviveButton");
      host.wait(0.4f);
      Assert.Equal("screen: Play Drasator World 1 Level 3", last);
      Assert.Equal(50 + 3 - 48, coins);
      Assert.InRange(car.body.position.x, 82, 90); // the far part's start
      Assert.Equal(1, car.body.position.y, 1);
      host.hold("Space", 3);
      Assert.Equal("screen: Level Finished", last);
      Assert.Empty(errors);
    }

    [Fact]
    public void withTooFewCoinsTheReviveOffersMoreCoinsWithNoAdThereIsNoWatchAdAndCancelEndsTheRaceLost() {
      fallIntoTheGap(10);
      var results = new List<LevelCompletedData>();
      ps.finished.subscribe(new DisposableTracker(), results.Add);
      Assert.DoesNotContain("watchAdButton", host.look());
      host.click("reviveButton");
      host.wait(0.4f);
      Assert.Equal("dialog: Not enough coins. Do you want to buy more? [Yes] [No]", last);
      host.click("No");
      Assert.Equal(13, coins);
      Assert.Equal(Vector3.one, host.find("reviveButton").transform.localScale); // the tap's squash and stretch is over
      host.click("cancelButton");
      Assert.Equal("screen: Level Finished", last);
      Assert.False(results.Single().won);
      Assert.Empty(errors);
    }
  }
}
