/*
 * Holds the backflip and frontflip counts and whether the run was perfect; the constructor only
 * copies them into read-only fields.
 */
namespace Assets.Code {
  /// <summary>The stunts of an advanced-mode run.</summary>
  public struct LevelCompletedAdvancedData {
    public readonly int backflips, frontflips;
    public readonly bool perfectRun;

    public LevelCompletedAdvancedData(int backflips, int frontflips, bool perfectRun) {
      this.backflips = backflips;
      this.frontflips = frontflips;
      this.perfectRun = perfectRun;
    }
  }
}
