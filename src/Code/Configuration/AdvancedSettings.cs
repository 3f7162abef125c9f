namespace Assets.Code.Configuration {
  /// <summary>Fuel settings: the tank holds refillAmount units, one unit refills per refillTime.</summary>
  public class AdvancedSettings {
    public readonly int maxFuel;
    public readonly Duration fuelWait;
    public readonly bool freeRefills;

    public AdvancedSettings(int refillAmount, Duration refillTime, bool randomItemChanceForwardPowerEnabled) {
      maxFuel = refillAmount;
      fuelWait = refillTime;
    }
  }
}
