namespace unity_setting_handles {
  /// <summary>The project's physics layers of the car's parts (see SRLayers for the others).</summary>
  public enum Layers { Body = 8, Wheel = 9 }
}
