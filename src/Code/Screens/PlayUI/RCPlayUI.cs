/*
 * Drives the RC race screen's turbo button and reports the finishing place. A turbo click during
 * PLAYING, once no cooldown remains, writes turboParameters into the car and turns on its
 * RCTurboParticles and the sound. After turboDuration it writes back the speed values captured
 * when init ran. Update counts the cooldown down and fills turboImage as it elapses. Each FINISHED
 * value from the state stream is turned into a place and pushed through onRCFinished.
 */
using Assets.Code.Models;
using Assets.Code.Utils;
using Assets.modules.module_sounds;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.Screens.PlayUI {
  public class RCPlayUI : StandardPlayUI, IMB_Update {
    [SerializeField] private UIClickForwarder turbo;
    [SerializeField] private CarSpeedParameters turboParameters;
    [SerializeField] private float turboDuration;
    [SerializeField] private float turboCooldown;
    [SerializeField] private Image turboImage;
    [SerializeField] private SoundInfo turboSound;
    
    [SerializeField] private FinishPlaceCounter finishCounter;

    private readonly Subject<FinishPlace> _onRCFinished = new Subject<FinishPlace>();

    public IObservable<FinishPlace> onRCFinished => _onRCFinished;

    /// <summary>
    /// Counts down from turboCooldown each frame and keeps going below zero; any value at or below
    /// zero lets turbo fire.
    /// </summary>
    private float cooldownLeft;

    /// <summary>
    /// Turbo, while the race runs and the cooldown is over: turboParameters drive the car for
    /// turboDuration. When the race finishes, the car's place goes to onRCFinished.
    /// </summary>
    public void init(Car car, IRxVal<PlayScreen.PlayState> state) {
      // Snapshot taken once at init and restored after each turbo, so changes made to the car's
      // speed values later are overwritten when a turbo ends.
      var normal = new CarSpeedParameters(car);
      var particles = car.GetComponentsInChildren<RCTurboParticles>();
      turbo.onClick.subscribe(gameObject, _ => {
        if (cooldownLeft > 0 || state.value != PlayScreen.PlayState.PLAYING) return;
        // The cooldown starts at the click, so it also covers the time the turbo is running.
        cooldownLeft = turboCooldown;
        turboParameters.apply(car);
        foreach (var p in particles) p.setEmission(true);
        if (turboSound) turboSound.play();
        ASync.WithDelay(turboDuration, () => {
          normal.apply(car);
          foreach (var p in particles) p.setEmission(false);
        }, this);
      });
      state.filter(s => s == PlayScreen.PlayState.FINISHED)
        .subscribe(gameObject, _ => _onRCFinished.push(finishCounter.place(car)));
    }

    public void Update() {
      cooldownLeft -= Time.deltaTime;
      // InverseLerp clamps to 0..1: with turboCooldown 4 and cooldownLeft 1, fill is (1-4)/(0-4) =
      // 0.75; once cooldownLeft reaches zero or below, fill stays 1.
      turboImage.fillAmount = Mathf.InverseLerp(turboCooldown, 0, cooldownLeft);
    }


    /// <summary>
    /// Six car speed values kept together; serializable so turboParameters can be set in the
    /// inspector, while the constructor copies a car's current values.
    /// </summary>
    [System.Serializable]
    public class CarSpeedParameters {
      [SerializeField] private float maxSpeed;
      [SerializeField] private float wheelSpeed;
      [SerializeField] private float wheelForce;
      [SerializeField] private float forceRight;
      [SerializeField] private float rotationForce;
      [SerializeField] private Vector2 relativeForce;

      public CarSpeedParameters(Car car) {
        maxSpeed = car.maxSpeed;
        wheelSpeed = car.wheelSpeed;
        wheelForce = car.wheelForce;
        forceRight = car.forceRight;
        rotationForce = car.rotationForce;
        relativeForce = car.relativeForce;
      }

      public void apply(Car car) {
        car.maxSpeed = maxSpeed;
        car.wheelSpeed = wheelSpeed;
        car.wheelForce = wheelForce;
        car.forceRight = forceRight;
        car.rotationForce = rotationForce;
        car.relativeForce = relativeForce;
      }
    }
  }
}
