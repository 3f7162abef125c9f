// Analytics event: the player left the game, and on which screen.
namespace Assets.Code.Init {
  public class AE_DrasatorAbandonGame : AnalyticsEvent {
    public AE_DrasatorAbandonGame(DrasatorPrefs prefs, Option<string> currentScreen) : base(
      "drasator_abandon_game", ("screen", currentScreen), ("session", prefs.sessionNumber),
      ("races", prefs.racesSinceInstallation), ("paying_user", prefs.isPayingUser)
    ) { }
  }
}
