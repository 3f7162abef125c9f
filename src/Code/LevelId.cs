/*
 * Identifies a level by its zero-based index within a world, compares ids by that index alone, and
 * converts an id implicitly to the one-based level number.
 */
namespace Assets.Code {
  /// <summary>Zero-based level index within a world: id 0 is level number 1.</summary>
  public struct LevelId : System.IEquatable<LevelId> {
    public readonly int value;

    public LevelId(int value) { this.value = value; }

    public static implicit operator LevelNumber(LevelId id) => new LevelNumber(id.value + 1);

    public bool Equals(LevelId other) => value == other.value;
    public override bool Equals(object obj) => obj is LevelId other && Equals(other);
    /// <summary>
    /// The index itself is the hash, so equal ids always hash alike.
    /// </summary>
    public override int GetHashCode() => value;
    public override string ToString() => $"{nameof(LevelId)}({value})";
  }
}
