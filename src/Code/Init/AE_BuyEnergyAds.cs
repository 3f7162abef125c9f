// Analytics event: the player asked for fuel for watching a video.
namespace Assets.Code.Init {
  public class AE_BuyEnergyAds : AnalyticsEvent {
    public AE_BuyEnergyAds(int levelsCompleted) : base("buy_energy_ads", ("levels_completed", levelsCompleted)) { }
  }
}
