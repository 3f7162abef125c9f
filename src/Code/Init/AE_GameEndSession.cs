// Analytics event: the session ended (the app was abandoned).
using UnityEngine;
using Screen = Assets.Code.Screens.Screen;

namespace Assets.Code.Init {
  public class AE_GameEndSession : AnalyticsEvent {
    /// <summary>
    /// screenOnExit is sent by its analytics name. The session length goes as time.millis divided
    /// by 1000, in seconds, next to the coins held and the network state when the session ended.
    /// </summary>
    public AE_GameEndSession(
      NetworkReachability reachability, int coins, Duration time, Screen screenOnExit, bool adShownFromNavigation
    ) : base(
      "game_end_session", ("screen", screenOnExit.analyticsScreenName), ("seconds", time.millis / 1000),
      ("coins", coins), ("reachability", reachability), ("ad_from_navigation", adShownFromNavigation)
    ) { }
  }
}
