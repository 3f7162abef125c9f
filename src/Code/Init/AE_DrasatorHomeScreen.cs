// Analytics event: what the player did on the home (start) screen.
namespace Assets.Code.Init {
  public class AE_DrasatorHomeScreen : AnalyticsEvent {
    public enum Action { TapPlay, TapSettings, TapAchievement, TapStore, Opened, AppAbandoned }

    public AE_DrasatorHomeScreen(DrasatorPrefs prefs, Action action) : base(
      "drasator_home_screen", ("action", action), ("session", prefs.sessionNumber), ("first_home", prefs.isFirstHome),
      ("paying_user", prefs.isPayingUser)
    ) { }
  }
}
