/*
 * Unlock screen offering two purchases: one item or all content. init hides both buttons and
 * blanks their prices. setItemPrice and setAllContentPrice wait on a purchase state's store price
 * and, once it arrives, show the matching button with the display price. Each button keeps one
 * pending wait, replaced on the next call. disableNoAds swaps two sets of objects.
 */
#region

using Assets.Code.Models;
using Assets.Code.Models.Interfaces;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Assets.Code.Screens.Unlock {
	public class ItemUnlockScreen : Screen, IHasBuyWholeGameButton {
		[SerializeField] protected UIClickForwarder _buyOneItem;
		[SerializeField] protected UIClickForwarder _buyAllContent;

		[SerializeField] protected Text oneItemPrice;
		[SerializeField] protected Text allContentPrice;
		[SerializeField] private GameObject[] noAdsObjectsToEnable;
		[SerializeField] private GameObject[] noAdsObjectsToDisable;

		public UIClickForwarder buyOneItem {
			get { return _buyOneItem; }
		}
	
		public UIClickForwarder buyAllContent {
			get { return _buyAllContent; }
		}
		
		protected override void init() {
			base.init();
			_buyOneItem.gameObject.SetActive(false);
			_buyAllContent.gameObject.SetActive(false);
			oneItemPrice.text = allContentPrice.text = "";
		}
	
		public virtual bool hasActiveButtons {
			get { return _buyOneItem.gameObject.activeSelf || _buyAllContent.gameObject.activeSelf; }
		}
		
		/// <summary>
		/// Each slot holds at most one pending price wait and starts empty.
		/// </summary>
		private Option<ISubscription> oneItemPriceSubscription = F.none<ISubscription>(), allContentPriceSubscription = F.none<ISubscription>();
		public void setItemPrice(IAPState purchase) { setPrice(purchase, _buyOneItem, oneItemPrice, ref oneItemPriceSubscription); }
		public void setAllContentPrice(IAPState purchase) { setPrice(purchase, _buyAllContent, allContentPrice, ref allContentPriceSubscription); }
		public static void setPrice(IAPState iapState, Component button, Text text, ref Option<ISubscription> subscriptionOpt) {
			// The earlier wait is unsubscribed first, so a second call leaves only the newest
			// state's price callback subscribed in this slot.
			foreach (var subscription in subscriptionOpt) subscription.unsubscribe();
			subscriptionOpt = F.some(iapState.storePrice.onCompleteCancellable(price => {
				button.gameObject.SetActive(true);
				text.text = price.displayPrice;
			}));
		}

		public void disableNoAds() {
			// Enabling runs before disabling, so an object listed in both arrays ends inactive.
			foreach (var o in noAdsObjectsToEnable) {
				o.SetActive(true);
			}

			foreach (var o in noAdsObjectsToDisable) {
				o.SetActive(false);
			}

		}
	}
}
