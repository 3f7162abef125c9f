namespace Assets.Code.Screens.Events {
  /// <summary>
  /// What a screen tells the screens part through the event stream: a button, a request to
  /// change screen, and so on. The subclasses live in ScreenEvents.cs.
  /// </summary>
  public abstract class ScreenEvent { }
}
