// Analytics event: a fuel refill was bought.
namespace Assets.Code.Init {
  public class AE_BuyEnergyIAP : AnalyticsEvent {
    public AE_BuyEnergyIAP(int levelsCompleted, int cents) : base(
      "buy_energy_iap", ("levels_completed", levelsCompleted), ("cents", cents)
    ) { }
  }
}
