// Stand-in for TypeSafe's value types (namespace TypeSafe) that its generated classes (SRLayers, SRScenes, SRSortingLayers) are made of.
namespace TypeSafe {
  public sealed class Layer {
    public readonly int index;
    public Layer(string name, int index) { this.index = index; }
    public int mask => 1 << index;
    public static explicit operator int(Layer l) => l.index;
  }

  public sealed class Scene {
    public readonly string name;
    public readonly int index;
    public Scene(string name, int index) { this.name = name; this.index = index; }
    public static explicit operator int(Scene s) => s.index;
  }

  // Converts to its name (for sortingLayerName) and to its order value.
  public sealed class SortingLayer {
    public readonly string name;
    public readonly int value;
    public SortingLayer(string name, int value) { this.name = name; this.value = value; }
    public static implicit operator string(SortingLayer l) => l.name;
    public static explicit operator int(SortingLayer l) => l.value;
  }
}
