using System.Collections.Generic;
using UnityEngine;

namespace Assets {
  /// <summary>
  /// Meshes for WindySprite: the sprite's quad, whose vertex colours tell the wind shader how far
  /// each corner sways (red) and with what phase (green, the shift). Built once per data.
  /// </summary>
  public static class WindySpriteHelper {
    public readonly record struct WindySpriteData(Sprite sprite, WindySprite.Type type, byte shift);

    static readonly Dictionary<WindySpriteData, Mesh> meshes = new Dictionary<WindySpriteData, Mesh>();
    static Material material;

    public static Material getDefaultMaterial() =>
      material ? material : material = new Material(Shader.Find("Sprites/WindySprite")) { name = "WindySprite" };

    // LINEAR sways the top edge only, CIRCULAR every corner, NONE nothing. force builds it anew.
    public static Mesh getModifiedMesh(WindySpriteData data, bool force) {
      if (!force && meshes.TryGetValue(data, out var cached) && cached) return cached;
      var b = data.sprite.bounds;
      byte top = data.type == WindySprite.Type.NONE ? (byte) 0 : (byte) 255;
      var bottom = data.type == WindySprite.Type.CIRCULAR ? top : (byte) 0;
      var mesh = new Mesh {
        name = data.sprite.name,
        vertices = new[] { new Vector3(b.min.x, b.min.y), new Vector3(b.min.x, b.max.y), new Vector3(b.max.x, b.max.y), new Vector3(b.max.x, b.min.y) },
        uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) },
        colors32 = new[] { bottom, top, top, bottom }.map(r => new Color32(r, data.shift, 0, 255)),
        triangles = new[] { 0, 1, 2, 0, 2, 3 }
      };
      mesh.RecalculateBounds();
      return meshes[data] = mesh;
    }
  }
}
