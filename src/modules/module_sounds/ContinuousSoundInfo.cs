using UnityEngine;

namespace Assets.modules.module_sounds {
  /// <summary>A sound asset played for a while by a ContinuousSoundPlayer: music, engines, sprays.</summary>
  public class ContinuousSoundInfo : ScriptableObject {
    public AudioClip clip;
    public float volume = 1;

    // Volume of a sound at position: curve of its distance from the listener as a share of
    // maxDistance (1 with no listener).
    public static float calculateVolume(Vector3 position, AnimationCurve curve, float maxDistance) {
      var listener = Object.FindObjectOfType<AudioListener>();
      if (!listener || maxDistance <= 0) return 1;
      var d = (Vector2) (position - listener.transform.position);
      return Mathf.Clamp01(curve.Evaluate(Mathf.Clamp01(d.magnitude / maxDistance)));
    }
  }
}
