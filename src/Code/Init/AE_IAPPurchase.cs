// Analytics event: the result of an in-app purchase.
namespace Assets.Code.Init {
  public class AE_IAPPurchase : AnalyticsEvent {
    public AE_IAPPurchase(string iapUniqueId, bool success) : base("iap_purchase", ("iap", iapUniqueId), ("success", success)) { }
  }
}
