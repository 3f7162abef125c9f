using TypeSafe;

/// <summary>The project's layers (as the TypeSafe generator writes them; the car's are in unity_setting_handles.Layers).</summary>
public static class SRLayers {
  public static readonly Layer UI = new Layer("UI", 5), Terrain = new Layer("Terrain", 10),
    Enemy = new Layer("Enemy", 11), Menu = new Layer("Menu", 12);
}
