namespace Assets.Code.Screens.Events {
  /// <summary>Marks events raised by a button press; only one of them is taken per frame.</summary>
  public interface ScreenButtonClickEvent { }
}
