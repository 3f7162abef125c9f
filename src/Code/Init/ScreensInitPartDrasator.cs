/*
 * Adds a fuel economy and its side systems to the shared screen setup. The constructor wires
 * everything once. Fuel changes drive out-of-energy analytics and a full-tank local notification.
 * Screen changes set the coin animation speed and a cross-promo bubble. Google Play Services
 * sign-in, leaderboard and achievement hooks, IAP tracking and debug-console cheats are also
 * registered, all on a tracker that is never disposed. At run time the base screen flow calls the
 * overrides: loadSelectedLevel blocks a race at zero fuel and otherwise spends one unit,
 * onLevelCompleted can pay fuel back on a win and posts results, and handleScreenEvent serves
 * refill, mission, daily-reward and back-to-start events before falling back to the base handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Currency;
using Assets.Code.Daily;
using Assets.Code.Endless;
using Assets.Code.GameType;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.PlayUI;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Components.MouseCursor;
using com.beltelor.LORVARELGame.nazara;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using com.beltelor.LORVARELGame.Purchases;
using Screen = Assets.Code.Screens.Screen;
using Unlock = Assets.Code.Screens.Unlock;
using Coins = Assets.Code.Screens.Coins;

namespace Assets.Code.Init {
  /// <summary>
  /// Drasator variant of the screen setup. It adds fuel gating, with free, bought or ad-rewarded
  /// refills and a full-tank reminder, plus boosts, missions, daily rewards, cross-promo, Google
  /// Play Services achievements and debug cheats.
  /// </summary>
  public class ScreensInitPartDrasator : ScreensInitPartFKR {
    #region Fields

    /// <summary>
    /// Game-type data that supplies mission state, the list of IAPs and the fuel refill product.
    /// </summary>
    readonly DataForGameTypeDrasator gameData;
    /// <summary>
    /// Fuel model handed to every advanced screen element through screenAction; its currentFuel is
    /// checked against zero to gate races and to tag analytics.
    /// </summary>
    public AdvancedGameModel refillEnergyModel;
    public DailyRewards dailyRewards;
    readonly DailyRewardsModel dailyRewardsModel;
    readonly GameEnergyView gameEnergyView;
    readonly GpsAchievements achievements;

    const string FUEL_NOTIFICATION_TITLE = "Speed Racing";
    const string FUEL_NOTIF_BEGINNING = "Your fuel tank is full! ";
    /// <summary>
    /// One entry is picked at random each time a reminder is scheduled, and it is appended to
    /// FUEL_NOTIF_BEGINNING.
    /// </summary>
    readonly string[] fuel_notif_descriptions = { "Time for a new race!", "Come back and drive!", "The track is waiting for you!" };

    /// <summary>
    /// Preference-backed flag that splits out-of-energy analytics: the first time fuel reaches zero
    /// sends the first-time event and sets it, and every later zero sends the regular event.
    /// </summary>
    PrefVal<bool> outOfEnergyHappened = PrefVal.player.boolean("out-of-energy-happened", false);

    /// <summary>
    /// Kept for the cheats, achievement submission and analytics closures below, which iterate it
    /// directly.
    /// </summary>
    readonly ImmutableArray<WorldModel> wModels;

    #endregion

    /// <summary>
    /// The base constructor has already run, so sc, highestWorldLevelUnlocked and
    /// achievementsButton are usable here. Every subscription below goes to
    /// NeverDisposeDisposableTracker, so each one is set up once and stays live for the object's
    /// lifetime.
    /// </summary>
    public ScreensInitPartDrasator(
      DataForGameTypeDrasator gameData, ImmutableArray<WorldModel> wModels, ScreensBinding screens, Camera canvasCamera,
      ControllerMouseCursor.Init controllerMouseCursor, IRxRef<bool> cmcInScreens, Option<RateUs> rateUs, RectTransform additionalButtonsPanel,
      IRxRef<WorldModel> selectedWorld, AdsInitPart adsPart, Ferr2DT_PathTerrain menuTerrain,
      ImmutableArray<Unlock.IHasBuyWholeGameButton> buyWholeGameScreens, LORVARELAnalytics analytics, ITLPIAB iab, DialogFactory dialogFactory,
      GameCoinsModel gameCoins, GameCoinsView gameCoinsView, Coins.ShopScreen shopScreen, Promise<IRxVal<bool>> inBuyScreenPromise,
      AdvancedGameModel refillEnergyModel, com.beltelor.LORVARELGame.LocalNotifications.ILocalNotifications notifications,
      GameEnergyView gameEnergyView, Future<Texture2D> mainLogoTextureReplacement,
      Dictionary<DrasatorPlayUI.BoostType, DrasatorBoostModel> boostModels, DailyRewards dailyRewards, DailyRewardsModel dailyRewardsModel,
      com.beltelor.LORVARELGame.Init.IDelayedInitSubsystem<com.beltelor.LORVARELGame.Configuration.LORVARELConfig> lorvarelConfig,
      com.beltelor.LORVARELGame.user_consent.DataCollectionConsent lawSet
    ) : base(
      gameData, wModels, screens, canvasCamera, controllerMouseCursor, cmcInScreens, rateUs, additionalButtonsPanel, selectedWorld, adsPart,
      menuTerrain, buyWholeGameScreens, analytics, iab, dialogFactory, gameCoins, gameCoinsView, shopScreen, dailyRewards, inBuyScreenPromise,
      mainLogoTextureReplacement, lorvarelConfig, lawSet
    ) {
      #region Init

      this.wModels = wModels;
      this.gameData = gameData;
      this.refillEnergyModel = refillEnergyModel;
      this.gameEnergyView = gameEnergyView;
      this.dailyRewards = dailyRewards;
      this.dailyRewardsModel = dailyRewardsModel;

      this.dailyRewards.init(
        dailyRewardsModel, gameCoinsView, gameCoins, analytics, sc,
        highestWorldLevelUnlocked, adsPart
      );

      screens.play.initDrasator(boostModels);

      var forever = NeverDisposeDisposableTracker.instance;

      // Change pairs are read as (before, after), so _2 is the new fuel count. This fires whenever
      // fuel lands on zero and reports the selected world's listing title and level.
      refillEnergyModel.currentFuel.changes().subscribe(forever, fuel => {
        if (fuel._2 == 0) {
          if (!outOfEnergyHappened.value) {
            analytics.report(
              new AE_FirstOutOfEnergyEvent(
                selectedWorld.value.binding.iapData.defaultLanguageListing.title, selectedLevelNumber.value
              )
            );
            outOfEnergyHappened.value = true;
          }
          else {
            analytics.report(
              new AE_OutOfEnergyEvent(
                selectedWorld.value.binding.iapData.defaultLanguageListing.title, selectedLevelNumber.value
              )
            );
          }
        }
      });

      // _1 > _2 means fuel just went down. Any earlier reminder is cancelled and a single new one
      // is scheduled for durationToFullyRefill, so the latest spend decides when the full-tank
      // notice fires. Changes that raise fuel leave the scheduled reminder as it is.
      refillEnergyModel.currentFuel.changes().subscribe(forever, fuel => {
        if (fuel._1 > fuel._2) {
          notifications.cancelAll();

          var notificationDescription = FUEL_NOTIF_BEGINNING
                                        + fuel_notif_descriptions.random().getOrElse("");

          notifications.schedule(
            refillEnergyModel.durationToFullyRefill,
            new com.beltelor.LORVARELGame.LocalNotifications.NotificationBasicParams(FUEL_NOTIFICATION_TITLE, notificationDescription)
          );

          if (Log.d.isDebug())
            Log.d.info(
              $"Notification with a title: {FUEL_NOTIFICATION_TITLE}, description: {notificationDescription} " +
              $"scheduled in {refillEnergyModel.durationToFullyRefill.ToString()}"
            );
        }
      });

      // Whenever a boost's unlocked flag changes, the play screen's selected boost switches to
      // that boost. The boost whose flag changed last becomes the current one.
      foreach (var boost in boostModels) {
        boost.Value.unlocked.changes().subscribe(NeverDisposeDisposableTracker.instance, _ => {
          screens.play.boostType.value = boost.Key;
        });
      }

      // Holds the bubble spawned for the current screen; each screen change destroys the held
      // bubble before deciding whether to spawn another.
      Option<FloatingBubble> moreGamesBubble = F.none<FloatingBubble>();
      sc.activeWithChangeData.subscribe(forever, data => {
        // The coin counter animates in 0.1 s during a race and in 2 s on every other screen.
        gameCoinsView.duration = (data.screen is PlayScreen ? .1f : 2f).seconds();

        foreach (var bubble in moreGamesBubble)
          UnityEngine.Object.Destroy(bubble.gameObject);

        moreGamesBubble = moreGamesBubble.none;

        // A bubble is added only on the start and level-finished screens, and only when an ad
        // provider reports cross promo as available. Its click subscription is tracked by the
        // bubble's own GameObject instead of the forever tracker.
        foreach (var nazaraAds in adsPart.ads.rightValue.flatten()) {
          if (nazaraAds.isCrossPromoAvailable()) {
            if (data.screen is StartScreen || data.screen is LevelFinishedScreenForwarder) {
              var floater = UnityEngine.Object.Instantiate(screens.moreGamesBubble);

              floater.transform.SetParent(data.screen.transform, false);

              moreGamesBubble = floater.some();

              floater.uiClick().subscribe(
                floater.gameObject, _ => {
                  // The bubble is only hidden here; the next screen change destroys it through
                  // moreGamesBubble.
                  floater.gameObject.SetActive(false);
                  nazaraAds.showCrossPromo();
                }
              );
            }
          }
        }
      });

      // Read once; the closures below reuse this captured value for the rest of the session.
      bool isFirstSession = DrasatorPrefs.instance.isFirstSession;
      if (isFirstSession) {
        analytics.report(new AE_DrasatorFirstGooglePlayServices(AE_DrasatorFirstGooglePlayServices.Action.PopupShown));
      }

      achievements = new GpsAchievements();

      // Completes with whichever of sign-in, sign-in failure or connection comes first; until then
      // the first session counts as still waiting on Google Play Services.
      var waitingForGps = Future.firstOf(new[] { achievements.onSignIn, achievements.onSignInFailed, achievements.onConnected });
      if (Log.d.isDebug()) Log.d.debug(nameof(waitingForGps));
      waitingForGps.onComplete(_ => {
        if (Log.d.isDebug()) Log.d.debug($"{nameof(waitingForGps)} completed.");
      });

      // Abandonment is reported only in the first session, and only when none of the three sign-in
      // outcomes has completed yet.
      DrasatorAnalytics.onAppAbandoned.subscribe(forever, _ => {
        if (isFirstSession && !waitingForGps.isCompleted) {
          analytics.report(new AE_DrasatorFirstGooglePlayServices(AE_DrasatorFirstGooglePlayServices.Action.AppAbandoned));
        }
      });

      achievements.onSignIn.onComplete(_ => {
        if (isFirstSession) {
          analytics.report(new AE_DrasatorFirstGooglePlayServices(AE_DrasatorFirstGooglePlayServices.Action.SignInCompleted));
        }
      });

      achievements.onSignInFailed.onComplete(_ => {
        if (isFirstSession) {
          analytics.report(new AE_DrasatorFirstGooglePlayServices(AE_DrasatorFirstGooglePlayServices.Action.SignInFailed));
        }
      });

      achievementsButton.gameObject.uiClick().subscribe(
        forever, _ => {
          analytics.report(
            new AE_DrasatorHomeScreen(DrasatorPrefs.instance, AE_DrasatorHomeScreen.Action.TapAchievement)
          );

          achievements.showAchievements();
        }
      );

      // A purchase of any item in the game's IAP list marks the user as having made an IAP.
      foreach (var i in gameData.allIAPs()) {
        iab.getState(i.iap).isPurchased.subscribe(forever, purchased => {
          if (purchased) {
            DrasatorPrefs.instance.userMadeAnIAP();
          }
        });
      }

      // Shared slot passed by ref to subscribeLast on every world change; each click handler
      // captures that world's number for the leaderboard.
      IDisposable sub = F.emptyDisposable;
      selectedWorld.subscribe(
        forever, world => {
          // This hard cast throws InvalidCastException if the level select screen is not a
          // LevelSelectScreenDrasator.
          var levelsPage = (LevelSelectScreenDrasator)screens.levelSelect.currentScreen;

          // The leaderboard button is shown only when the build has an IAP store whose kind is
          // Store.
          levelsPage.leaderboardForwarder.gameObject.SetActive(GeneratedBuildInfo.iapStore.exists(s => s.storeKind == IAP.StoreKind.Store));

          levelsPage.leaderboardForwarder.uiClick().subscribeLast(
            ref sub, _ => {
              analytics.report(
                new AE_LeaderboardEvent(gameCoins.coins, DrasatorPrefs.instance.isPayingUser, AE_LeaderboardEvent.Action.VISIT)
              );
              achievements.showLeaderboard(world.worldNr, true);
            }
          );
        }
      );

      // World-unlock subscriptions are created only after the connection completes; each world
      // then submits its unlock achievement whenever isUnlocked is true.
      achievements.onConnected.onComplete(_ => {
        // Send world unlock achievements.
        foreach (var world in this.wModels) {
          world.isUnlocked.subscribe(
            forever, unlocked => {
              if (unlocked) achievements.submitWorldUnlockAchievement(world.worldNr);
            }
          );
        }
      });

      // Taps from the mission popup's reward button and from the level-finished buttons feed one
      // stream for race-end analytics, together with the mission-completed flag.
      screens.missionPopup.rewardTap.join(screens.levelFinished.buttonTapped)
            .subscribe(
               forever, buttonType => {
                 analytics.report(new AE_RaceEndTap(raceEventAnalyticsData, buttonType, screens.play.missionCompleted));
               }
             );

      // Reports each boost level change with the new level, _2 of the change pair.
      foreach (var boost in boostModels) {
        boost.Value.level.changes().subscribe(
          forever, tpl => { analytics.report(new AE_UpgradeBoost(raceEventAnalyticsData, boost.Key, tpl._2)); }
        );
      }

      // Cars from all worlds are flattened into one sequence. Any change of a car's unlocked flag
      // is reported as an unlock, whichever way the flag moved.
      foreach (var carModel in this.wModels.SelectMany(w => w.carsSkinModels)) {
        carModel.isUnlocked.changes().subscribe(forever, tpl => { analytics.report(new AE_UnlockVehicle(raceEventAnalyticsData, carModel.title)); });
      }

      // Debug-console cheats are registered from the onShow handler.
      DConsole.instance.onShow += (dc) => {
        var r = dc.registrarFor("Drasator");

        r.register(
          "Unlock all worlds", () => {
            foreach (var world in this.wModels)
              world.unlockPermanently();
          }
        );

        r.register(
          "unlock next world", () => {
            // Unlocks only the first world in order that is still locked; when every world is
            // unlocked the option is empty and nothing happens.
            foreach (var world in this.wModels.FirstOrDefault(a => !a.isUnlocked.value).opt())
              world.unlockPermanently();
          }
        );

        r.register(
          "Unlock all levels", () => {
            foreach (var world in this.wModels) {
              // Marks every level as done by setting the completed count to the world's level
              // total.
              world.levelsCompleted.value = world.binding.numberOfLevels;
            }
          }
        );

        r.register("Refill energy", refillEnergyModel.fullRefill);
        r.register("Clear energy", refillEnergyModel.clearEnergy);

        r.register(
          "New random mission", () => {
            // The mission is reset first so that currentMission picks a fresh one for the highest
            // unlocked level.
            gameData.playerMissions.resetMission();
            currentMission.value = gameData.playerMissions.currentMission(highestWorldLevelUnlocked());
          }
        );

        foreach (var boost in boostModels) {
          r.registerNumeric($"{boost.Key} level", boost.Value.level, Numeric.integer, 1);
        }
      };

      #endregion
    }

    /// <summary>
    /// Runs the base setup first. It then hands the fuel model to every IAdvancedScreenElement
    /// under the screen; inactive children are included because of the true argument.
    /// </summary>
    protected override void screenAction(MonoBehaviour screen) {
      base.screenAction(screen);
      foreach (var element in screen.GetComponentsInChildren<IAdvancedScreenElement>(true)) element.initAdvanced(refillEnergyModel);
    }

    #region LevelCompleted

    /// <summary>
    /// A win returns one fuel unit when rewardFuelOnWin is set. Endless mode also submits the
    /// distance as the world's score and opens its leaderboard. Mission data is captured before
    /// currentMission is refreshed at the end, so race-end analytics describe the mission that was
    /// active during this race.
    /// </summary>
    protected override void onLevelCompleted(LevelCompletedData data, Option<uint> nextWorldUnlocked) {
      if (data.won && refillEnergyModel.rewardFuelOnWin) refillEnergyModel.gotFuel();

      if (data.gameMode == EndlessLevel.GameMode.Endless) {
        achievements.submitScore(selectedWorld.value.worldNr, data.distance);
        achievements.showLeaderboard(selectedWorld.value.worldNr, false);
      }

      var advancedResult = selectedWorld.value.levelCompleted(selectedLevelNumber, data);

      var missionData =
        MissionData.fromMissionData(gameData.playerMissions.currentMission(highestWorldLevelUnlocked()), screens.play.missionCompleted);
      // The callback receives the watch-video icon state and sends race-end analytics, including
      // revive spending and counts and whether fuel is now zero.
      screens.levelFinished.refresh(
        selectedLevelNumber, data, advancedResult, F.t(gameCoins, gameCoinsView).some(), nextWorldUnlocked,
        (watchVideoIconShown, watchVideoIconClick) => {
          analytics.report(
            new AE_RaceEnd(
              raceEventAnalyticsData, data.gameMode, gameCoins.coins, missionData, F.none<int>(), data.coins, screens.revive.spentOnRevives,
              screens.revive.revivedForCoinsCount, screens.revive.revivedForAdCount, refillEnergyModel.currentFuel.value == 0,
              Mathf.FloorToInt(data.time), Mathf.FloorToInt(data.distance), data.won, watchVideoIconShown, watchVideoIconClick
            )
          );
        }
      );
      currentMission.value = gameData.playerMissions.currentMission(highestWorldLevelUnlocked());
    }

    #endregion

    #region Back nav
    /// <summary>
    /// The back button is also hidden during a race.
    /// </summary>
    protected override bool hideBackButton(Screen s) => base.hideBackButton(s) || s is PlayScreen;
    #endregion

    #region Screen Event Handling
    /// <summary>
    /// Returns true when the event is handled here and false, after logging, for an unknown refill
    /// mode. Every other event falls through to the base handler.
    /// </summary>
    protected override bool handleScreenEvent(ScreenEvent evt) {
      // Refill event: Free refills at once, Buy goes through billing, and WatchAd shows a rewarded
      // video. Each successful path closes the refill screen with sc.back.
      foreach (var e in (evt as ScreenEventRefillClicked).opt()) {
        if (e.mode == ScreenEventRefillClicked.Mode.Free) {
          refillEnergyModel.fullRefill();
          sc.back();
        }
        else if (e.mode == ScreenEventRefillClicked.Mode.Buy) {
          // billingSupported holds a nested option that is flattened here. With no billing, a
          // connection-problem dialog is shown and no purchase starts.
          iab.billingSupported.value
             .flatMap(_ => _)
             .voidFold(
                () =>
                  dialogFactory.createShortInfo(
                    "Connection problem.\nTry again later.", "Close", ModalDialog.ButtonColor.ORANGE, 200f
                  ), _iab => {
                    PurchasesInitPart.purchaseItem(sc, false, analytics, _iab, gameData.refillFuel, screens, dialogFactory)
                                     .onComplete(
                                       success => {
                                         // Store analytics are sent for both outcomes. Only
                                         // success refills the tank and leaves the screen; failure
                                         // keeps the player on it and reports the refill price in
                                         // cents.
                                         var iapAction = success ? AE_StoreIAP.IAPAction.Success : AE_StoreIAP.IAPAction.Error;

                                         if (success) {
                                           analytics.report(
                                             new AE_BuyEnergyIAP(
                                               WorldModel.countLevelsCompleted(wModels),
                                               gameData.refillFuel.price(_iab.store.storeKind).cents
                                             )
                                           );

                                           refillEnergyModel.fullRefill();
                                           sc.back();
                                         }
                                         else {
                                           analytics.report(
                                             new AE_BuyFailed(
                                               WorldModel.countLevelsCompleted(wModels),
                                               gameData.refillFuel.price(_iab.store.storeKind).cents
                                             )
                                           );
                                         }

                                         // Analytics
                                         analytics.report(
                                           new AE_StoreIAP(
                                             gameCoins.coins, F.none<CarsSkinModel>(), DrasatorPrefs.instance.isPayingUser, AE_StoreIAP.IAPType.WorldIAP,
                                             iapAction, F.none<int>(),
                                             iab.getState(gameData.refillFuel).storePrice.value.map(sku => sku.displayPrice),
                                             highestWorldLevelUnlocked()
                                           )
                                         );
                                       }
                                     );
                  }
                );
        }
        else if (e.mode == ScreenEventRefillClicked.Mode.WatchAd) {
          var showRewardedAction = new Action(() => analytics.report(new AE_BuyEnergyAds(WorldModel.countLevelsCompleted(wModels))));

          // gotFuel is called twice, so a rewarded video grants two units before the refill screen
          // closes.
          Action rewardSuccess = () => {
            refillEnergyModel.gotFuel();
            refillEnergyModel.gotFuel(); // + 1 here
            sc.back();
          };

          // The loop runs only when this provider option holds a value. When that provider has no
          // video ready, the no-videos dialog is shown instead.
          foreach (var nazaraAds in adsPart.nazaraAds) {
            if (nazaraAds.isVideoAvailable()) {
              showRewardedAction();
              sc.setAdInvokedToTrue();
              var result = nazaraAds.showVideo();

              result.onComplete(reason => {
                analytics.report(
                  new AE_AdShown(
                    gameCoins.coins, highestWorldLevelUnlocked(), selectedCar, sc.active.value, DrasatorPrefs.instance.isPayingUser,
                    AE_AdShown.ShownAdType.Video, AE_AdShown.ShownAdVideoType.Reward,
                    reason.reason == NazaraApi.AdCloseReason.COMPLETED
                      ? AE_AdShown.ShownAdVideoAction.Completed
                      : AE_AdShown.ShownAdVideoAction.Closed,
                    reason.errorInBetween, reason.adNetwork
                  )
                );
                // Only a video closed as COMPLETED grants the reward; other close reasons are
                // reported and give nothing.
                if (reason.reason == NazaraApi.AdCloseReason.COMPLETED) {
                  rewardSuccess();
                }
              });
            }
            else {
              dialogFactory.createShortInfo("No videos available.\nTry again later.", "Close", ModalDialog.ButtonColor.ORANGE, 200f);
            }
          }

          // showRewardedAction is reported before the outcome is known. An empty result shows the
          // no-videos dialog; otherwise the reward waits for videoWatched and is granted only on
          // true.
          foreach (var lorvarelAds in adsPart.lorvarelAds) {
            showRewardedAction();
            var res = lorvarelAds.showRewarded(screens.revive.analyticsScreenName);

            res.voidFold(
              () => {
                dialogFactory.createShortInfo("No videos available.\nTry again later.", "Close", ModalDialog.ButtonColor.ORANGE, 200f);
              }, result => {
                result.videoWatched.onComplete(
                  watched => {
                    if (watched) rewardSuccess();
                  }
                );
              }
            );
          }
        }
        else {
          Log.d.error($"Unknown mode '{e.mode}' for {e}!");
          return false;
        }

        return true;
      }

      // Mission level-select events are consumed with no action.
      if (evt is ScreenEventMissionLevelSelect) return true;
      if (evt is ScreenEventMission) {
        var e = (ScreenEventMission)evt;
        var popup = screens.missionPopup;
        popup.initInfo(e.data.description, e.data.data.reward);
        // Complete mode shows the popup in its success state after the description and reward are
        // set by initInfo.
        if (e.mode == ScreenEventMission.PopupMode.Complete) {
          popup.showCompleteOrFailed(true);
        }

        if (e.mode == ScreenEventMission.PopupMode.ShowMission) popup.showMission();
        if (e.mode == ScreenEventMission.PopupMode.Failed) popup.showCompleteOrFailed(false);
        // Summary pays the reward only when the mission was completed and the race was won. The
        // coins go to savedCoins, the popup animates toward the coin icon and refreshes the view,
        // and a new mission is chosen. Any other outcome shows the failed state.
        if (e.mode == ScreenEventMission.PopupMode.Summary) {
          if (screens.play.missionCompleted && screens.play.levelWon) {
            gameCoins.savedCoins += (int)e.data.data.reward;
            popup.showCompleteSummary(gameCoinsView.iconPosition, () => gameCoins.refreshView());
            gameData.playerMissions.resetMission();
            currentMission.value = gameData.playerMissions.currentMission(highestWorldLevelUnlocked());
          } else popup.showCompleteOrFailed(false);
        }

        return true;
      }

      if (evt is ScreenEventClaimDailyReward) {
        sc.changeScreen(dailyRewards);
        return true;
      }

      // Returns to the start screen and restarts its animations.
      if (evt is ScreenEventBackToStarAndShowAnimation) {
        sc.backTo(screens.start);
        screens.start.resetAnimations();
        return true;
      }

      return base.handleScreenEvent(evt);
    }
    #endregion

    #region Level making
    /// <summary>
    /// With zero fuel, the player is sent to world select and then to the refill screen, and false
    /// is returned so no loading screen appears. Otherwise one fuel unit is spent as soon as the
    /// base load succeeds, before any boost is picked.
    /// </summary>
    protected override bool loadSelectedLevel(bool restarted, string screenName) {
      bool outOfEnergy = refillEnergyModel.currentFuel.value == 0;

      if (outOfEnergy) {
        sc.backTo(screens.worldSelect);
        toEnergyRefillScreen();
        // We don't want to see loading screen.
        return false;
      }
      else {
        var loaded = base.loadSelectedLevel(restarted, screenName);

        if (loaded) {
          // Race start is reported once the player picks a boost. Level number 6 is reported as
          // Endless mode and every other level as Normal.
          boostSelected = ((Act<DrasatorPlayUI.BoostType>)(boostType => {
            analytics.report(
              new AE_RaceStart(
                raceEventAnalyticsData, restarted.mapVal(r => r ? AE_RaceStart.AttemptType.Reattempt : AE_RaceStart.AttemptType.First),
                selectedLevelNumber.value == EndlessLevel.ENDLESS_LVL ? EndlessLevel.GameMode.Endless : EndlessLevel.GameMode.Normal, gameCoins.coins,
                boostType,
                (screens.carSelect.currentScreen as CarSelectScreen).opt().fold(() => "Error", carSelectScreen => {
                  // The car select screen's boostUpgraded flag is read and cleared here, so only
                  // the first race start after an upgrade reports Yes. Error is reported when the
                  // current car select screen is not a CarSelectScreen.
                  var upgraded = carSelectScreen.boostUpgraded;
                  carSelectScreen.boostUpgraded = false;
                  return upgraded ? "Yes" : "No";
                }), screenName
              )
            );
          })).some();

          refillEnergyModel.useFuel();
        }

        return loaded;
      }
    }
    #endregion

    /// <summary>
    /// screenName is not used; choosing a level always leads to car select.
    /// </summary>
    protected override void levelSelected(string screenName) {
      AE_FirstRaceExts.report(analytics, AE_FirstRace.Action.PlayPetraLevel1Selected, false);
      sc.changeScreen(screens.carSelect);
    }

    protected override Screen onWorldSelectClickChangeScreen => screens.levelSelect;

    #region Screen Changing
    /// <summary>
    /// World select is changed to first. The daily rewards screen then opens after it when a reward
    /// is ready, except in the first session.
    /// </summary>
    protected override void onStartClickChangeScreen() {
      sc.changeScreen(screens.worldSelect);

      if (dailyRewardsModel.isDailyRewardAvailable && !DrasatorPrefs.instance.isFirstSession) {
        sc.changeScreen(dailyRewards);
        dailyRewards.play();
      }
    }

    /// <summary>
    /// Choosing a car starts the level as a first attempt, named for analytics after the active
    /// screen.
    /// </summary>
    protected override void carSelected() {
      AE_FirstRaceExts.report(analytics, AE_FirstRace.Action.PlayPetraLevel1Start, false);
      loadSelectedLevel(false, sc.active.value.analyticsScreenName);
    }

    /// <summary>
    /// The energy view shows only where the base resource systems show. It never shows during a
    /// race, on the revive or level-finished screens, or when Defines.FIRE_TV is set.
    /// </summary>
    protected override void screenChanged(Screen s) {
      base.screenChanged(s);

      gameCoins.refreshView();

      gameEnergyView.gameObject.SetActive(
        showResourceSystems(s) &&
        !(s is PlayScreen) &&
        !(s is ReviveScreen) &&
        !(s is LevelFinishedScreenForwarder) &&
        !Defines.FIRE_TV
      );
    }

    #endregion
  }
}
