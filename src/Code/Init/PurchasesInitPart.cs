/*
 * Connects in-app purchases to the game's screens and ads. init subscribes to the purchase state
 * of each world, the no-ads item and the full game: any of them turning true switches ads off, and
 * when unlockedAll is set every world and car is temporarily unlocked. Once the billing future
 * yields a supported store, onBillingSupported shows the buy buttons, toggles buy-all visibility
 * and routes buy-all and no-ads clicks through purchaseItem, which wraps a store purchase in a
 * Future<bool>. Screen controller, parental-gate flag and selected world are read through the
 * shared ScreensInitPart, and the unlockedAll ref links the purchase results to the buy-all
 * buttons.
 */
using System.Collections.Immutable;
using UnityEngine;
using Assets.Code.Models;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELGame.tlpiab.derives.easyiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Components;
using TypeSafe.EasyIAB;
using com.beltelor.LORVARELLib.Reactive;
using System.Collections.Generic;
using System;
using Assets.Code.GameType;
using Assets.Code.Screens;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Factories;
using com.beltelor.LORVARELLib.Logger;
using Assets.Code.Screens.Unlock;
using com.beltelor.LORVARELLib.Extensions;
using genrand;
using cakeslice;
using System.Linq;
using TouchScript.Gestures;

namespace Assets.Code.Init {
    public class PurchasesInitPart {
        readonly ImmutableArray<CarsSkinModel> cModels;
        readonly ImmutableArray<WorldModel> wModels;
        readonly Future<LORVARELAds> adsF;
        protected readonly ScreensInitPart screenInitPart;
        readonly UIClickForwarder noAds;
        readonly ScreensBinding screens;
        readonly GameIAPs iaps;
        readonly IRxRef<bool> unlockedAll;
        readonly ImmutableArray<ItemUnlockScreen> unlockScreens;
        readonly ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens;
        protected readonly LORVARELAnalytics analytics;
        protected readonly ITLPIAB lorvarelIab;
        protected readonly DialogFactory dialogFactory;
        protected readonly Future<Unit> noAdsDisabled;

        protected ScreenController sc { get { return screenInitPart.sc; } }
        protected bool useParentalGate { get { return screenInitPart.useParentalGate; } }
        protected IRxRef<WorldModel> selectedWorld { get { return screenInitPart.selectedWorld; } }
        /// <summary>
        /// Subscriptions made with this tracker are never disposed, so every handler set up in init
        /// stays active for the whole run.
        /// </summary>
        protected readonly IDisposableTracker tracker = NeverDisposeDisposableTracker.instance;

        public PurchasesInitPart(
            ImmutableArray<CarsSkinModel> cModels, ImmutableArray<WorldModel> wModels, Future<LORVARELAds> adsF, ScreensBinding screens, GameIAPs iaps,
            ITLPIAB lorvarelIab,
            ScreensInitPart screenInitPart, UIClickForwarder noAds, IRxRef<bool> unlockedAll,
            ImmutableArray<ItemUnlockScreen> unlockScreens, ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens,
            LORVARELAnalytics analytics, DialogFactory dialogFactory, Future<Unit> noAdsDisabled
        ) {
            this.cModels = cModels;
            this.wModels = wModels;
            this.adsF = adsF;
            this.screenInitPart = screenInitPart;
            this.noAds = noAds;
            this.screens = screens;
            this.iaps = iaps;
            this.lorvarelIab = lorvarelIab;
            this.unlockedAll = unlockedAll;
            this.unlockScreens = unlockScreens;
            this.buyWholeGameScreens = buyWholeGameScreens;
            this.analytics = analytics;
            this.dialogFactory = dialogFactory;
            this.noAdsDisabled = noAdsDisabled;
        }

        /// <summary>
        /// Meant to be called once after construction; each call adds another set of subscriptions.
        /// </summary>
        public virtual void init() {
            foreach (var c in disableAdsRefs()) {
                // Runs for every ref from disableAdsRefs. A true value sets the ads mode to never
                // once the ads future completes, even if that happens later. refreshPurchase runs
                // on every change but only acts while unlockedAll is true.
                c.subscribe(tracker, purchased => {
                    if (purchased) {
                        adsF.onComplete(
                            ads => {
                                ads.mode.value = OperationMode.never;
                            }
                        );
                    }
                    refreshPurchase(unlockedAll, screens.worldSelect, wModels, cModels);
                });
            }

            // When the no-ads feature is disabled, the no-ads option is removed from every unlock
            // screen and from the world select screen.
            noAdsDisabled.onComplete(_ => {
                foreach (var i in unlockScreens) {
                    i.disableNoAds();
                }

                screens.worldSelect.disableNoAds();
            });

            // Default choice.
            noAds.gameObject.SetActive(false);

            // The future carries an Option: none means billing is unavailable, so the buy buttons
            // keep their default state and no click handlers are attached.
            lorvarelIab.billingSupported.onComplete(supportedOpt => {
                foreach (var supported in supportedOpt) {
                    onBillingSupported(supported, cModels, wModels, unlockScreens, buyWholeGameScreens, noAds, analytics);
                }
            });
        }

        protected virtual void onBillingSupported(
            ITLPSupportedIAB iab, ImmutableArray<CarsSkinModel> cModels, ImmutableArray<WorldModel> wModels,
            ImmutableArray<ItemUnlockScreen> unlockScreens, ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens,
            UIClickForwarder noAds, LORVARELAnalytics analytics
        ) {
            // If every world and car is already unlocked, the buy-all subscription and the
            // full-game price setup are skipped entirely.
            if (!boughtEverythingSeparately(wModels, cModels)) {
                unlockedAll.subscribe(tracker, purchased => {
                    // Re-evaluated on each unlockedAll change because single items can be bought
                    // in the meantime; buy-all is shown only while neither the full game nor every
                    // item is owned.
                    var showBuyAll = !purchased && !boughtEverythingSeparately(wModels, cModels);
                    screenInitPart.buyAllSetActive(showBuyAll, showBuyAll, buyWholeGameScreens, screens);
                });

                var state = iab.getState(iaps.fullGame);
                foreach (var i in unlockScreens) {
                    i.setAllContentPrice(state);
                }
            }

            // Single-item buy buttons are shown only after billing is confirmed as supported.
            foreach (var i in unlockScreens) {
                i.buyOneItem.gameObject.SetActive(true);
            }

            foreach (var i in buyWholeGameScreens) {
                i.buyAllContent.onClick.subscribe(tracker, _ => buyAllClicked(iab));
            }

            // The no-ads button was hidden in init and is not shown here, so this handler only
            // fires once other code makes it visible.
            noAds.onClick.subscribe(tracker, _ => {
                analytics.report(new AE_UIButtonClick("No-ads-button"));
                buyNoAds(iab, useParentalGate, analytics, sc, iaps, screens, dialogFactory);
            });
        }

        /// <summary>
        /// On success this sets unlockedAll, which also triggers refreshPurchase through the
        /// subscriptions made in init. It then returns to world select, dropping any screens opened
        /// on top of it.
        /// </summary>
        protected void buyAllClicked(ITLPSupportedIAB iab) {
            analytics.report(new AE_UIButtonClick("Buy All", sc.active.value.analyticsScreenName));
            purchaseItem(sc, useParentalGate, analytics, iab, iaps.fullGame, screens, dialogFactory)
                    .onComplete(success => {
                        if (success) {
                            unlockedAll.value = true;
                            sc.backTo(screens.worldSelect);
                        }
                    });
        }

        /// <summary>
        /// Chooses store setup data per platform: iOS always gets iOS init data. Android gets data
        /// with the store's Google Play public key only when Parts.openiab is set. Every other
        /// platform, including the editor, gets none.
        /// </summary>
        public static Option<TLPIAB.InitData> iabOptions(IAP.Store store) {
            switch (Application.platform) {
                case RuntimePlatform.IPhonePlayer:
                    return F.some(new TLPIAB.InitData(Either<TLPIAB.IOSInitData, TLPIAB.AndroidInitData>.Left(TLPIAB.IOSInitData.instance)));

                case RuntimePlatform.Android:
                    if (Parts.openiab)
                        return new TLPIAB.InitData(Either<TLPIAB.IOSInitData, TLPIAB.AndroidInitData>.Right(
                            new TLPIAB.AndroidInitData(store.googlePlayPublicKey)
                        )).some();
                    else
                        return F.none<TLPIAB.InitData>();
                default:
                    return F.none<TLPIAB.InitData>();
            }
        }

        /// <summary>
        /// Does nothing unless unlockedAll is true; otherwise it temporarily unlocks every world
        /// and car and redraws the world select screen.
        /// </summary>
        static void refreshPurchase(IRxRef<bool> unlockedAll, WorldSelectScreen worldSelectScreen, ImmutableArray<WorldModel> wModels, ImmutableArray<CarsSkinModel> cModels) {
            if(!unlockedAll.value) return;
            foreach (var w in wModels) w.unlockTemporary();
            foreach (var c in cModels) c.unlockTemporary();
            worldSelectScreen.refresh();
        }

        /// <summary>
        /// True only when every world and every car reports isUnlocked; with empty arrays All
        /// returns true, so empty model lists count as everything bought.
        /// </summary>
        static bool boughtEverythingSeparately(ImmutableArray<WorldModel> wModels, ImmutableArray<CarsSkinModel> cModels) =>
                 isEveryWorldBought(wModels) && isEveryCarBought(cModels);

        protected static bool isEveryWorldBought(ImmutableArray<WorldModel> wModels) => wModels.All(w => w.isUnlocked.value);

        protected static bool isEveryCarBought(ImmutableArray<CarsSkinModel> cModels) => cModels.All(c => c.isUnlocked.value);

        /// <summary>
        /// The returned future completes with true when the store returns a purchase and false
        /// otherwise. beforePurchase, if given, runs immediately before the store request.
        /// </summary>
        public static Future<bool> purchaseItem(
            ScreenController sc, bool parentalGate, LORVARELAnalytics analytics, ITLPSupportedIAB iab,
            IAP iap, ScreensBinding screens, DialogFactory factory, Action beforePurchase = null
        ) {
            return Future.a<bool>(promise => {
                Action action = () => {
                    if (beforePurchase != null) {
                        beforePurchase();
                    }
                    var purchaseF = iab.purchase(iap);
                    purchaseF.onComplete(opt => {
                        analytics.report(new AE_IAPPurchase(iap.uniqueId, opt.isSome));
                        // A none result means the purchase did not go through; the player gets a
                        // short info dialog, and the analytics event above records the failure.
                        if(opt.isNone)
                            factory.createShortInfo("Purchase failed\nPlease try again later.");
                        promise.complete(opt.isSome);
                        if (iap.type == IAP.Type.NON_CONSUMABLE) {
                            foreach (var lorvarelPurchase in opt) {
                                lorvarelPurchase.consume().onComplete(errorOpt => {
                                    foreach (var error in errorOpt)
                                        if (Log.d.isWarn())
                                            Log.d.warn(string.Format("Failed consumption of {0}: {1}", lorvarelPurchase, error));
                                });
                            }
                        }
                    });
                    // Runs right after the request is sent and before its result is known, so a
                    // cancelled or failed purchase is still recorded here.
                    DrasatorPrefs.instance.userMadeAnIAP();
                };

                action();
            });
        }

        static void buyNoAds(ITLPSupportedIAB iab, bool useParentalGate, LORVARELAnalytics analytics, ScreenController sc, GameIAPs iaps, ScreensBinding screens, DialogFactory factory) {
            // On a successful no-ads purchase the current screen is closed with a single back
            // step.
            purchaseItem(sc, useParentalGate, analytics, iab, iaps.noAds, screens, factory).onComplete(success => {
                if (success) sc.back();
            });
        }

        /// <summary>
        /// Yields one ref per world plus the no-ads and full-game states; with 3 worlds that makes
        /// 5 refs, and any one of them becoming true turns ads off in init.
        /// </summary>
        protected virtual IEnumerable<IRxVal<bool>> disableAdsRefs() => wModels.Select(w => w.purchaseInfo.isPurchasedBool())
                .Concat(lorvarelIab.getState(iaps.noAds).isPurchasedBool())
                .Concat(lorvarelIab.getState(iaps.fullGame).isPurchasedBool());
    }
}
