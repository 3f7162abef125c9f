/*
 * Widens a trail as the object moves faster, easing the width toward a speed-based target each
 * frame. It resets to the minimum width on enable and disable.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.Code.Pony {
  public class PonyTrailSizer : MonoBehaviour {
    public TrailRenderer trail;
    public RangeFloat trailWidthRange;
    public float maxMoveSpeed;
    public float changeSpeed;

    Vector3 lastPos;

    public void OnEnable() {
      // The position is reset so the first frame after enabling does not read a jump as speed.
      lastPos = transform.position;
      trail.startWidth = trailWidthRange.min;
    }

    public void OnDisable() {
      trail.startWidth = trailWidthRange.min;
    }

    public void LateUpdate() {
      // No time passed (paused), so there is no speed to measure.
      if (Time.deltaTime <= 0) return;
      var pos = transform.position;
      float speed = (pos - lastPos).magnitude / Time.deltaTime;
      lastPos = pos;
      var originalWidth = trail.startWidth;
      // Mathf.Lerp clamps speed/maxMoveSpeed to 0–1, so faster motion gives the max width. With
      // min 0.1, max 0.5 and half speed, the target is 0.3. The width then moves
      // deltaTime*changeSpeed of the way there.
      trail.startWidth = trail.endWidth =
        Mathf.Lerp(originalWidth, Mathf.Lerp(trailWidthRange.min, trailWidthRange.max, speed / maxMoveSpeed),
          Time.deltaTime * changeSpeed);
    }
  }
}
