// Analytics event: a level was started.
namespace Assets.Code.Init {
  public class AE_LevelStarted : AnalyticsEvent {
    public AE_LevelStarted(string levelLabel) : base("level_started", ("level", levelLabel)) { }
  }
}
