using UnityEngine;

namespace Assets.modules.camera_chase {
  /// <summary>
  /// A level object that, when invoked (e.g. by a trigger's UnityEvent), turns the race camera to
  /// target (or to position when no target is set) at the zoom, over duration seconds.
  /// </summary>
  public class CameraChaseEvent : MonoBehaviour {
    static readonly Subject<CameraChaseEvent> _onEvent = new Subject<CameraChaseEvent>();
    public static IObservable<CameraChaseEvent> onEvent => _onEvent;

    public Transform target;
    public Vector3 position;
    public float duration = 1, zoom = -20;

    public Either<Transform, Vector3> transformToChase =>
      target ? Either<Transform, Vector3>.Left(target) : Either<Transform, Vector3>.Right(position);

    public void invoke() => _onEvent.push(this);
  }
}
