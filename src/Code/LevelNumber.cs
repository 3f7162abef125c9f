/*
 * Wraps a one-based level number with value equality, and converts it implicitly to the zero-based
 * LevelId by subtracting one.
 */
namespace Assets.Code {
  /// <summary>One-based level number within a world: number 1 is level id 0.</summary>
  public struct LevelNumber : System.IEquatable<LevelNumber> {
    public readonly int value;

    public LevelNumber(int value) { this.value = value; }

    public LevelNumber next => new LevelNumber(value + 1);

    /// <summary>
    /// Example: LevelNumber(3) converts to LevelId(2), and its next, LevelNumber(4), converts to
    /// LevelId(3).
    /// </summary>
    public static implicit operator LevelId(LevelNumber number) => new LevelId(number.value - 1);

    public bool Equals(LevelNumber other) => value == other.value;
    public override bool Equals(object obj) => obj is LevelNumber other && Equals(other);
    public override int GetHashCode() => value;
    public override string ToString() => $"{nameof(LevelNumber)}({value})";
  }
}
