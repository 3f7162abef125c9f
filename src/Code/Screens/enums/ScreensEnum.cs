namespace Assets.Code.Screens.enums {
  /// <summary>The screens that ads and banners are configured for; ScreensEnumExts parses their names.</summary>
  public enum ScreensEnum {
    Start, CarSelect, LevelSelect, WorldSelect, WorldUnlock, NoAds, Play, LevelFinished, ParentalGate, Settings,
    Lottery, Currency
  }
}
