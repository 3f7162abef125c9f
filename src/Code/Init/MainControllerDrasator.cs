/*
 * Builds the startup for this game type. A coroutine creates shared state: the coin and
 * rewarded-video model, the fuel model, currency views, the shop screen and the shop-tip flag. It
 * then hands three local factory functions to another `init` overload, which builds the ads,
 * screens and purchases parts. The factories depend on each other through their parameters: the
 * screens part takes the ads part, and the purchases part takes the screens part. The purchases
 * factory also reports session start and end analytics. `ModelsInitPart` builds car, world and
 * boost models in that order inside timing scopes, because boost models read the world models'
 * unlock state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using Assets.Code.Configuration.Hidden;
using Assets.Code.Currency;
using Assets.Code.GameType;
using Assets.Code.Init;
using Assets.Code.Models;
using Assets.Code.Prelude;
using Assets.Code.Screens;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Screens.Unlock;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Components.MouseCursor;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.LocalNotifications;
using com.beltelor.LORVARELGame.nazara;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.animations;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace Assets.Code.Init {

    /// <summary>
    /// Binds the generic main controller to this game's ads, screens and purchases part types.
    /// </summary>
    public class MainControllerDrasator : MainController<AdsInitPartFKRs, ScreensInitPartDrasator, PurchasesInitPartFKRs> {
        /// <summary>
        /// Returns the coroutine produced by the other `init` overload, after wiring the
        /// game-specific models and views and supplying factories for the three init parts.
        /// </summary>
        public static IEnumerator init(
            StageReporting<InitStageName> stageReporting,
            DataForGameTypeDrasator gameData, ScreensBinding screens,
            ITLPIAB iab,
            Option<RateUs> rateUs,
            RectTransform additionalButtonsPanel,
            SpriteRenderer background,
            UIClickForwarder noAds, OfferwallButtonPositions offerwall,
            Ferr2DT_PathTerrain menuTerrain, AudioSource backgroundAudio,
            Camera canvasCamera, ControllerMouseCursor.Init controllerMouseCursor,
            IRxRef<bool> cmcInScreens,
            ImmutableArray<ItemUnlockScreen> unlockScreens,
            ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens,
            IRxRef<bool> unlockedAll,
            ModelsInitPart modelsInitPart,
            LORVARELAnalytics analytics,
            DialogFactory dialogFactory,
            Future<Unit> noAdsDisabled, Future<Texture2D> mainLogoTextureReplacement,
            Option<GreedyGameLORVARELManager> greedyGameManager,
            Either<IDelayedInitSubsystem<LORVARELAds>, Option<INazaraApi>> adsSystem,
            IDelayedInitSubsystem<LORVARELConfig> lorvarelConfig,
            DataCollectionConsent consent
        ) {
            // Rewarded-video availability depends on which side of `adsSystem` is present. For the
            // delayed subsystem it is false until the future completes, then follows
            // `rewardedAdAvailable`, or stays false if that completes with None. For the other
            // side it follows `videoAvailable`, or is a cached false when no API is given.
            var gameState = new FKRsStateModel(
                adsSystem.fold<IRxVal<bool>>(
                    delayed => delayed.future.toRxVal().flatMap(adsOpt =>
                        adsOpt.fold<IRxVal<bool>>(() => RxVal.cached(false), api => api.rewardedAdAvailable)
                    ),
                    nazaraApiOpt => nazaraApiOpt.fold<IRxVal<bool>>(() => RxVal.cached(false), api => api.videoAvailable)
                ),
                modelsInitPart.boostModels.Values.ToImmutableArray()
            );

            // True only once the billing future completes with a value that is Some after
            // flattening the nested option; before completion it reads false.
            var billingSupported = iab.billingSupported
                .toRxVal()
                .map(opt => opt.flatten().isSome);
            // Reads false until the promise is completed. The promise is handed to the screens
            // part, which supplies the real in-buy-coins-screen value.
            var inBuyCoinsScreen = Future<IRxVal<bool>>.async(out var inBuyCoinsScreenPromise).toRxVal(false);
            var shopScreenCanBeShown = Future<IRxVal<bool>>.async(out _).toRxVal(false);
            // IAP counts as available only when billing is supported and neither screen flag is
            // true. For example, supported billing while the buy-coins screen is open gives false.
            IRxVal<bool> availableIab = billingSupported.zip(
                inBuyCoinsScreen,
                shopScreenCanBeShown,
                (bs, ibcs, ips) => bs && !ibcs && !ips
            );

            var notifications = LocalNotifications.createInstance();
            var unlockedFeatures = new UnlockedFeatures();
            // Fuel refill uses an amount of 10 and a time of 180 seconds; infinite fuel follows
            // the flag held by `unlockedFeatures`.
            var fuelGameModel = new AdvancedGameModel(
                new AdvancedSettings(
                    refillAmount: 10,
                    refillTime: 180.seconds(),
                    randomItemChanceForwardPowerEnabled: true
                ),
                infiniteFuel: unlockedFeatures.infiniteFuel
            );
            // The energy view is a clone parented under the extra-buttons panel, bound to the fuel
            // model's current and maximum values.
            var gameEnergyView = gameData.currencyModule.GameEnergyView
                .clone(parent: additionalButtonsPanel)
                .init(fuelGameModel.currentFuel, fuelGameModel.maxFuel);
            // The coin view shows the coin count and uses `availableIab` to decide whether buying
            // coins is offered.
            var gameCoinsView = gameData.currencyModule.gameCoinsView
                .clone(parent: additionalButtonsPanel)
                .init(gameState.gameCoins.rx, availableIab);
            var buyCoinsScreen = gameData.currencyModule.shopScreen
                .clone()
                .init(fuelGameModel, dialogFactory);
            var dailyRewards = gameData.currencyModule.dailyRewards
                .clone(parent: screens.transform);

            // When the no-ads future completes, the shop screen drops its no-ads option; the
            // future's value is ignored.
            noAdsDisabled.onComplete(
                _ => buyCoinsScreen.disableNoAds()
            );

            // World names come from each world's default-language IAP listing title, in world
            // order.
            var worldNames = gameData.worlds.map(world => world.iapData.defaultLanguageListing.title);

            // `createBoostModels` ties this boost's unlock state to the world at index 1.
            var boost = modelsInitPart.boostModels[DrasatorPlayUI.BoostType.BOOST];
            // True once the world at index 1 has at least one completed level.
            var showPauseShopTip = modelsInitPart.wModels[1].levelsCompleted.map(l => l > 0);
            var showBoostShopTip = boost.level.map(l => l <= 0);
            // The upgrade price is re-read inside the mapping on every coin change. For example,
            // 50 coins against a price of 40 gives true.
            var showShopTip = gameState.gameCoins.rx.map(c => c >= boost.priceForNextUpgrade());

            // The shop tip shows only when all three conditions hold: world 1 has a completed
            // level, the boost is still at level 0 or below, and the coins cover the next upgrade.
            var tips = showPauseShopTip.zip(showBoostShopTip, showShopTip, F.and3);

            screens.carSelect.initBoosts(
                modelsInitPart.boostModels,
                dialogFactory,
                gameState.gameCoins,
                worldNames,
                tips);

            // Each factory runs when the other `init` overload calls it; the parameters mean ads
            // must exist before screens, and screens before purchases.
            AdsInitPartFKRs createAdsPart() => new AdsInitPartFKRs(
                offerwall, modelsInitPart.wModels,
                analytics, iab,
                Future.unfulfilled<LORVARELConfig>(),
                greedyGameManager, adsSystem
            );

            ScreensInitPartDrasator createScreensPart(
                IRxRef<WorldModel> selectedWorld, AdsInitPartFKRs ads
            ) =>
                new ScreensInitPartDrasator(
                    gameData, modelsInitPart.wModels,
                    screens, canvasCamera, controllerMouseCursor, cmcInScreens,
                    rateUs,
                    additionalButtonsPanel,
                    selectedWorld, ads,
                    menuTerrain, buyWholeGameScreens,
                    analytics, iab, dialogFactory,
                    gameState.gameCoins, gameCoinsView, buyCoinsScreen, inBuyCoinsScreenPromise,
                    fuelGameModel, notifications, gameEnergyView, mainLogoTextureReplacement,
                    modelsInitPart.boostModels, dailyRewards, gameState.dailyRewardsModel,
                    lorvarelConfig, consent
                );

            // Reports session start with the highest unlocked world level and the current coin
            // count, then sets up the session-end report.
            PurchasesInitPartFKRs createPurchasesPart(ScreensInitPartDrasator screensPart) {
                analytics.report(new AE_GameStartSession(
                    Application.internetReachability,
                    screensPart.highestWorldLevelUnlocked(),
                    gameState.gameCoins.coins
                ));

                // Local clock time marks the session start, so the reported duration is wall-clock
                // time measured with `DateTime.Now`.
                var sessionStart = DateTime.Now;
                var internetReachability = Application.internetReachability;
                // Reachability is re-sampled every 10 seconds, so the end-session event carries
                // the last sampled value, not a reading taken at exit.
                ASync.EveryXSeconds(10, () => {
                    internetReachability = Application.internetReachability;
                    return true;
                });
                // The subscription is tied to a never-disposing tracker, so it lasts for the app's
                // lifetime. Each abandonment event reports the elapsed time, the active screen and
                // whether an ad was shown from it.
                DrasatorAnalytics.onAppAbandoned.subscribe(NeverDisposeDisposableTracker.instance, _ => {
                    analytics.report(new AE_GameEndSession(
                        internetReachability,
                        gameState.gameCoins.coins,
                        time: (DateTime.Now - sessionStart).toDuration(),
                        screenOnExit: screensPart.sc.active.value,
                        adShownFromNavigation: screensPart.sc.adShownFromCurrentScreen
                    ));
                });

                // The refill-fuel IAP is set through an object initializer after construction, not
                // through a constructor argument.
                var purchasesPart = new PurchasesInitPartFKRs(
                    modelsInitPart.cModels, modelsInitPart.wModels, Future.unfulfilled<LORVARELAds>(),
                    screens, gameData.gameIAPs, iab,
                    screensPart,
                    noAds, unlockedAll, unlockScreens, buyWholeGameScreens,
                    analytics, dialogFactory,
                    gameState.gameCoins, gameCoinsView, gameEnergyView,
                    gameData.currencyModule.buyCoins, buyCoinsScreen,
                    noAdsDisabled
                ) {
                    refillFuelIap = gameData.refillFuel
                };
                return purchasesPart;
            }

            // Hands the shared objects and the three factories to the generic overload, which
            // drives the staged startup.
            return init(
                stageReporting, gameData, screens, background, menuTerrain, backgroundAudio,
                modelsInitPart, canvasCamera, controllerMouseCursor, cmcInScreens,
                createAdsPart: createAdsPart,
                createScreensPart: createScreensPart,
                createPurchasesPart: createPurchasesPart
            );
        }
    }

    /// <summary>
    /// Builds and holds the car, world and boost models shared by the init parts.
    /// </summary>
    public class ModelsInitPart {
        public readonly ImmutableArray<CarsSkinModel> cModels;
        public readonly ImmutableArray<WorldModel> wModels;
        public readonly Dictionary<DrasatorPlayUI.BoostType, DrasatorBoostModel> boostModels;

        public ModelsInitPart(
            DataForGameType gameData, IAPStateProvider iab,
            LORVARELAnalytics analytics, ITiming timing
        ) {
            // Each phase runs inside its own timing scope, and the per-item creators mark one
            // scope iteration per binding.
            timing.openScope("car models");
            cModels = createCarModels(gameData.availableCars.carList, timing);
            timing.closeScope();

            timing.openScope("world models");
            wModels = createWorldModels(iab, gameData.worlds, cModels, analytics, timing);
            timing.closeScope();

            timing.openScope("boost models");
            boostModels = createBoostModels(wModels);
            timing.closeScope();

            timing.openScope("rest");
            // The first world is always unlocked temporarily, so at least one world binding is
            // required or indexing throws. Further worlds are unlocked when the global define is
            // set or their binding is marked always unlocked.
            wModels[0].unlockTemporary();
            foreach (var model in wModels) {
                if (Defines.ALL_WORLDS_UNLOCKED || model.binding.alwaysUnlocked)
                    model.unlockTemporary();
            }
            timing.closeScope();
        }

        /// <summary>
        /// Each boost type takes the unlock flag of the world at the same index, NONE at 0 through
        /// SANDS_OF_TIME at 5. This needs at least six worlds or indexing throws, and `Add` throws
        /// if a type repeats.
        /// </summary>
        static Dictionary<DrasatorPlayUI.BoostType, DrasatorBoostModel> createBoostModels(ImmutableArray<WorldModel> wModels) {
            var dict = new Dictionary<DrasatorPlayUI.BoostType, DrasatorBoostModel>();

            Action<int, DrasatorPlayUI.BoostType> putInDict = (index, type) => 
                dict.Add(type, new DrasatorBoostModel(type, wModels[index].isUnlocked));

            putInDict(0, DrasatorPlayUI.BoostType.NONE);
            putInDict(1, DrasatorPlayUI.BoostType.BOOST);
            putInDict(2, DrasatorPlayUI.BoostType.BREAK);
            putInDict(3, DrasatorPlayUI.BoostType.ROCKET);
            putInDict(4, DrasatorPlayUI.BoostType.JUMP);
            putInDict(5, DrasatorPlayUI.BoostType.SANDS_OF_TIME);

            return dict;
        }
        
        /// <summary>
        /// Creates one skin model per car binding, in binding order.
        /// </summary>
        static ImmutableArray<CarsSkinModel> createCarModels(IEnumerable<CarSprites> bindings, ITiming timing) =>
            bindings
                .Select(c => {
                    timing.scopeIteration();
                    return CarsSkinModel.a(c);
                })
                .ToImmutableArray();

        static ImmutableArray<WorldModel> createWorldModels(
            IAPStateProvider iab, IEnumerable<WorldBinding> bindings, 
            ImmutableArray<CarsSkinModel> cModels, LORVARELAnalytics analytics, ITiming timing
        ) {
            // The counter is incremented before each construction, so world numbers run 1, 2, 3 in
            // binding order while `ToImmutableArray` enumerates the sequence once.
            var worldNr = 0u;
            return 
                bindings
                    .Select(w => {
                        timing.scopeIteration(); 
                        worldNr++;

                        return new WorldModel(iab, w, cModels, analytics, worldNr);
                    })
                    .ToImmutableArray();
        }
    }
}
