/*
 * Each test drives the game through the host by clicking controls by name, then checks the printed
 * screens and dialogs, the prefs and the log lines that HostTest collects. A second boot() in one
 * test is a new session on the same prefs file, which is how the daily reward, the saved settings
 * and stored purchases are reached. The TLPIAB and LORVARELAds test switches change whether
 * billing completes and whether an ad is available, and HostTest's Dispose sets them back to
 * false. The coin checks count from the 50 coins a new player has.
 */
using System.Linq;
using Assets.Code;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests {
  // The shop and purchases, and the services around the menus: daily reward, settings, about, Play Games, ads,
  // analytics, debug console.
  public class ServicesTests : HostTest {
    void clicks(params string[] names) { foreach (var n in names) host.click(n); }

    [Fact]
    public void notEnoughCoinsLeadsToTheShopWhereAPackIsPaidOnlyWhenBillingCompletesIt() {
      boot();
      // nextButton moves off the first car; playing that car leads to a question whose Yes, with
      // only the starting coins, brings the buy-more dialog.
      clicks("start", "Drasator World 1", "Level 1", "nextButton", "playButton", "Yes");
      Assert.Equal("dialog: Not enough coins. Do you want to buy more? [Yes] [No]", last);
      host.click("Yes");
      Assert.Equal("Shop", screen);
      Assert.Contains("[pack1 \"1000 $0.99\"] [pack2 \"5000 $3.99\"]", host.look());
      host.click("pack1");
      // While testCompletePurchases is false, billing does not complete the purchase, so a failure
      // dialog shows and no coins are paid.
      Assert.Equal("dialog: Purchase failed Please try again later. [Close]", last);
      host.click("Close");
      Assert.Equal(50, coins);

      TLPIAB.testCompletePurchases = true;
      host.click("pack2");
      // Once completion is switched on, pack2's 5000 coins are added to the 50 at once, and no
      // popup is left open.
      Assert.Equal(5050, coins);
      Assert.Empty(host.popups);
      host.click("closeButton");
      // Closing the shop goes back to car select, where the shop was opened from.
      Assert.Equal("Car Select", screen);
      Assert.Empty(errors);
    }

    [Fact]
    public void buyingEverythingSetsPurchasedAllAndMakesEveryWorldAndCarPlayable() {
      boot();
      host.click("start");
      Assert.False(main.noAds.gameObject.activeSelf);
      // The code never shows the buy-all offer (ScreensInitPart.buyAllSetActive): the test presses it.
      TLPIAB.testCompletePurchases = true;
      main.buyWholeGameScreens.Single().buyAllContent.OnPointerClick(null);
      // The click's effects are given GameHost.Reaction seconds before completion is switched off
      // again, so later clicks buy nothing.
      host.wait(GameHost.Reaction);
      TLPIAB.testCompletePurchases = false;
      Assert.Equal(1, PlayerPrefs.GetInt("purchased-all"));
      Assert.Equal("World Select", screen);
      host.click("Drasator World 6");
      Assert.Equal("Level Select", screen);

      // In a new session, world 5 and a car two steps past the first play with no purchase prompt,
      // and the coins stay at 50.
      boot();
      clicks("start", "close", "Drasator World 5", "Level 1", "nextButton", "nextButton", "playButton");
      Assert.Equal("Play Drasator World 5 Level 1", screen);
      Assert.Equal(50, coins);
      Assert.Empty(errors);
    }

    [Fact]
    public void theDailyRewardShowsAfterTheFirstSessionAndPaysOncePerDay() {
      boot();
      host.click("start");
      Assert.Equal("World Select", screen);
      // The second session shows the reward, and claiming it takes 50 to 90.
      boot();
      host.click("start");
      Assert.Equal("Daily Rewards", screen);
      host.click("claim");
      Assert.Equal(("World Select", 90), (screen, coins));
      // Going back and starting again in the same session skips the reward.
      clicks("backButton", "start");
      Assert.Equal("World Select", screen);

      // The debug console moves the last play day back one day, so the next boot counts as a new
      // day and pays again: 90 + 80 = 170.
      host.console("DailyRewards/Set last play day yesterday");
      boot();
      clicks("start", "claim");
      Assert.Equal(170, coins);
      Assert.Empty(errors);
    }

    [Fact]
    public void settingsSwitchMusicSoundsAndTiltAndKeepThemAfterARestart() {
      boot();
      clicks("settingsButton", "music", "sound", "tilt");
      Assert.Contains("[music \"off\"] [sound \"off\"] [tilt \"on\"] [buttons \"off\"] [restorePurchases] [close] [about]", host.look());
      Assert.False(main.backgroundAudio.isPlaying);
      host.click("about");
      Assert.Equal("About", screen);
      host.click("close");
      Assert.Equal("Settings", screen);

      // A new boot reads the switches back from the prefs file.
      boot();
      Assert.False(main.backgroundAudio.isPlaying);
      Assert.True(Settings.accelerometerControls.value);
      clicks("start", "close");
      play(1);
      var engine = Object.FindObjectOfType<CarAudio>().GetComponent<AudioSource>();
      // The engine source still plays, but at volume 0.
      Assert.Equal((true, 0f), (engine.isPlaying, engine.volume));
      Assert.Empty(errors);
    }

    [Fact]
    public void aboutOpensTheLinksAndOptsOutOfDataCollectionOnlyAfterAsking() {
      boot();
      clicks("settingsButton", "about", "termsOfService", "privacyPolicy");
      Assert.Equal(new[] { "http://kids-studio.example/KidsTermOfUse.html", "http://kids-studio.example/KidsPrivacyPolicy.html" },
        Application.openedUrls);
      // Answering No leaves data collection on and prints nothing more, so the question is still
      // the last line seen.
      clicks("dataCollection", "No");
      Assert.StartsWith("dialog: Are you sure you want to opt-out of data collection?", seen[^1]);
      host.click("dataCollection");
      host.click("Yes");
      Assert.Equal("dialog: Opt-out successful.  Please restart the game for it to fully take effect. [Close]", last);
      host.click("Close");
      Assert.Contains("[dataCollection \"off\"]", host.look());
      host.click("close");
      // After the opt-out, screen views are still logged but marked as not sent.
      Assert.EndsWith("screen_view {screen=Settings} (data collection off: not sent)", logs.Last(l => l.Contains("screen_view")));

      clicks("about", "privacySettings");
      Assert.StartsWith("gate: We and our partners use your data", last);
      // Escape closes the consent gate with no answer given, back on About with no popup open.
      host.key("Escape");
      Assert.Equal(("About", 0), (screen, host.popups.Count()));
      clicks("privacySettings", "decline");
      Assert.Equal(0, PlayerPrefs.GetInt("gdpr-consent"));
      Assert.Empty(errors);
    }

    [Fact]
    public void theLeaderboardFindsNoPlayerSignedInSoPlayGamesCountsAsDeclined() {
      boot();
      clicks("start", "Drasator World 1", "leaderboardForwarder");
      Assert.Equal(1, PlayerPrefs.GetInt("declined_gps"));
      // GpsAchievements retries once after reconnecting and lets the second failure through.
      Assert.Contains("Not signed in when calling API", errors.Single());
      logs.Clear();
      // Once the decline is stored, a new boot logs nothing from Play Games.
      boot();
      Assert.DoesNotContain(logs, l => l.Contains("[Play Games]"));
    }

    [Fact]
    public void fromTheThirdSessionAnInterstitialFollowsAFinishedLevelWhenThereIsOne() {
      toWorldSelect(("drasator|sessions", 2)); // two sessions before this one
      play(1);
      // Holding the go key for 8 s drives to the finish.
      host.hold("Space", 8);
      Assert.Equal("Level Finished", screen);
      Assert.Contains("[INFO] [LORVARELAds] interstitial on Level Finished: no ad to show", logs);
      LORVARELAds.testAvailable = true;
      host.click("restart");
      host.hold("Space", 8);
      // With testAvailable on, the next finish shows the interstitial.
      Assert.Contains("[INFO] [LORVARELAds] interstitial on Level Finished: shown", logs);
      Assert.Empty(errors);
    }

    [Fact]
    public void analyticsLogTheScreensAndTheSessionEndWhenTheAppGoesToTheBackground() {
      boot();
      host.click("start");
      // Pausing the application ends the session, so game_end_session is the last line logged.
      Engine.applicationPause(true);
      Assert.Contains("[INFO] [LORVARELAnalytics] screen_view {screen=World Select}", logs);
      Assert.StartsWith("[INFO] [LORVARELAnalytics] game_end_session {screen=World Select, seconds=", logs.Last());
    }

    [Fact]
    public void theDebugConsolesAddCoinsEntryAdds2500Coins() {
      boot();
      Assert.Contains("console: GameCoinsModel/Add coins", host.console().Split('\n'));
      // 2500 coins are added to the starting 50.
      Assert.Equal("console: GameCoinsModel/Add coins -> 2550", host.console("GameCoinsModel/Add coins"));
      Assert.Equal(2550, coins);
      Assert.Empty(errors);
    }
  }
}
