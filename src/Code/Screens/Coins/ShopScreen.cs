/*
 * Runs the shop screen with a coins tab and an energy tab. The public init must set the fuel model
 * and dialog factory before the protected init and enable run, because the first subscribes to
 * that model and the second hands it to the refill timer. The protected init wires the close
 * button to a back event, each tab button to switchTabs, and the buy and watch-video buttons to
 * one handler that either emits a refill event or shows an Energy is full dialog. OnEnable resets
 * to the coins tab whenever the object is enabled.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Currency;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.ScreenElements;
using Assets.Code.Models;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Screens.Coins
{
    public class ShopScreen : Screen, IMB_OnEnable
    {
        [SerializeField] private UIClickForwarder closeButton;

        [SerializeField, FormerlySerializedAs("buyCoinsDialog")] private BuyCoinsDialogBinding buyCoinsTab;

        [SerializeField] public BuyEnergyDialogBinding buyEnergyTab;

        [SerializeField] private GameObject[] noAdsObjectsToDisable;

        [SerializeField] private TabButton[] tabButtons;

        [SerializeField] private RefillTimer timeTillNext;

        /// <summary>
        /// Reflects only the coins tab's own active flag, so it is false while the energy tab is
        /// shown.
        /// </summary>
        public bool isActive
        {
            get { return buyCoinsTab.gameObject.activeSelf; }
        }

        public List<BuyCoinsButton> buyCoinsButtons
        {
            get { return buyCoinsTab.buyCoinsButtons; }
        }

        /// <summary>
        /// These indices double as positions in tabButtons, so the array must list the coins button
        /// first and the energy button second.
        /// </summary>
        public static class Tab { public const int COINS = 0, ENERGY = 1; }
        private IScreenChangeIntent intent;
        private AdvancedGameModel fuelGameModel;

        public ShopScreen init(AdvancedGameModel fuelGameModel, DialogFactory dialogFactory)
        {
            this.fuelGameModel = fuelGameModel;
            this.dialogFactory = dialogFactory;
            return this;
        }

        public override void enable(IScreenChangeIntent intent)
        {
            base.enable(intent);

            this.intent = intent;

            timeTillNext.initAdvanced(fuelGameModel);
        }

        protected override void init()
        {
            base.init();

            closeButton.onClick.subscribe(gameObject, _ =>
            {
                eventStream.push(ScreenEventBackClicked.once);
            });

            tabButtons[Tab.COINS].selected = true;
            for (int i = 0; i < tabButtons.Length; i++)
            {
                // Copies the loop variable so each handler keeps its own index instead of sharing
                // the final value of i.
                int innerIndex = i;
                tabButtons[innerIndex].clickForwarder.onClick.subscribe(gameObject, _ =>
                {
                    switchTabs(innerIndex);
                });
            }

            fuelGameModel.currentFuel.subscribe(gameObject, (fuel) =>
            {
                // Both energy buttons are marked selected whenever fuel differs from maxFuel: 3 of
                // 5 selects them, 5 of 5 clears them.
                buyEnergyTab.buyRefill.selected = buyEnergyTab.watchVideo.selected = fuelGameModel.maxFuel != fuel;
            });

            // Returns Unit only to fit the Fn type; a refill event is pushed only while fuel is
            // below maxFuel, and a full tank gets the info dialog instead.
            Fn<ScreenEventRefillClicked.Mode, Unit> buyFuel = screenEventMode =>
            {
                if (fuelGameModel.maxFuel > fuelGameModel.currentFuel.value)
                {
                    eventStream.push(new ScreenEventRefillClicked(screenEventMode));
                }
                else
                {
                    dialogFactory.createShortInfo("Energy is full", "Close", ModalDialog.ButtonColor.ORANGE, 200, null);
                }

                return F.unit;
            };

            buyEnergyTab.buyRefill.clickForwarder.uiClick().subscribe(gameObject, _ =>
            {
                buyFuel(ScreenEventRefillClicked.Mode.Buy);
            });

            buyEnergyTab.watchVideo.clickForwarder.uiClick().subscribe(gameObject, _ =>
            {
                buyFuel(ScreenEventRefillClicked.Mode.WatchAd);
            });
        }
        
        public void switchTabs(int index)
        {
            buyCoinsTab.gameObject.SetActive(index == Tab.COINS);
            buyEnergyTab.gameObject.SetActive(index == Tab.ENERGY);
            // Clearing every button first leaves exactly the chosen one selected.
            foreach (var tabButton in tabButtons)
            {
                tabButton.selected = false;
            }

            tabButtons[index].selected = true;
        }

        public Future<Future<IScreenChangeIntent>> coinsAcquired(int amount)
        {
            // Completes at once with the intent saved by enable, which is null if enable has not
            // run; amount does not change the result.
            return Future.successful(Future.successful(intent));
        }

        public void OnEnable()
        {
            buyCoinsTab.gameObject.SetActive(true);
            buyEnergyTab.gameObject.SetActive(false);
            tabButtons[Tab.COINS].selected = true;
            tabButtons[Tab.ENERGY].selected = false;
        }

        public void disableNoAds()
        {
            // Hides every object listed for the no-ads state; an empty array changes nothing.
            foreach (var go in noAdsObjectsToDisable)
            {
                go.SetActive(false);
            }
        }

    }
}
