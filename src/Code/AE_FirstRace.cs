// Analytics event: one step of the player's very first race since install.
namespace Assets.Code {
  public class AE_FirstRace : AnalyticsEvent {
    public enum Action {
      AppAbandoned, PlayTordariaWorldSelected, PlayPetraLevel1Selected, PlayPetraLevel1Start, Revived, ReviveCanceled,
      ClearedNext, ClearedHome, ClearedRetry, FirstAcceleratePress, FirstFireExtinguish, FirstFireSkip,
      FirstElevatorCleared, FirstBehindTheWallsCleared, Cleared, Failed
    }

    public AE_FirstRace(Action action) : base("first_race", ("action", action)) { }
  }
}
