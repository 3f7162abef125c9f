using System;
using Assets.Code.Screens;
using UnityEngine;

namespace Assets.Code {
  /// <summary>
  /// The stunt car of advanced worlds: a push along its facing drives it, and while the race runs
  /// it counts full turns in the air as back or front flips, reports wheelies held for
  /// wheelieSeconds and hits of the driver's head (the first one ends the perfect run). Flipped and
  /// still for flippedLoseSeconds, it is lost.
  /// </summary>
  public class AdvancedCar : BaseCar {
    public enum WheelieState { NONE, BACK, FRONT }

    public float acceleration = 80, brake = 40, wheelieSeconds = 0.5f, flippedLoseSeconds = 4;
    public Collider2D head;

    readonly RxRef<int> _backflips = new RxRef<int>(0), _frontflips = new RxRef<int>(0);
    readonly RxRef<bool> _perfectRun = new RxRef<bool>(true);
    readonly RxRef<float> _tilt = new RxRef<float>(0);
    readonly RxRef<WheelieState> _wheelieState = new RxRef<WheelieState>(WheelieState.NONE);
    readonly Subject<Tpl<bool, int>> _flipPerformed = new Subject<Tpl<bool, int>>();
    readonly Subject<Unit> _headHit = new Subject<Unit>();

    public IRxVal<int> backflips => _backflips;
    public IRxVal<int> frontflips => _frontflips;
    public IRxVal<bool> perfectRun => _perfectRun;
    public IRxVal<float> tilt => _tilt;
    public IRxVal<WheelieState> wheelieState => _wheelieState;
    // (true for a backflip, the flips of that kind so far).
    public IObservable<Tpl<bool, int>> flipPerformed => _flipPerformed;
    public IObservable<Unit> headHit => _headHit;
    public bool startedDriving { get; private set; }

    IRxVal<PlayScreen.PlayState> state;
    bool playing => state == null || state.value == PlayScreen.PlayState.PLAYING;
    float airTurn, lastAngle, flippedSince, wheelieSince;
    WheelieState wheelie;

    // The car's CarAdvancedStats, if its sprites have them, set its drive.
    public void initAdvanced(IRxVal<PlayScreen.PlayState> state) {
      this.state = state;
      var stats = carSprites ? carSprites.GetComponent<CarAdvancedStats>() : null;
      if (stats) {
        acceleration = stats.acceleration;
        maxSpeed = stats.maxSpeed;
        tiltStrength = stats.tilt;
      }
      lastAngle = body.rotation;
      flippedSince = Time.time;
      if (head) head.gameObject.EnsureComponent<Collision2DObs>().collisionEnter.subscribe(gameObject, _ => {
        if (!playing) return;
        _perfectRun.value = false;
        _headHit.push(F.unit);
      });
    }

    public override void updatePhysicsInner(bool accelerate, bool goBack, float tilt) {
      _tilt.value = tilt;
      if (accelerate && playing) startedDriving = true;
      var right = (Vector2) body.transform.right;
      if (accelerate && body.velocity.magnitude < calculatedMaxSpeed) body.AddForce(right * acceleration);
      if (goBack) body.AddForce(-right * brake);
      if (tilt != 0 && Mathf.Abs(body.angularVelocity) < maxTiltSpeed) body.AddTorque(tilt * tiltStrength);

      bool back = leftWheel && leftWheel.IsTouchingLayers(-1), front = rightWheel && rightWheel.IsTouchingLayers(-1);
      var angle = body.rotation;
      if (back || front) airTurn = 0;
      else if (Mathf.Abs(airTurn += Mathf.DeltaAngle(lastAngle, angle)) >= 360) {
        // Turning anticlockwise while driving right brings the nose up and over: a backflip.
        var backflip = airTurn > 0;
        airTurn -= Mathf.Sign(airTurn) * 360;
        var count = backflip ? _backflips : _frontflips;
        if (playing) _flipPerformed.push(F.t(backflip, ++count.value));
      }
      lastAngle = angle;

      var w = back && !front ? WheelieState.BACK : front && !back ? WheelieState.FRONT : WheelieState.NONE;
      if (w != wheelie) { wheelie = w; wheelieSince = Time.time; }
      _wheelieState.value = playing && Time.time - wheelieSince >= wheelieSeconds ? w : WheelieState.NONE;

      var z = body.transform.eulerAngles.z;
      if (z < 90 || z > 270 || body.velocity.magnitude > 1) flippedSince = Time.time;
      else if (Time.time - flippedSince > flippedLoseSeconds) lost = true;
    }
  }
}
