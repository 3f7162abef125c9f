namespace Assets.Code.Screens.Unlock {
  /// <summary>A screen that offers the whole game in one purchase.</summary>
  public interface IHasBuyWholeGameButton {
    UIClickForwarder buyAllContent { get; }
  }
}
