using TypeSafe;

/// <summary>The project's sorting layers (as the TypeSafe generator writes them).</summary>
public static class SRSortingLayers {
  public static readonly SortingLayer Foreground = new SortingLayer("Foreground", 1), Dialog = new SortingLayer("Dialog", 2);
}
