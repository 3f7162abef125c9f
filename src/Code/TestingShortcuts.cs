// Switch for testers' keyboard shortcuts and the development analytics; off in a release build.
namespace Assets.Code {
  public static class TestingShortcuts {
    public static bool enabled = false;
  }
}
