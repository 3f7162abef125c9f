// Purchases part of the edition with coins and fuel: the base's purchases plus the shop's coin packs, bought through billing and credited to the coins.
using System.Collections.Immutable;
using Assets.Code.Currency;
using Assets.Code.GameType;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.Unlock;

namespace Assets.Code.Init {
  public class PurchasesInitPartFKRs : PurchasesInitPart {
    readonly ScreensBinding screens;
    readonly GameCoinsModel gameCoins;
    readonly ImmutableList<VirtualCurrencyIAP> buyCoins;
    readonly ShopScreen shopScreen;
    // The fuel refill of the shop's energy tab (ScreensInitPartDrasator buys it from the game data).
    public ConsumableIAP refillFuelIap { get; set; }

    public PurchasesInitPartFKRs(
      ImmutableArray<CarsSkinModel> cModels, ImmutableArray<WorldModel> wModels, Future<LORVARELAds> adsF,
      ScreensBinding screens, GameIAPs iaps, ITLPIAB iab, ScreensInitPartDrasator screensPart, UIClickForwarder noAds,
      IRxRef<bool> unlockedAll, ImmutableArray<ItemUnlockScreen> unlockScreens,
      ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens, LORVARELAnalytics analytics, DialogFactory dialogFactory,
      GameCoinsModel gameCoins, GameCoinsView gameCoinsView, GameEnergyView gameEnergyView,
      ImmutableList<VirtualCurrencyIAP> buyCoins, ShopScreen shopScreen, Future<Unit> noAdsDisabled
    ) : base(
      cModels, wModels, adsF, screens, iaps, iab, screensPart, noAds, unlockedAll, unlockScreens, buyWholeGameScreens,
      analytics, dialogFactory, noAdsDisabled
    ) {
      this.screens = screens;
      this.gameCoins = gameCoins;
      this.buyCoins = buyCoins;
      this.shopScreen = shopScreen;
    }

    // A coin pack's button shows once billing works and its price is known, as the base's buy buttons do.
    public override void init() {
      foreach (var button in shopScreen.buyCoinsButtons) button.gameObject.SetActive(false);
      base.init();
    }

    // Button i of the coins tab sells pack i.
    protected override void onBillingSupported(
      ITLPSupportedIAB iab, ImmutableArray<CarsSkinModel> cModels, ImmutableArray<WorldModel> wModels,
      ImmutableArray<ItemUnlockScreen> unlockScreens, ImmutableArray<IHasBuyWholeGameButton> buyWholeGameScreens,
      UIClickForwarder noAds, LORVARELAnalytics analytics
    ) {
      base.onBillingSupported(iab, cModels, wModels, unlockScreens, buyWholeGameScreens, noAds, analytics);
      var buttons = shopScreen.buyCoinsButtons;
      for (var i = 0; i < buttons.Count && i < buyCoins.Count; i++) {
        var button = buttons[i];
        var pack = buyCoins[i];
        button.coins.text = pack.amount.ToString();
        var priceSub = F.none<ISubscription>();
        ItemUnlockScreen.setPrice(iab.getState(pack), button, button.price, ref priceSub);
        button.gameObject.uiClick().subscribe(tracker, _ => buyCoinPack(iab, pack));
      }
    }

    void buyCoinPack(ITLPSupportedIAB iab, VirtualCurrencyIAP pack) {
      analytics.report(new AE_UIButtonClick($"Buy {pack.amount} coins", sc.active.value.analyticsScreenName));
      purchaseItem(sc, useParentalGate, analytics, iab, pack, screens, dialogFactory).onComplete(success => {
        if (success) gameCoins.coins += pack.amount;
        analytics.report(new AE_StoreIAP(
          gameCoins.coins, F.none<CarsSkinModel>(), DrasatorPrefs.instance.isPayingUser, AE_StoreIAP.IAPType.CoinsIAP,
          success ? AE_StoreIAP.IAPAction.Success : AE_StoreIAP.IAPAction.Error, pack.amount.some(),
          iab.getState(pack).storePrice.value.map(p => p.displayPrice), screenInitPart.highestWorldLevelUnlocked()
        ));
      });
    }
  }
}
