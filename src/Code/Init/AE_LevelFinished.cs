// Analytics event: a level was finished; timesPlayed comes with a level's first win.
namespace Assets.Code.Init {
  public class AE_LevelFinished : AnalyticsEvent {
    public AE_LevelFinished(string levelLabel, bool won, float averageFPS, Option<int> timesPlayed) : base(
      "level_finished", ("level", levelLabel), ("won", won), ("average_fps", averageFPS), ("times_played", timesPlayed)
    ) { }
  }
}
