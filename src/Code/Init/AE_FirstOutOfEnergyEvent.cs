// Analytics event: the player ran out of fuel for the first time.
namespace Assets.Code.Init {
  public class AE_FirstOutOfEnergyEvent : AnalyticsEvent {
    public AE_FirstOutOfEnergyEvent(string worldTitle, int levelNumber) : base(
      "first_out_of_energy", ("world", worldTitle), ("level", levelNumber)
    ) { }
  }
}
