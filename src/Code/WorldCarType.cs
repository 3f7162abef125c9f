namespace Assets.Code {
  /// <summary>Which worlds a car skin fits: a world keeps the skins that share a type with it.</summary>
  public enum WorldCarType { Car }
}
