// Analytics event: a button tapped on the race's end (level finished screen or mission popup).
using Assets.Code.Init;

namespace Assets.Code {
  public class AE_RaceEndTap : AnalyticsEvent {
    public enum ButtonTap { REWARD, NEXT, RETRY, HOME }

    public AE_RaceEndTap(RaceEventData race, ButtonTap tap, bool missionCompleted) : base(
      "race_end_tap", race.with(("button", tap), ("mission_completed", missionCompleted))
    ) { }
  }
}
