// Analytics event: the player revived in a race by watching an ad.
using Assets.Code.Endless;

namespace Assets.Code.Init {
  public class AE_ReviveByAd : AnalyticsEvent {
    public AE_ReviveByAd(RaceEventData race, MissionData.Report mission) : base(
      "revive_by_ad", race.with(("mission", mission), ("mission_completed", mission.completed))
    ) { }
  }
}
