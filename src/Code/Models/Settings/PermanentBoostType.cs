namespace Assets.Code.Models.Settings {
  /// <summary>A boost owned for good rather than picked per race; the game has none yet.</summary>
  public enum PermanentBoostType { NONE }
}
