// Stand-in for the maker's in-app billing (TLPIAB, IAP data): prices come from the IAP data, nothing is bought, a purchase is refused and restore finds nothing. Test hook: TLPIAB.testCompletePurchases = true makes purchases complete (nothing in the game or host sets it).
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

public enum StoreKind { Store, Samsung, Amazon }

[Serializable] public class IAPListing { public string title; }

[Serializable] public struct Price {
  public int cents;
  public Price(int cents) { this.cents = cents; }
  public string displayPrice => $"${cents / 100}.{cents % 100:00}";
  public override string ToString() => displayPrice;
}

public class SweetPricingGroup {}
public class SweetPricingInitialized {}

[Serializable] public class IAP {
  public enum Type { CONSUMABLE, NON_CONSUMABLE }
  public static class StoreKind { public const global::StoreKind Store = global::StoreKind.Store; }

  public class Store {
    public readonly global::StoreKind storeKind;
    public readonly string googlePlayPublicKey;
    public Store(global::StoreKind storeKind, string googlePlayPublicKey = null) {
      this.storeKind = storeKind;
      this.googlePlayPublicKey = googlePlayPublicKey;
    }
  }
  public class AmazonStore : Store {
    public static readonly AmazonStore instance = new AmazonStore();
    AmazonStore() : base(global::StoreKind.Amazon) {}
  }

  public IAPListing defaultLanguageListing = new IAPListing();
  public Price defaultPrice;
  public string uniqueId = "";
  public Type type = Type.NON_CONSUMABLE;

  public IAP() {}
  public IAP(IAPListing listing, Price price, string uniqueId, Option<SweetPricingGroup> sweetPricing) {
    defaultLanguageListing = listing;
    defaultPrice = price;
    this.uniqueId = uniqueId;
  }
  // One price for every store.
  public Price price(global::StoreKind store) => defaultPrice;
  public void onValidate() {
    if (string.IsNullOrEmpty(uniqueId)) Log.d.warn($"{GetType().Name} '{defaultLanguageListing?.title}' has no product id");
  }
  public override string ToString() => $"{GetType().Name}({uniqueId}, {defaultPrice})";
}

[Serializable] public class PermanentIAP : IAP {
  public PermanentIAP() {}
  public PermanentIAP(IAPListing listing, Price price, string uniqueId, Option<SweetPricingGroup> sweetPricing)
    : base(listing, price, uniqueId, sweetPricing) {}
}

[Serializable] public class ConsumableIAP : IAP {
  public ConsumableIAP() { type = Type.CONSUMABLE; }
  public ConsumableIAP(IAPListing listing, Price price, string uniqueId, Option<SweetPricingGroup> sweetPricing)
    : base(listing, price, uniqueId, sweetPricing) { type = Type.CONSUMABLE; }
}

// A pack of the game's coins bought with money.
[Serializable] public class VirtualCurrencyIAP : ConsumableIAP {
  public int amount;
  public VirtualCurrencyIAP() {}
  public VirtualCurrencyIAP(IAPListing listing, Price price, string uniqueId, int amount)
    : base(listing, price, uniqueId, Option<SweetPricingGroup>.None) { this.amount = amount; }
}

public class UnvalidatedIAP {
  public readonly IAP iap;
  public UnvalidatedIAP(string key, IAP iap) { this.iap = iap; }
}

public class IAPState {
  readonly IRxRef<bool> _isPurchased = RxRef.a(false);
  public IRxVal<bool> isPurchased => _isPurchased;
  public readonly Future<Price> storePrice;
  public IAPState(IAP iap) { storePrice = Future.successful(iap.defaultPrice); }
  public IRxVal<bool> isPurchasedBool() => _isPurchased;
  internal void setPurchased(bool purchased) => _isPurchased.value = purchased;
}

public interface IAPStateProvider { IAPState getState(IAP iap); }

public interface ITLPSupportedIAB : IAPStateProvider {
  IAP.Store store { get; }
  Future<Option<TLPIAB.Purchase>> purchase(IAP iap);
  void restorePurchases();
}

public interface ITLPIAB : IAPStateProvider {
  Future<Option<ITLPSupportedIAB>> billingSupported { get; }
}

public class TLPIAB : ITLPIAB, ITLPSupportedIAB {
  public class IOSInitData { public static readonly IOSInitData instance = new IOSInitData(); }
  public class AndroidInitData { public AndroidInitData(string publicKey) {} }
  public class InitData { public InitData(Either<IOSInitData, AndroidInitData> platform) {} }

  public class Purchase {
    public readonly IAP iap;
    readonly TLPIAB iab;
    public Purchase(IAP iap, TLPIAB iab) { this.iap = iap; this.iab = iab; }
    // Consumed: the item is no longer owned and can be bought again. Completes with no error.
    public Future<Option<string>> consume() {
      iab.getState(iap).setPurchased(false);
      return Future.successful(Option<string>.None);
    }
    public override string ToString() => $"Purchase({iap})";
  }

  // Test hook: when true, purchases complete as bought. Tests set it and reset it; nothing else may.
  public static bool testCompletePurchases;

  readonly Dictionary<IAP, IAPState> states = new Dictionary<IAP, IAPState>();
  public IAP.Store store { get; }
  public Future<Option<ITLPSupportedIAB>> billingSupported { get; }

  TLPIAB(IAP.Store store) {
    this.store = store;
    billingSupported = Future.successful(((ITLPSupportedIAB) this).some());
  }

  public static ITLPIAB create(
    LORVARELAnalytics analytics, Option<InitData> initData, ImmutableArray<IAP> iapsInSalesOrder,
    Option<SweetPricingInitialized> sweetPricing, IAP.Store store
  ) {
    var iab = new TLPIAB(store);
    foreach (var iap in iapsInSalesOrder) if (iap != null) iab.getState(iap);
    return iab;
  }

  public IAPState getState(IAP iap) {
    if (!states.TryGetValue(iap, out var state)) states[iap] = state = new IAPState(iap);
    return state;
  }

  // The store answers after its own dialog, a frame later: never within the call.
  public Future<Option<Purchase>> purchase(IAP iap) {
    var bought = Option<Purchase>.None;
    if (!testCompletePurchases) Log.d.info($"[{nameof(TLPIAB)}] purchase of {iap} refused: no payment");
    else {
      Log.d.info($"[{nameof(TLPIAB)}] purchase of {iap} completed by the test hook");
      getState(iap).setPurchased(true);
      bought = new Purchase(iap, this).some();
    }
    return Future.a<Option<Purchase>>(p => ASync.NextFrame(() => p.complete(bought)));
  }

  public void restorePurchases() => Log.d.info($"[{nameof(TLPIAB)}] restore: no purchases to restore");
}
