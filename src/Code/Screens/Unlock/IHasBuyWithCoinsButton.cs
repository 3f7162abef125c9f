namespace Assets.Code.Screens.Unlock {
  /// <summary>Marks an unlock screen that also sells its item for coins.</summary>
  public interface IHasBuyWithCoinsButton { }
}
