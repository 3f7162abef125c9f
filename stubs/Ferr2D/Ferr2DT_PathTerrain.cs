// Stand-in for Ferr2D's path terrain (Ferr2DT_PathTerrain, Ferr2D_Path): holds its path points and fill settings; builds no mesh.
using System.Collections.Generic;
using UnityEngine;

public class Ferr2D_Path : MonoBehaviour {
  public List<Vector2> pathVerts = new List<Vector2>();
}

public class Ferr2DT_PathTerrain : MonoBehaviour {
  public float fillY;
  Ferr2D_Path path;
  public Ferr2D_Path Path {
    get {
      if (!path) path = GetComponent<Ferr2D_Path>();
      if (!path) path = gameObject.AddComponent<Ferr2D_Path>();
      return path;
    }
  }
  // Building makes the terrain's mesh and colliders from the path: drawing, which has no stand-in here.
  public void Build(bool fullBuild) { }
}
