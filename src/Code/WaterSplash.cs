using UnityEngine;

namespace Assets.Code {
  /// <summary>Effects of car parts falling in water (Main's splash, or the world's own) or mud (smoke).</summary>
  public static class WaterSplash {
    static GameObject splashGo, smokeGo, worldSplash;

    public static void init(GameObject splashGo, GameObject smokeGo) {
      WaterSplash.splashGo = splashGo;
      WaterSplash.smokeGo = smokeGo;
    }

    // The race's world splash; none means Main's.
    public static void initWorld(GameObject splashParticles) => worldSplash = splashParticles;

    // The effect goes after 2 seconds.
    public static void splash(Vector3 position, bool mud) {
      var prefab = mud ? smokeGo : worldSplash ? worldSplash : splashGo;
      if (prefab) Object.Destroy(Object.Instantiate(prefab, position, Quaternion.identity), 2);
    }
  }
}
