// Analytics event: buying a fuel refill failed.
namespace Assets.Code.Init {
  public class AE_BuyFailed : AnalyticsEvent {
    public AE_BuyFailed(int levelsCompleted, int cents) : base(
      "buy_failed", ("levels_completed", levelsCompleted), ("cents", cents)
    ) { }
  }
}
