// Analytics event: a session started.
using Assets.Code.Models;
using UnityEngine;

namespace Assets.Code.Init {
  public class AE_GameStartSession : AnalyticsEvent {
    /// <summary>
    /// The highest unlocked level goes through the base's highest helper, in the same form the ad
    /// and store events use, together with the coins held at start and the reachability.
    /// </summary>
    public AE_GameStartSession(NetworkReachability reachability, HighestWorldLevelUnlocked highestLevel, int coins) : base(
      "game_start_session", ("highest_level", highest(highestLevel)), ("coins", coins), ("reachability", reachability)
    ) { }
  }
}
