// Analytics event: the player revived in a race for coins.
using Assets.Code.Endless;

namespace Assets.Code.Init {
  public class AE_ReviveByCoins : AnalyticsEvent {
    public AE_ReviveByCoins(RaceEventData race, MissionData.Report mission) : base(
      "revive_by_coins", race.with(("mission", mission), ("mission_completed", mission.completed))
    ) { }
  }
}
