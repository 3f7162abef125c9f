// Analytics event: a boost was upgraded to a new level.
using static Assets.Code.Screens.PlayUI.DrasatorPlayUI;

namespace Assets.Code.Init {
  public class AE_UpgradeBoost : AnalyticsEvent {
    public AE_UpgradeBoost(RaceEventData race, BoostType boost, int level) : base(
      "upgrade_boost", race.with(("boost", boost), ("boost_level", level))
    ) { }
  }
}
