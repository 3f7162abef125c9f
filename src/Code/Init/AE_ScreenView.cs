// Analytics event: a screen was shown.
namespace Assets.Code.Init {
  public class AE_ScreenView : AnalyticsEvent {
    public AE_ScreenView(string screenName) : base("screen_view", ("screen", screenName)) { }
  }
}
