using UnityEngine;

namespace Assets.modules.camera_chase {
  /// <summary>A level object that, when invoked, returns the race camera to the car over duration seconds.</summary>
  public class CameraResetChaseEvent : MonoBehaviour {
    static readonly Subject<CameraResetChaseEvent> _onEvent = new Subject<CameraResetChaseEvent>();
    public static IObservable<CameraResetChaseEvent> onEvent => _onEvent;

    public float duration = 1;

    public void invoke() => _onEvent.push(this);
  }
}
