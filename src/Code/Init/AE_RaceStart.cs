// Analytics event: a race started (after the boost was picked).
using Assets.Code.Endless;
using static Assets.Code.Screens.PlayUI.DrasatorPlayUI;

namespace Assets.Code.Init {
  public class AE_RaceStart : AnalyticsEvent {
    /// <summary>
    /// Tells a first try at a race from a repeated one, sent as "attempt".
    /// </summary>
    public enum AttemptType { First, Reattempt }

    /// <summary>
    /// Unlike the session events, the screen arrives here as a plain name string, and boostUpgraded
    /// is also a string. Both are passed as given, beside the picked BoostType and the coins.
    /// </summary>
    public AE_RaceStart(
      RaceEventData race, AttemptType attempt, EndlessLevel.GameMode mode, int coins, BoostType boost,
      string boostUpgraded, string screenName
    ) : base("race_start", race.with(
      ("attempt", attempt), ("mode", mode), ("coins", coins), ("boost", boost), ("boost_upgraded", boostUpgraded),
      ("screen", screenName)
    )) { }
  }
}
