/*
 * Rebuilds Ferr2D path terrains so that they follow a polyline of track joint points, with one
 * dirty flag per terrain. setDirty flags every terrain. regenerateBackgrounds then rebuilds all of
 * them when forced, or only the first dirty one per call otherwise. Awake must run first because
 * it sizes the flag array to match the terrains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.tinylabproductions.TLPLib.Components.Interfaces;
using com.tinylabproductions.TLPLib.Extensions;
using UnityEngine;

namespace Assets.Code.Endless {
  public class EndlessLevelBackgroundTerrains : MonoBehaviour, IMB_Awake {
    [SerializeField]
    private Ferr2DT_PathTerrain[] backgroundTerrains;

    /// <summary>
    /// Parallel to backgroundTerrains by index.
    /// </summary>
    private bool[] dirty;

    public void Awake() {
      dirty = backgroundTerrains.map(_ => false);
    }

    public void setDirty() {
      for (int i = 0; i < dirty.Length; i++) {
        dirty[i] = true;  
      }
    }
    
    /// <summary>
    /// Returns true only after a single unforced rebuild; a forced call rebuilds all terrains and
    /// returns false.
    /// </summary>
    public bool regenerateBackgrounds(List<Vector3> points, Vector2 carPos, bool force) {
      for (int i = 0; i < dirty.Length; i++) {
        if (!dirty[i] && !force) continue;
        dirty[i] = false;
        generateBackground(points, carPos, backgroundTerrains[i]);
        if (!force) return true;
      }
      return false;
    }

    private static void generateBackground(List<Vector3> points, Vector2 carPos, Ferr2DT_PathTerrain backgroundTerrain) {
      if (points.Count < 1) return;
      List<Vector2> verts = backgroundTerrain.Path.pathVerts;
      verts.Clear();
      // Splits each segment into steps of at most 100 units. Example: 250 units gives ceil(2.5)=3
      // steps of about 83.3, with the last step landing on vert.
      Action<Vector2> addNewVert = vert => {
        if (verts.Count == 0) verts.Add(vert);
        else {
          Vector2 lastVert = verts.Last();
          float distance = Vector2.Distance(lastVert, vert);
          Vector2 dir = (vert - lastVert).normalized;
          int numCuts = Mathf.CeilToInt(distance / 100f);
          for (int i = 1; i <= numCuts; i++) {
            verts.Add(lastVert + dir * distance * i / numCuts);
          }
        }
      };
      for (int i = 0; i < points.Count; i++) {
        Vector3 curr = points[i];
        if (i == 0) {
          // Adds flat points 200 and 100 units left of the first point, and later right of the
          // last, so the terrain extends past both ends of the track; these are added without
          // subdivision.
          for (int j = 2; j >= 1; j--) {
            verts.Add(curr - new Vector3(100 * j, 0, 0));
          }
        }
        addNewVert(curr);
        if (i == points.Count - 1) {
          for (int j = 1; j <= 2; j++) {
            verts.Add(curr + new Vector3(100 * j, 0, 0));
          }
        }
      }
      // Puts the fill bottom 300 units below the car's current height.
      backgroundTerrain.fillY = carPos.y - 300f;
      backgroundTerrain.Build(false);
    }
  }
}
