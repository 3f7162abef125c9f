using UnityEngine;

namespace Assets.modules.camera_chase {
  /// <summary>A level object that, when invoked, shifts the race camera by offset, easing in over duration seconds.</summary>
  public class MoveCameraOffsetOverTime : MonoBehaviour {
    static readonly Subject<MoveCameraOffsetOverTime> _onEvent = new Subject<MoveCameraOffsetOverTime>();
    public static IObservable<MoveCameraOffsetOverTime> onEvent => _onEvent;

    public Vector3 offset;
    public float duration = 1;

    public void invoke() => _onEvent.push(this);
  }
}
