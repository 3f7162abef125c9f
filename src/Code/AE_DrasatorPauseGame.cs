// Analytics event: the player paused a race.
namespace Assets.Code {
  public class AE_DrasatorPauseGame : AnalyticsEvent {
    public AE_DrasatorPauseGame(int coins) : base("drasator_pause_game", ("coins", coins)) { }
  }
}
