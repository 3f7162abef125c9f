// Analytics event: an in-app purchase from the store, and whether it went through.
using Assets.Code.Models;

namespace Assets.Code.Init {
  public class AE_StoreIAP : AnalyticsEvent {
    public enum IAPType { WorldIAP, CoinsIAP }
    public enum IAPAction { Success, Error }

    /// <summary>
    /// coinsBought and displayPrice stay Options, so an event can carry no bought amount or no
    /// price. The type and action enums tell a world purchase from a coin purchase, and a success
    /// from an error. The car is reduced to its title as in AE_AdShown.
    /// </summary>
    public AE_StoreIAP(
      int coins, Option<CarsSkinModel> car, bool isPayingUser, IAPType type, IAPAction action, Option<int> coinsBought,
      Option<string> displayPrice, HighestWorldLevelUnlocked highestLevel
    ) : base(
      "store_iap", ("type", type), ("action", action), ("coins", coins), ("car", car.map(c => c.title)),
      ("paying_user", isPayingUser), ("coins_bought", coinsBought), ("price", displayPrice),
      ("highest_level", highest(highestLevel))
    ) { }
  }
}
