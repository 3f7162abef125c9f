namespace Assets.Code.Screens {
  /// <summary>The parental gate; it opens over a paused race, like the revive screen and the shop.</summary>
  public class ParentalGateScreen : Screen { }
}
