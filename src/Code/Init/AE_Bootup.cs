// Analytics event: the game booted, with the last session's data and the player's age and gender.
namespace Assets.Code.Init {
  public class AE_Bootup : AnalyticsEvent {
    public AE_Bootup(Option<LastSessionData> lastSession, Option<Age> age, Option<Gender> gender) : base(
      "bootup", ("last_session", lastSession), ("age", age), ("gender", gender)
    ) { }
  }
}
