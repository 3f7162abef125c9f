/*
 * Holds a camera offset and a duration together, both set once by the constructor.
 */
using UnityEngine;

namespace Assets.modules.camera_chase {
  public struct CameraOffsetData {
    public readonly Vector3 offset;
    public readonly float duration;

    public CameraOffsetData(Vector3 offset, float duration) {
      this.offset = offset;
      this.duration = duration;
    }
  }
}
