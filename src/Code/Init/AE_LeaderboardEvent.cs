// Analytics event: the player used a leaderboard.
namespace Assets.Code.Init {
  public class AE_LeaderboardEvent : AnalyticsEvent {
    public enum Action { VISIT }

    public AE_LeaderboardEvent(int coins, bool isPayingUser, Action action) : base(
      "leaderboard", ("action", action), ("coins", coins), ("paying_user", isPayingUser)
    ) { }
  }
}
