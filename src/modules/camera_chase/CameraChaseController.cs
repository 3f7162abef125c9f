using UnityEngine;

namespace Assets.modules.camera_chase {
  /// <summary>
  /// Takes the race camera away from the car: chase moves it to a target and keeps it there until
  /// resetChase blends it back to where the camera wants to be, after which the state is idle.
  /// </summary>
  public class CameraChaseController {
    public enum ChaseState { idle, chasing, resetting }

    public ChaseState state { get; private set; } = ChaseState.idle;
    Either<Transform, Vector3> target;
    float duration, zoom, elapsed;
    Vector3 from;

    public void chase(Either<Transform, Vector3> target, float duration, float zoom) {
      this.target = target;
      this.duration = duration;
      this.zoom = zoom;
      elapsed = 0;
      state = ChaseState.chasing;
    }

    // The blend back starts at cameraPos.
    public void resetChase(float duration, Vector3 cameraPos) {
      this.duration = duration;
      from = cameraPos;
      elapsed = 0;
      state = ChaseState.resetting;
    }

    public Vector3 getCameraPos(Vector3 current, Vector3 wanted, float dt) {
      elapsed += dt;
      if (state == ChaseState.chasing) {
        var to = target.fold(t => t ? t.position : current, p => p);
        to.z = zoom;
        // Closes the gap in the time left, so it arrives after duration and then follows the target.
        var left = duration - elapsed + dt;
        return left <= dt ? to : Vector3.Lerp(current, to, dt / left);
      }
      var k = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
      if (k >= 1) state = ChaseState.idle;
      return Vector3.Lerp(from, wanted, k);
    }
  }
}
