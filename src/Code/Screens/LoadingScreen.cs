namespace Assets.Code.Screens {
  /// <summary>Shown while the game starts and while a level loads; it takes no part in history.</summary>
  public class LoadingScreen : Screen {
    public override bool recordInHistory => false;
  }
}
