// Analytics event: the player ran out of fuel again.
namespace Assets.Code.Init {
  public class AE_OutOfEnergyEvent : AnalyticsEvent {
    public AE_OutOfEnergyEvent(string worldTitle, int levelNumber) : base(
      "out_of_energy", ("world", worldTitle), ("level", levelNumber)
    ) { }
  }
}
