using TypeSafe;

/// <summary>The scenes in the build, by build index (as the TypeSafe generator writes them).</summary>
public static class SRScenes {
  public static readonly Scene Loader = new Scene("Loader", 0), Empty = new Scene("Empty", 1);
}
