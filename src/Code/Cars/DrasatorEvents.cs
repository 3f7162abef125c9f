/*
 * Tracks which Drasator events the car's body is touching and plays one on request. Trigger enter
 * and exit keep the in-range list up to date. activate takes the first event that is not done,
 * marks it done, sets eventRunning and plays its animation once at the car. When that animation
 * completes, finish hides the animation, clears eventRunning and applies the event's result.
 */
using System.Collections.Generic;
using Assets.Code.Screens;
using Assets.Code.Screens.PlayUI;
using UnityEngine;

namespace Assets.Code.Cars {
  /// <summary>
  /// The Drasator events of a race: which DrasatorEvent the car is at, and playing one when the
  /// player presses the event button (the Drasator's animation at the car, then the event's result).
  /// </summary>
  public class DrasatorEvents {
    readonly BaseCar car;
    readonly DrasatorAnimations anims;
    readonly DrasatorCarSpritesBinding sprites;
    readonly Rigidbody2D coinPrefab;
    /// <summary>
    /// Events whose triggers the body is inside, in order of entry; done events stay in the list
    /// until the body leaves them.
    /// </summary>
    readonly List<DrasatorEvent> inRange = new List<DrasatorEvent>();
    readonly Subject<Unit> _onActivateEvent = new Subject<Unit>();

    public IObservable<Unit> onActivateEvent => _onActivateEvent;
    // Set from the press until the event's animation is over.
    public bool eventRunning { get; private set; }

    public DrasatorEvents(BaseCar car, DrasatorAnimations anims, PlayScreen screen, DrasatorCarSpritesBinding sprites, Rigidbody2D coinPrefab) {
      this.car = car;
      this.anims = anims;
      this.sprites = sprites;
      this.coinPrefab = coinPrefab;
      // Hidden until an event plays.
      anims.gameObject.SetActive(false);
      var go = car.body.gameObject;
      go.EnsureComponent<TriggerEnter2D>().triggerEnter.subscribe(go, c => {
        var e = c.GetComponent<DrasatorEvent>();
        // Skips colliders without a DrasatorEvent, finished events and repeat entries, so
        // forceEvent runs once per entry into range.
        if (!e || e.done || inRange.Contains(e)) return;
        inRange.Add(e);
        if (e.forcer) e.forcer.forceEvent();
      });
      go.EnsureComponent<TriggerExit2D>().triggerExit.subscribe(go, c => inRange.Remove(c.GetComponent<DrasatorEvent>()));
    }

    // The event the car is at; none while one runs.
    public Option<DrasatorEvent> getDrasatorEvent() =>
      eventRunning ? F.none<DrasatorEvent>() : inRange.find(e => e && !e.done);

    public void activate() {
      var opt = getDrasatorEvent();
      if (opt.isNone) return;
      var evt = opt.get;
      // Marking the event done and running before the animation starts means a second press during
      // it returns at once, because getDrasatorEvent then yields none.
      evt.done = eventRunning = true;
      if (evt.forcer) evt.forcer.clickEvent();
      _onActivateEvent.push(F.unit);
      anims.transform.position = (sprites ? sprites.drasatorPosition : car.body.transform).position;
      anims.gameObject.SetActive(true);
      // Plays once on track 0, and finish runs only when it completes.
      anims.animation.AnimationState.SetAnimation(0, animationOf(evt.kind), false).Complete += _ => finish(evt);
    }

    string animationOf(DrasatorEvent.Kind kind) {
      switch (kind) {
        case DrasatorEvent.Kind.PUNCH: return anims.punch;
        case DrasatorEvent.Kind.EXTINGUISH_FIRE: return anims.extinguishFire;
        case DrasatorEvent.Kind.JUMP: return anims.jump;
        case DrasatorEvent.Kind.RUN: return anims.run;
        // HEAL and any other kind play the heal animation.
        default: return anims.heal;
      }
    }

    void finish(DrasatorEvent evt) {
      anims.gameObject.SetActive(false);
      eventRunning = false;
      // The event may be destroyed while the animation plays; then only the hide and reset above
      // happen.
      if (!evt) return;
      foreach (var go in evt.removeOnDone) if (go) go.SetActive(false);
      if (evt.kind == DrasatorEvent.Kind.HEAL) car.restoreMaterial();
      var at = evt.drasatorTarget ? evt.drasatorTarget.position : evt.transform.position;
      for (var i = 0; i < evt.coins; i++)
        Object.Instantiate(coinPrefab, at, Quaternion.identity).velocity = new Vector2(Random.Range(-3f, 3f), Random.Range(5f, 10f));
      evt.onDone?.Invoke();
    }
  }
}
