using UnityEngine;

namespace Assets.Code {
  /// <summary>
  /// On a car part with a collider: splashes when it falls in a "water" or "mud" trigger and
  /// floats there, pushed up and slowed down.
  /// </summary>
  public class WaterFloatSimple : MonoBehaviour {
    public float floatForce = 20, drag = 1;
    Rigidbody2D body;
    readonly Subject<Collider2D> _splash = new Subject<Collider2D>();
    public IObservable<Collider2D> splash => _splash;

    void Awake() => body = GetComponent<Rigidbody2D>();

    static bool liquid(Collider2D c) => c.CompareTag("water") || c.CompareTag("mud");

    void OnTriggerEnter2D(Collider2D c) {
      if (!liquid(c)) return;
      WaterSplash.splash(transform.position, c.CompareTag("mud"));
      _splash.push(c);
    }

    void OnTriggerStay2D(Collider2D c) {
      if (body && liquid(c)) body.AddForce(Vector2.up * floatForce - body.velocity * drag);
    }
  }
}
