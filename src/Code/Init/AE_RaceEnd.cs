// Analytics event: a race ended, with its results.
using Assets.Code.Endless;

namespace Assets.Code.Init {
  public class AE_RaceEnd : AnalyticsEvent {
    /// <summary>
    /// The end-of-race pairs are passed through race.with, as AE_RaceStart does, so both race
    /// events build on the same RaceEventData. The mission report is sent whole, and its completed
    /// flag is also sent as its own value. place is an Option, so a race without a finishing place
    /// sends None.
    /// </summary>
    public AE_RaceEnd(
      RaceEventData race, EndlessLevel.GameMode mode, int coins, MissionData.Report mission, Option<int> place,
      int raceCoins, int spentOnRevives, int revivedForCoins, int revivedForAd, bool outOfFuel, int time, int distance,
      bool won, bool watchVideoIconShown, bool watchVideoIconClick
    ) : base("race_end", race.with(
      ("won", won), ("mode", mode), ("coins", coins), ("mission", mission), ("mission_completed", mission.completed),
      ("place", place), ("race_coins", raceCoins), ("spent_on_revives", spentOnRevives),
      ("revived_for_coins", revivedForCoins), ("revived_for_ad", revivedForAd), ("out_of_fuel", outOfFuel),
      ("time", time), ("distance", distance), ("video_icon_shown", watchVideoIconShown),
      ("video_icon_click", watchVideoIconClick)
    )) { }
  }
}
