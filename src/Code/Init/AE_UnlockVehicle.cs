// Analytics event: a car was unlocked.
namespace Assets.Code.Init {
  public class AE_UnlockVehicle : AnalyticsEvent {
    public AE_UnlockVehicle(RaceEventData race, string carTitle) : base(
      "unlock_vehicle", race.with(("unlocked_car", carTitle))
    ) { }
  }
}
