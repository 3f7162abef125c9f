namespace Assets.Code.Endless {
  /// <summary>Saved by number: keep the codes.</summary>
  public enum MissionType {
    CollectCoins = 0,
    CompleteHighestLevel = 1,
    FindObject = 2,
    GoXMetersInEndless = 3,
    CompleteLevelInXSeconds = 4,
    DontUsePowerup = 5,
    CompleteLevel4 = 6
  }
}
