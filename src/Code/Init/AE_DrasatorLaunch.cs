// Analytics event: the game was launched.
using UnityEngine;

namespace Assets.Code.Init {
  public class AE_DrasatorLaunch : AnalyticsEvent {
    /// <summary>
    /// Every value except reachability is read from prefs when the event is constructed, so the
    /// event carries the session number, first-session flag, payer state and race count as stored
    /// at that moment.
    /// </summary>
    public AE_DrasatorLaunch(NetworkReachability reachability, DrasatorPrefs prefs) : base(
      "drasator_launch", ("session", prefs.sessionNumber), ("first_session", prefs.isFirstSession),
      ("paying_user", prefs.isPayingUser), ("races", prefs.racesSinceInstallation), ("reachability", reachability)
    ) { }
  }
}
