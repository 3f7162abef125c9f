/*
 * Coroutine that builds the game's startup objects in a fixed order and hands them to
 * MainControllerDrasator.init. It does this in stages: the optional GreedyGame manager and the
 * game object, then billing, models, the dialog factory with its debug console entries, and
 * optionally ads. Each stage is bracketed by stageReporting start and finish calls. Objects built
 * in early stages feed later ones, so the steps can't be reordered freely.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.GameType;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Factories;
using Assets.Code.Utils;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Components.MouseCursor;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.nazara;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELGame.lorvarel_adnet.views;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace Assets.Code.Init {
  public static class InitializationController {
    public static IEnumerator init(
      StageReporting<InitStageName> stageReporting, Main main, LORVARELGameLoader.ParseConfigsStageResult<string, string> parseConfigsStage,
      LORVARELAnalytics analytics, LORVARELAnalyticsSettings analyticsSettings,
      LazyVal<GreedyGameInstance> ggLazyInstance,
      ITiming timing, ILog log, Camera canvasCamera,
      ControllerMouseCursor.Init controllerMouseCursor, IRxRef<bool> cmcInScreens,
      Option<Age> playerAge,
      Either<IDelayedInitSubsystem<LORVARELAds>, Option<INazaraApi>> adsSystem,
      LazyVal<LORVARELAdNetBannerAdView> bannerAdView,
      LazyVal<LORVARELAdNetInterstitialAdView> interstitialViewLazy,
      DataCollectionConsent lawSet
    ) {
      // When the define is set, the flag is a constant true ref. Otherwise it is the persisted
      // player preference "purchased-all", which defaults to false.
      var allContentUnlocked = Defines.ALL_CONTENT_UNLOCKED
        ? RxRef.a(true)
        : PrefVal.player.boolean("purchased-all", false);
      // Same reference as allContentUnlocked, passed on below as the locked argument.
      var locked = allContentUnlocked;

      var gameData = main.gameData;

      stageReporting.start(InitStageName.InitLORVARELGame);
      // Yielding null after start gives up one frame before the stage's work runs.
      yield return null;

      // Created only when the greedygame part is enabled and the game runs in the editor or on
      // Android. Otherwise ggManager is None, and the logo future below is built from that empty
      // option.
      var ggManager = (Parts.greedygame && (Application.isEditor || Application.platform == RuntimePlatform.Android))
        .opt(() => new GreedyGameLORVARELManager(ggLazyInstance.strict, main.gameData.greedyGame));
      if (log.isDebug()) log.debug($"{nameof(GreedyGameLORVARELManager)}: {ggManager}");
      var lorvarelConfigF = parseConfigsStage.lorvarelCfgSubsystem.future;

      var tlpgame = initLORVARELGame(lorvarelConfigF, analytics, analyticsSettings, timing);

      // Registered under the "init" tag with the tracker that never disposes.
      NeverDisposeDisposableTracker.instance.track(new Subscription(() => tlpgame.forSideEffects()), "init");

      /* init in-app billing */
      var iapsInSalesOrder = gameData.allIAPs().Select(_ => _.iap).ToImmutableArray();

      // With a build IAP store, billing gets that store's options. Without one, it falls back to
      // no init data and the Amazon store instance. In both cases products come from gameData in
      // sales order.
      var iabInit = GeneratedBuildInfo.iapStore.map(store => TLPIAB.create(
        analytics, PurchasesInitPart.iabOptions(store),
        iapsInSalesOrder, Option<SweetPricingInitialized>.None, store
      )).getOrElse(TLPIAB.create(
        analytics, Option<TLPIAB.InitData>.None,
        iapsInSalesOrder, Option<SweetPricingInitialized>.None,
        IAP.AmazonStore.instance
      ));

      /* init Chartboost */
      initChartboost();

      stageReporting.finish(InitStageName.InitLORVARELGame);

      stageReporting.start(InitStageName.ModelsInit);
      yield return null;
      // Needs iabInit and tlpgame.analytics, so it must come after both are built.
      var modelsStage = new ModelsInitPart(gameData, iabInit, tlpgame.analytics, timing);
      var dialogFactory = new DialogFactory(main.canvasForeground, main.gameData.gamePrefabs.dialogPrefab);
      // Only subscribes a handler; nothing is registered until the console is shown.
      registerToDConsole(log, dialogFactory);
      stageReporting.finish(InitStageName.ModelsInit);

      stageReporting.start(InitStageName.BatchInit);
      yield return null;

      stageReporting.finish(InitStageName.BatchInit);

      // Only when this part is enabled is adsSystem replaced with a left side holding LORVARELAds.
      // Otherwise the caller's value is passed on unchanged.
      if (Parts.tlpgame_ads) {
        stageReporting.start(InitStageName.LORVARELAdsInit);
        // Targeting data leaves gender empty, uses the given player age, and reads the consent
        // flag's value once, here.
        var lorvarelAds = parseConfigsStage.initLORVARELAds(
          tlpgame, timing,
          new AdTargetingData(
            Option<Gender>.None,
            playerAge,
            lawSet.adTargetingDataCollectionAllowed.value
          ),
          bannerAdView,
          interstitialViewLazy,
          log, tlpgame.analytics,
          () => OperationMode.throttled
        );
        if (Log.d.isDebug()) Log.d.debug("Trying to init LORVARELAds at load");
        lorvarelAds.tryInit();
        adsSystem = new Either<IDelayedInitSubsystem<LORVARELAds>, Option<INazaraApi>>(lorvarelAds);
      }

      // Already completed, so anything waiting on the textures future proceeds at once.
      var ggTexturesF = Future.successful(F.unit);

      // Logo fetching
      var gameLogoF = ggManager.map(_ => _.mainLogoF).extract();

      // Yielding the nested enumerator resumes this coroutine only after
      // MainControllerDrasator.init has finished, and it gets the same stageReporting to keep
      // reporting stages.
      yield return MainControllerDrasator.init(
        stageReporting,
        gameData.cast().to<DataForGameTypeDrasator>(),
        main.screens,
        iabInit, // forPurchasesController
        main.rateUs,
        main.additionalButtonsPanel,
        main.background, main.noAds,
        main.offerwallButtonPositions,
        main.menuTerrain,
        main.backgroundAudio,
        canvasCamera,
        controllerMouseCursor,
        cmcInScreens,
        main.unlockScreens,
        main.buyWholeGameScreens,
        locked,
        modelsStage,
        tlpgame.analytics,
        dialogFactory,
        ggTexturesF, gameLogoF,
        ggManager,
        adsSystem,
        parseConfigsStage.lorvarelCfgSubsystem,
        lawSet
      );
    }

    static void registerToDConsole(ILog log, DialogFactory dialogFactory) {
      // The handler runs on each onShow event and registers the "Game" entries on that console.
      DConsole.instance.onShow += dc => {
        var cc = dc.registrarFor("Game");
        cc.register("Short info dialog", () => dialogFactory.createShortInfo(
          "Works fine!", "Close", ModalDialog.ButtonColor.ORANGE
        ));
        // Steps are declared in reverse so each Next button can point at an already defined step.
        // Step 1 opens at once, each Next opens the following dialog, and the text entered in step
        // 4 is logged and then shown in step 5.
        cc.register("Chained dialog", () => {
          Act<string> step5 = input => ModalDialog.run(
            $"Step 5\n\n{input}",
            new ModalDialog.ButtonData("Close", ModalDialog.ButtonColor.GREEN, null).thiz().t<ModalDialog.ButtonData>(),
            dialogFactory.pool, ModalDialog.BA_NoOp.instance, false, default(Vector2)
          );
          Action step4 = () => ModalInputDialog.runInput(
            "Step 4", "Input things",
            F.these(
              new ModalInputDialog.ButtonData("Close", ModalDialog.ButtonColor.ORANGE, null),
              new ModalInputDialog.ButtonData("Next", ModalDialog.ButtonColor.GREEN, input => new ModalDialog.BA_Code(() => {
                log.debug($"Dialog input: {input}");
                step5(input);
              }))
            ),
            dialogFactory.pool, ModalDialog.BA_NoOp.instance, false, default(Vector2)
          );
          Action step3 = () => ModalDialog.run(
            "Step 3",
            F.these(
              new ModalDialog.ButtonData("Close", ModalDialog.ButtonColor.ORANGE),
              new ModalDialog.ButtonData("Next", ModalDialog.ButtonColor.GREEN, new ModalDialog.BA_Code(step4))
            ),
            dialogFactory.pool, ModalDialog.BA_NoOp.instance, false, default(Vector2)
          );
          Action step2 = () => ModalDialog.run(
            "Step 2",
            F.these(
              new ModalDialog.ButtonData("Close", ModalDialog.ButtonColor.ORANGE),
              new ModalDialog.ButtonData("Next", ModalDialog.ButtonColor.GREEN, new ModalDialog.BA_Code(step3))
            ),
            dialogFactory.pool, ModalDialog.BA_NoOp.instance, false, default(Vector2)
          );
          ModalDialog.run(
            "Step 1",
            F.these(
              new ModalDialog.ButtonData("Close", ModalDialog.ButtonColor.ORANGE),
              new ModalDialog.ButtonData("Next", ModalDialog.ButtonColor.GREEN, new ModalDialog.BA_Code(step2))
            ),
            dialogFactory.pool, ModalDialog.BA_NoOp.instance, false, default(Vector2)
          );
        });
      };
    }

    static LORVARELGame initLORVARELGame(
      Future<LORVARELConfig> lorvarelConfig,
      LORVARELAnalytics analytics, LORVARELAnalyticsSettings analyticsSettings,
      ITiming timing
    ) {
      // The LORVARELGame constructor takes fixed values false and -1 here; the config is handed
      // over as a future, so construction does not wait for parsing.
      var g = new LORVARELGame(
        false,
        lorvarelConfig, analytics, analyticsSettings,
        timing.some(),
        -1
      );
      // Sets shared static state, so anything that reads AnalyticsOnTrigger.analytics sees it only
      // after this runs.
      AnalyticsOnTrigger.analytics = g.analytics;
      return g;
    }

    static void initChartboost() {
    }
  }

}
