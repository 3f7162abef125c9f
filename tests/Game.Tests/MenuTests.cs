/*
 * Drives the game's menus through a HostTest host by clicks, key presses and typing, then checks
 * the shown screen name, the last dialog text, the coins and the logged errors. boot can take
 * saved values such as ("currency-total", 600), and the coin asserts show these become the
 * starting state. The steps in each test follow the path a player would take, and each step relies
 * on the screen and saved state the previous one left, so their order matters.
 */
using System.Linq;
using Assets.Code.Screens;
using UnityEngine;
using Xunit;
using BoostType = Assets.Code.Screens.PlayUI.DrasatorPlayUI.BoostType;

namespace Game.Tests {
  // The menus as a player moves through them: screens and Back, worlds, levels, cars, boosts.
  public class MenuTests : HostTest {
    [Fact]
    public void backPopsTheHistoryAndOnTheStartScreenAsksToQuit() {
      boot();
      host.click("start");
      host.click("Drasator World 1");
      Assert.Equal("Level Select", screen);
      host.key("Escape");
      Assert.Equal("World Select", screen);
      host.click("backButton");
      Assert.Equal("Start", screen);

      host.key("Escape");
      Assert.Equal("dialog: Do you want to quit the game? [Yes] [No]", last);
      host.key("Escape"); // the dialog takes Back: it closes as No
      Assert.Empty(host.popups);
      Assert.Equal("Start", screen);
      // Each answer is checked on a freshly opened dialog: No leaves the game running on Start,
      // and only Yes sets host.quit.
      host.key("Escape");
      host.click("No");
      Assert.False(host.quit);
      Assert.Equal("Start", screen);
      host.key("Escape");
      host.click("Yes");
      Assert.True(host.quit);
      Assert.Empty(errors);
    }

    [Fact]
    public void backWhileTheGameLoadsQuitsOnTheEmptyHistory() {
      host.boot(prefsFile);
      host.type("birthDate", "1990-01-01");
      host.click("accept");
      Engine.click(host.find("accept"));
      // The loop runs at most 600 frames. If LoadingScreen never shows, it still ends, and the
      // quit assert below decides the test.
      for (var i = 0; i < 600 && !(host.screen is LoadingScreen); i++) host.step();
      // The key is pressed on the engine's input directly, and 0.1 s is given for the Back
      // handling to run before host.quit is read.
      Input.pressKey(KeyCode.Escape);
      host.wait(0.1f);
      Assert.True(host.quit);
    }

    [Fact]
    public void aLockedWorldSaysWhatUnlocksIt() {
      toWorldSelect();
      host.click("Drasator World 2");
      Assert.Equal("dialog: To unlock this world finish Drasator World 1 [Close]", last);
      Assert.Equal("World Select", screen);
      Assert.Empty(errors);
    }

    [Fact]
    public void aLevelPastTheCompletedOnesIsNotStartedAndALockedCarIsBoughtWithCoins() {
      boot(("currency-total", 600));
      host.click("start");
      host.click("Drasator World 1");
      // Level 2 lies past the completed levels, of which there are none yet, so the click does not
      // leave Level Select.
      host.click("Level 2");
      Assert.Equal("Level Select", screen);
      host.click("Level 1");
      Assert.Equal("Car Select", screen);
      // nextButton moves to a locked car. Play offers it for 500, and Yes leaves 600 − 500 = 100
      // coins.
      host.click("nextButton");
      host.click("playButton");
      Assert.Equal("dialog: Do you want to buy this car for 500? [Yes] [No]", last);
      host.click("Yes");
      Assert.Equal(100, coins);

      // Booting a second time keeps the saved state, which is why the coins below are still 100.
      boot();
      host.click("start");
      host.click("close"); // the second session: the daily reward first
      host.click("Drasator World 1");
      host.click("Level 1");
      host.click("playButton"); // no car saved yet (the bought one was not played): the world's unlocked car
      Assert.Equal("Jeep(Clone)", Object.FindObjectsOfType<Assets.Code.CarSprites>().Single().name);
      host.key("Escape");
      host.click("home");
      host.click("start");
      host.click("close"); // the daily reward, still not taken
      host.click("Drasator World 1");
      host.click("Level 1");
      // prevButton goes back to the bought car, which plays without another offer.
      host.click("prevButton");
      host.click("playButton"); // the bought car is kept: it starts the level
      Assert.Equal("Play Drasator World 1 Level 1", screen);
      Assert.Equal("Buggy(Clone)", Object.FindObjectsOfType<Assets.Code.CarSprites>().Single().name);
      // The purchase was charged once, so playing the bought car leaves the 100 coins unchanged.
      Assert.Equal(100, coins);
    }

    [Fact]
    public void aBoostLevelsUpForItsPriceUntilTheCoinsRunOut() {
      // The "permanent|Drasator World 2" value opens World 2 without buying it, and 40 coins
      // covers one level-up of 20 but not the next of 30.
      boot(("permanent|Drasator World 2", 1), ("currency-total", 40));
      host.click("start");
      host.click("Drasator World 2");
      host.click("Level 1");
      var look = host.look(); // world 2 unlocks the boost; world 3, still locked, the brake
      Assert.Contains("unlock world Drasator World 3", look);
      Assert.DoesNotContain("unlock world Drasator World 2", look);
      host.click("Boost");
      Assert.Equal("dialog: Do you want to level up Boost for 20 coins? [Yes] [No]", last);
      host.click("Yes");
      // After the 20-coin level-up, 40 − 20 = 20 coins remain. The level is saved under
      // "boost-level|" plus the BoostType's number.
      Assert.Equal((20, 1), (coins, PlayerPrefs.GetInt("boost-level|" + (int) BoostType.BOOST)));
      host.click("Boost");
      Assert.Equal("dialog: Do you want to level up Boost for 30 coins? [Yes] [No]", last);
      host.click("Yes");
      // With 20 coins, Yes on the 30-coin offer leads to the not-enough-coins dialog, and the
      // coins are left unchanged.
      Assert.Equal("dialog: Not enough coins. Do you want to buy more? [Yes] [No]", last);
      Assert.Equal(20, coins);
    }
  }
}
