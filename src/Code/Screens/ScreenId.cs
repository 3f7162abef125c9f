namespace Assets.Code.Screens {
  /// <summary>How many Back steps lead from a screen to the one named, for ScreenEventBackClicked.</summary>
  public static class ScreenId {
    // The lottery opens over the screen it returns to: one step back.
    public const int play = 1;
  }
}
