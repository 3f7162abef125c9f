using unity_setting_handles;
using UnityEngine;

namespace Assets.Code.Cars {
  /// <summary>
  /// A trigger that tells when the car's body reaches a point of a Drasator level, once:
  /// eventId 1 is past the fire, 2 the elevator, 3 behind the walls.
  /// </summary>
  public class DrasatorLevelEvents : MonoBehaviour {
    static readonly Subject<int> _onTrigger = new Subject<int>();
    public static IObservable<int> onTrigger => _onTrigger;

    public int eventId;
    bool triggered;

    void OnTriggerEnter2D(Collider2D collision) {
      if (triggered || collision.gameObject.layer != (int) Layers.Body) return;
      triggered = true;
      _onTrigger.push(eventId);
    }
  }
}
