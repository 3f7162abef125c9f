/*
 * Adds a game-specific layer on top of ScreensInitPart: it hands the shop, daily rewards and
 * cloned lottery and buy-box screens to the base, and adds coin-store, lottery and leaderboard
 * buttons to the additional buttons panel. Button clicks either change screens directly or push
 * screen events, which handleScreenEvent receives after the base has declined them. screenChanged
 * shows or hides the coin view and these buttons for each newly active screen. Rewarded-video
 * requests from the revive and level-finished screens are answered by tryShowRewarded, which tries
 * Nazara ads before lorvarel ads.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Adventure;
using Assets.Code.Currency;
using Assets.Code.Daily;
using Assets.Code.Endless;
using Assets.Code.GameType;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Energy;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.Lottery;
using Assets.Code.Screens.Unlock;
using Assets.Code.Sound;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Components.MouseCursor;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.nazara;
using com.beltelor.LORVARELGame.Purchases.IAP;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELGame.Util;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Unity.Dialogs;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Screen = Assets.Code.Screens.Screen;

namespace Assets.Code.Init {
  public class ScreensInitPartFKR : ScreensInitPart {
    protected readonly GameCoinsModel gameCoins;
    protected readonly GameCoinsView gameCoinsView;

    /// <summary>
    /// Decides which screens show the coin counter; screenChanged applies it on every screen
    /// change. It is protected and not readonly, so a subclass can replace it.
    /// </summary>
    protected Predicate<Screen> showResourceSystems = (s) =>
      s is LotteryScreen || s is IHasBuyWithCoinsButton || s is ShopScreen ||
      s is BuyBoxScreen || s is StartScreen || s is WorldSelectScreen || s is LevelSelectScreenForwarder ||
      s is PlayScreen || s is ReviveScreen || s is CarSelectScreenForwarder || s is LevelFinishedScreenForwarder ||
      s is CarUnlockScreen;

    private readonly DataForGameTypeFKR gameData;
    public readonly ShopScreen shopScreen;
    protected readonly RectTransform achievementsButton;
    private readonly RectTransform shoppingcartButton;
    /// <summary>
    /// Makes the AE_FirstRace revive report fire once per instance: whichever of revive or
    /// revive-cancel happens first sets it, and later events of either kind skip the report.
    /// </summary>
    private bool reviveEventEmitted;
    /// <summary>
    /// One lottery instance backs the lottery screen, the buy-box price and the coin check in
    /// handleScreenEvent, so all three agree on the box price.
    /// </summary>
    readonly Lottery lottery = new Lottery();
    readonly LotteryScreen lotteryScreen;
    readonly BuyBoxButton lotteryButton;

    public ScreensInitPartFKR(
      DataForGameTypeFKR gameData,
      ImmutableArray<WorldModel> wModels, ScreensBinding screens, Camera canvasCamera,
      ControllerMouseCursor.Init controllerMouseCursor, IRxRef<bool> cmcInScreens, 
      Option<RateUs> rateUs, RectTransform additionalButtonsPanel, IRxRef<WorldModel> selectedWorld,
      AdsInitPart adsPart, Ferr2DT_PathTerrain menuTerrain, ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens,
      LORVARELAnalytics analytics, ITLPIAB iab, DialogFactory dialogFactory,
      GameCoinsModel gameCoins, GameCoinsView gameCoinsView, ShopScreen shopScreen, DailyRewards dailyRewards,
      Promise<IRxVal<bool>> inBuyScreenPromise,
      Future<Texture2D> mainLogoTextureReplacement, IDelayedInitSubsystem<LORVARELConfig> lorvarelConfig,
      DataCollectionConsent lawSet
    ) : base(
      gameData, wModels, screens,
      rateUs, additionalButtonsPanel, selectedWorld, adsPart,
      menuTerrain, buyWholeGameScreens,
      analytics, iab, dialogFactory, mainLogoTextureReplacement, lorvarelConfig, lawSet,
      F.t(gameCoins, gameCoinsView).some(),
      new Screen[] { shopScreen, dailyRewards, gameData.currencyModule.lotteryScreen.clone(), gameData.currencyModule.buyBoxScreen.clone() }
    ) {
      this.gameData = gameData;
      this.gameCoins = gameCoins;
      this.gameCoinsView = gameCoinsView;
      this.shopScreen = shopScreen;

      // The promise resolves to a value that is true only while the shop screen or a PlayScreen is
      // the active screen.
      inBuyScreenPromise.complete(
        sc.active.map((s) => s == shopScreen || s is PlayScreen)
      );
      
      achievementsButton = gameData.gamePrefabs.leaderBoardButton
        .clone(parent: additionalButtonsPanel);
      
      shoppingcartButton = gameData.gamePrefabs.shoppingcartButton
        .clone(parent: additionalButtonsPanel);
      
      // The click only reports analytics and pushes an event; the shop itself is opened by the
      // ScreenEventOpenShop branch of handleScreenEvent.
      shoppingcartButton.gameObject.uiClick()
        .subscribe(shoppingcartButton.gameObject, _ => {
          analytics.report(
            new AE_DrasatorHomeScreen(
              DrasatorPrefs.instance, AE_DrasatorHomeScreen.Action.TapStore
            )
          );
          sc.eventStream.push(
            new ScreenEventOpenShop(
              ScreenEventOpenShop.Tab.Coins
            )
          );
        });

      // The lottery button opens the surprise box offer; buying the box opens the lottery.
      lotteryScreen = screens.allScreens.OfType<LotteryScreen>().First().init(gameCoins, gameCoinsView, lottery);
      // First() throws if screens.allScreens holds no BuyBoxScreen, and the same applies to the
      // LotteryScreen lookup above, so both screens must be registered before construction.
      var buyBoxScreen = screens.allScreens.OfType<BuyBoxScreen>().First().init(lottery.boxPrice);
      lotteryButton = gameData.currencyModule.lotteryButton.clone(parent: additionalButtonsPanel);
      lotteryButton.gameObject.uiClick().subscribe(lotteryButton.gameObject, _ => {
        sc.changeScreen(buyBoxScreen);
        // The screen change comes first, then the box animates out from the lottery button's
        // position.
        buyBoxScreen.showAnimated(lotteryButton.transform);
      });
    }

    public override void init(
      IRxRef<bool> cmcInScreens, WorldSelectScreen screen, Camera canvasCamera,
      IRxVal<ScreenPosition> mouse
    ) {
      // Base init runs first; after it, the incentivized-show streams of both screens are merged,
      // and each item is tagged with its screen's analytics name.
      base.init(cmcInScreens, screen, canvasCamera, mouse);
      
      screens.revive.showIncentivized
        .map((p) => F.t(p, screens.revive.analyticsScreenName))
        .join(
          screens.levelFinished.showIncentivized
            .map((p) => F.t(p, screens.levelFinished.analyticsScreenName))
        )
        .subscribe(screen.gameObject, (t) => {
          var p = t._1;
          var analyticsName = t._2;
          // The promise gets an Option: none when no ad network is configured, otherwise a future
          // that is true when the video was watched.
          p.complete(tryShowRewarded(analyticsName));
        });
      
      screens.revive.init(gameCoins);
    }

    /// <summary>
    /// Nazara ads take precedence: if that option is set, lorvarel ads are never tried. The result
    /// is none only when neither network is configured, and callers then get no future at all.
    /// </summary>
    Option<Future<bool>> tryShowRewarded(string analyticsName) {
      // Iterating an Option runs the body at most once, so the return inside acts as "if present,
      // use it and stop".
      foreach (var api in adsPart.nazaraAds) {
        return showNazaraVideo(api);
      }
      
      foreach (var api in adsPart.lorvarelAds) {
        return api.showRewarded(analyticsName)
          .map(result => result.videoWatched);
      }

      return F.none<Future<bool>>();
    }

    /// <summary>
    /// Returns none when Nazara reports no video available. Because tryShowRewarded has already
    /// committed to Nazara at that point, lorvarel ads are not tried as a fallback.
    /// </summary>
    Option<Future<bool>> showNazaraVideo(INazaraApi api) {
      if (api.isVideoAvailable()) {
        // The ad-invoked flag is set before the video starts, not when it finishes.
        sc.setAdInvokedToTrue();

        var result = api.showVideo();
        result.onComplete(reason =>
          analytics.report(
            new AE_AdShown(
              gameCoins.coins, highestWorldLevelUnlocked(), selectedCar, sc.active.value, DrasatorPrefs.instance.isPayingUser,
              AE_AdShown.ShownAdType.Video, AE_AdShown.ShownAdVideoType.Reward,
              reason.reason == NazaraApi.AdCloseReason.COMPLETED 
                ? AE_AdShown.ShownAdVideoAction.Click 
                : AE_AdShown.ShownAdVideoAction.Show,
              errorMessage: reason.errorInBetween,
              adNetwork: reason.adNetwork
            )
          )
        );

        return result.map(reason => reason.reason == NazaraApi.AdCloseReason.COMPLETED).some();
      }

      return Option<Future<bool>>.None;
    }

    /// <summary>
    /// The base gets the first chance at every event. Returning true means the event was consumed;
    /// false lets it go unhandled.
    /// </summary>
    protected override bool handleScreenEvent(ScreenEvent evt) {
      if (base.handleScreenEvent(evt)) return true;

      if (evt is ScreenEventBuyBoxClicked) {
        // Example: with 40 coins and a box price of 50, this re-enters with
        // ScreenEventNeedMoreCoins and returns that branch's true. With exactly 50 coins the
        // purchase goes ahead.
        if (gameCoins.coins < lottery.boxPrice) return handleScreenEvent(ScreenEventNeedMoreCoins.instance);
        // Going back first leaves the buy-box screen, and only then does the lottery screen open
        // and start playing.
        sc.back();
        sc.changeScreen(lotteryScreen);
        lotteryScreen.play();
        return true;
      }

      if (evt is ScreenEventNeedMoreCoins) {
        // When a billing value is present, the dialog can lead into the coins tab of the shop if
        // its result is true. Otherwise only an informational notice is shown.
        if (iab.billingSupported.value.flatten().isSome) {
          BuyBoxScreen.notEnoughCoinsDialog(dialogFactory)
            .onComplete(result => {
              if (result)
                sc.eventStream.push(
                  new ScreenEventOpenShop(
                  ScreenEventOpenShop.Tab.Coins
                ));
            });
        }
        else {
          BuyBoxScreen.notEnoughCoinsInfo(dialogFactory);
        }
        return true;
      }

      if (evt is ScreenEventRevive) {
        sc.backTo(screens.play);
        // The game goes back to the play screen and continues before the analytics are built, so
        // the missionCompleted value read for the report comes from the continued game.
        screens.play.continueGame();
        // Mission data exists only for Drasator game data; for any other game type it is built
        // from none.
        var missionData = MissionData.fromMissionData(
          F.opt(gameData as DataForGameTypeDrasator)
          .flatMap(data => 
          data.playerMissions.currentMission(
            highestWorldLevelUnlocked())),
          screens.play.missionCompleted);
        // Any revive type other than AD is reported as a revive paid with coins.
        if (((ScreenEventRevive) evt).type == ScreenEventRevive.ReviveType.AD)
        {
          analytics.report(new AE_ReviveByAd(raceEventAnalyticsData, missionData));
        }
        else
        {
          analytics.report(new AE_ReviveByCoins(raceEventAnalyticsData, missionData));
        }
        if (!reviveEventEmitted)
        {
          reviveEventEmitted = true;
          analytics.report(AE_FirstRace.Action.Revived, true);
        }
        return true;
      }

      if (evt is ScreenEventCancelRevive)
      {
        // Cancelling resumes play and then immediately ends the level as not completed.
        sc.backTo(screens.play);
        screens.play.resume();
        screens.play.levelEnded(false);
        if (!reviveEventEmitted)
        {
          reviveEventEmitted = true;
          analytics.report(AE_FirstRace.Action.ReviveCanceled, true);
        }
        return true;
      }

      // For each Nazara API (at most one), an interstitial is started before the revive screen
      // opens. The screen change does not wait for the ad or depend on it.
      if (evt is ScreenEventOpenReviveScreen) {
        // The revive screen opens without waiting for this interstitial to finish.
        foreach (var nazaraApi in adsPart.nazaraAds) {
          sc.setAdInvokedToTrue();
          nazaraApi.showAd().onComplete(result => reportView(AE_AdShown.ShownAdType.Interstitial, result));
        }

        sc.changeScreen(screens.revive);
        return true;
      }

      // Every shop event is consumed, including ones with an unknown tab, which are only logged.
      if (evt is ScreenEventOpenShop) {
        var tab = ((ScreenEventOpenShop)evt).tab;
        switch (tab) {
          case ScreenEventOpenShop.Tab.Coins:
          sc.changeScreen(shopScreen);
          shopScreen.switchTabs(ShopScreen.Tab.COINS);
          break;
          case ScreenEventOpenShop.Tab.Energy:
          toEnergyRefillScreen();
          break;
          default:
          Log.d.error($"Invalid ScreenEventOpenShop.Tab value: {tab}");
          break;
        }
        return true;
      }

      return false;
    }

    /// <summary>
    /// Opens the shop and then switches to the energy tab; it also serves the Energy tab of
    /// ScreenEventOpenShop.
    /// </summary>
    protected void toEnergyRefillScreen()
    {
      sc.changeScreen(shopScreen);
      shopScreen.switchTabs(ShopScreen.Tab.ENERGY);
    }

    protected override bool hideBackButton(Screen s) {
      // Beyond the base rules, the lottery screen never shows a back button.
      return base.hideBackButton(s) || s is LotteryScreen;
    }

    protected override void screenChanged(Screen screen) {
      base.screenChanged(screen);

      // The mission popup survives only onto the level-finished screen; any other screen hides it.
      if (!(screen is LevelFinishedScreenForwarder)) screens.missionPopup.hide();

      gameCoinsView.gameObject.SetActive(showResourceSystems(screen));
      backButton.gameObject.SetActive(!hideBackButton(screen));
      shoppingcartButton.gameObject.SetActive(screen is StartScreen && !Defines.FIRE_TV);
      lotteryButton.gameObject.SetActive(screen is StartScreen);
      // The leaderboard button appears only on the start screen, and only when the build's IAP
      // store is a Samsung store.
      achievementsButton.gameObject.SetActive(
        screen is StartScreen &&
        GeneratedBuildInfo.iapStore.exists(store => store.storeKind == StoreKind.Samsung)
      );
    }

    /// <summary>
    /// The completion is recorded on the selected world before the level-finished screen is
    /// refreshed. The refresh is given no advanced result, the coin model and view, and a callback
    /// that does nothing.
    /// </summary>
    protected override void onLevelCompleted(LevelCompletedData data, Option<uint> nextWorldUnlocked) {
      selectedWorld.value.levelCompleted(selectedLevelNumber, data);
      screens.levelFinished.refresh(
        selectedLevelNumber, data, F.none<AdvancedLevelResult>(),
        F.t(gameCoins, gameCoinsView).some(),
        nextWorldUnlocked,
        (b, b1) => { }
      );
    }
  }
}
