// Analytics event: the Google Play Games sign-in of the first session.
namespace Assets.Code.Init {
  public class AE_DrasatorFirstGooglePlayServices : AnalyticsEvent {
    public enum Action { PopupShown, AppAbandoned, SignInCompleted, SignInFailed }

    public AE_DrasatorFirstGooglePlayServices(Action action) : base("drasator_first_gps", ("action", action)) { }
  }
}
