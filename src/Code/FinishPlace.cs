namespace Assets.Code {
  /// <summary>The place a race was finished in, 1 being first.</summary>
  public struct FinishPlace {
    public readonly uint place;

    public FinishPlace(uint place) { this.place = place; }

    public override string ToString() => $"{nameof(FinishPlace)}({place})";
  }
}
