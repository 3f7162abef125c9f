/*
 * Runs the in-race HUD for a car: it picks a boost, fires it, shows the event button and handles
 * pause. When init runs it either opens a boost popup while paused or falls back to NONE, then
 * wires the boost, event and pause buttons; init has to run before Update and FixedUpdate, which
 * read the car, events and camera it stores. Each boost runs as a call or coroutine that shares
 * boostRunning, cooldownLeft, the car's colliders and the stopTime multiplier. FixedUpdate records
 * the car every physics step for the time-shift rewind and steers the rocket along terrain.
 * Pausing and resuming go through pauseState, stopTime and isPaused together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Bindings;
using Assets.Code.Cars;
using static Assets.Code.Endless.PlayerMissions;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using Assets.modules.module_sounds;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using InControl;
using JetBrains.Annotations;
using AdvancedInspector;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Components.Controller;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.dispose;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using TypeSafe;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;

namespace Assets.Code.Screens.PlayUI
{
  public class DrasatorPlayUI : StandardPlayUI, IMB_Update, IMB_FixedUpdate, IMB_OnDisable
  {
    #region Public fields

    /// <summary>
    /// Serialized as numbers: BOOST is 0, and the explicit 2 on ROCKET makes JUMP 3, SANDS_OF_TIME
    /// 4, BREAK 5 and NONE 6, with no member at 1.
    /// </summary>
    public enum BoostType
    {
      BOOST,
      ROCKET = 2,
      JUMP,
      SANDS_OF_TIME,
      BREAK,
      NONE
    }

    [SerializeField] UIDownUpForwarder eventButton;
    [SerializeField] UIClickForwarder settingsButton;
    [SerializeField] public UIClickForwarder restartButton;
    [SerializeField] public UIClickForwarder homeButton;
    [SerializeField] public UIClickForwarder resumeButton;

    [SerializeField] Transform boostImagePatrent;
    [SerializeField] List<BoostIconBinding> boostIcons;
    /// <summary>
    /// Overwritten with the chosen boost's cooldown when its button is created; Update uses it as
    /// the full span of the icon's fill.
    /// </summary>
    [SerializeField][FormerlySerializedAs("cooldown")] float boostCooldown;
    [SerializeField] public BoostType boostType;

    [SerializeField] RCPlayUI.CarSpeedParameters turboParameters;
    [SerializeField] float turboDuration;
    [SerializeField] float breakDuration;
    [SerializeField] float jumpSpeedReduction;
    [SerializeField] bool useEditedTimeShift;
    [SerializeField] float timeShiftRecordDuration;
    [SerializeField] float timeShiftReverseDuration;
    [SerializeField] float rocketDuration;
    [SerializeField] float rocketSpeed;
    [SerializeField] float rocketDirection;
    [SerializeField][Group("Sounds")] ContinuousSoundPlayer rocketSound;
    [SerializeField][Group("Sounds")] ContinuousSoundPlayer timeShiftSound;
    [SerializeField][Group("Sounds")] SoundInfo boostSound;
    [SerializeField][Group("Sounds")] SoundInfo brakeSound;
    [SerializeField][Group("Sounds")] SoundInfo jumpSound;
    [SerializeField] GameObject pausePanel;
    [SerializeField] GameObject goIcon;
    [SerializeField] BoostPopup boostPopup;
    [SerializeField, NotNull] ControlsTutorial controlsTutorial;
    /// <summary>
    /// Each per-level curve is evaluated at the boost model's level and, for durations, added to
    /// the base field; for example the default turbo curve adds 0 s at level 0 and 1.5 s at level
    /// 15.
    /// </summary>
    [SerializeField, Group("Boost curves")] AnimationCurve turboDurationPerLevel = new AnimationCurve(new Keyframe(0, 0), new Keyframe(15, 1.5f));
    [SerializeField, Group("Boost curves")] AnimationCurve breakReducePerLevel = new AnimationCurve(new Keyframe(0, 0), new Keyframe(15, 2.25f));
    [SerializeField, Group("Boost curves")] AnimationCurve jumpForcePerLevelX = new AnimationCurve(new Keyframe(0, 0), new Keyframe(15, 45f));
    [SerializeField, Group("Boost curves")] AnimationCurve jumpForcePerLevelY = new AnimationCurve(new Keyframe(0, 0), new Keyframe(15, 45));
    [SerializeField, Group("Boost curves")] AnimationCurve timeShiftDurationPerLevel = new AnimationCurve(new Keyframe(0, 0), new Keyframe(3, 1.5f));
    [SerializeField, Group("Boost curves")] AnimationCurve rocketDurationPerLevel = new AnimationCurve(new Keyframe(0, 0), new Keyframe(15, 2.25f));
    /// <summary>
    /// Cooldown curves give seconds until the next use; with the defaults, turbo falls from 15 s at
    /// level 0 to 3 s at level 15.
    /// </summary>
    [SerializeField, Group("Boost cooldown curves")] AnimationCurve turboCooldown = new AnimationCurve(new Keyframe(0, 15), new Keyframe(15, 3));
    [SerializeField, Group("Boost cooldown curves")] AnimationCurve breakCooldown = new AnimationCurve(new Keyframe(0, 15), new Keyframe(15, 1));
    [SerializeField, Group("Boost cooldown curves")] AnimationCurve jumpCooldown = new AnimationCurve(new Keyframe(0, 15), new Keyframe(15, 3));
    [SerializeField, Group("Boost cooldown curves")] AnimationCurve timeShiftCooldown = new AnimationCurve(new Keyframe(0, 15), new Keyframe(3, 3));
    [SerializeField, Group("Boost cooldown curves")] AnimationCurve rocketCooldown = new AnimationCurve(new Keyframe(0, 15), new Keyframe(15, 3));
    [SerializeField, Group ("Boost misc curves")] AnimationCurve afterBreakDuration = new AnimationCurve(new Keyframe(0, 1), new Keyframe(15, 1));

    #endregion

    #region Private fields

    /// <summary>
    /// Counts down by Time.deltaTime every Update and may go negative; starting at 0 means the
    /// boost is usable right away, since the button only needs it at or below 0.
    /// </summary>
    float cooldownLeft;
    Car car;
    DrasatorPhysicsBinding drasatorBinding;
    DrasatorCarParticles drasatorParticles;
    /// <summary>
    /// How many physics steps of history the rewind keeps; positionHistory is trimmed to this
    /// length.
    /// </summary>
    int timeShiftFrames;
    Rigidbody2D[] carBodies;
    bool runRocketBoost;
    Vector2 rocketVelocity;
    /// <summary>
    /// Rocket heading in degrees, eased each physics step toward the terrain tangent.
    /// </summary>
    float currentRocketDirection;
    Camera camera;
    bool boostSelectOpened;
    bool isTutorialOpen;
    /// <summary>
    /// Only PLAYING and PAUSED change anything here: pause acts only from PLAYING, and resume only
    /// from PAUSED.
    /// </summary>
    PauseState pauseState = PauseState.PLAYING;
    /// <summary>
    /// Picks the cooldown curve matching the model's type and evaluates it at the model's level;
    /// NONE and unknown types give 0, and unknown types also log an error.
    /// </summary>
    public float getCooldown(DrasatorBoostModel boost) {
      switch (boost.type) {
        case BoostType.BOOST: return turboCooldown.Evaluate(boost.level.value);
        case BoostType.ROCKET: return rocketCooldown.Evaluate(boost.level.value);
        case BoostType.BREAK: return breakCooldown.Evaluate(boost.level.value);
        case BoostType.JUMP: return jumpCooldown.Evaluate(boost.level.value);
        case BoostType.SANDS_OF_TIME: return timeShiftCooldown.Evaluate(boost.level.value);
        case BoostType.NONE: return 0;
        default:
          Log.d.error("Unrecognized boost type");
          return 0;
      }
    }

    float calculateTurboDuration() => turboDuration + turboDurationPerLevel.Evaluate(boostModel.level.value);

    Vector2 calculateJumpForce() => new Vector2(jumpForcePerLevelX.Evaluate(boostModel.level.value), jumpForcePerLevelY.Evaluate(boostModel.level.value));

    float calculateTimeShiftDuration() => timeShiftRecordDuration + timeShiftDurationPerLevel.Evaluate(boostModel.level.value);

    float calculateRocketDuration() => rocketDuration + rocketDurationPerLevel.Evaluate(boostModel.level.value);

    /// <summary>
    /// The floor keeps the brake from lasting zero or less: with the default curve at level 15 it
    /// subtracts 2.25, so a base of 2 s would give −0.25 s and is raised to 0.1 s.
    /// </summary>
    float calculateBreakDuration() => Mathf.Max(breakDuration - breakReducePerLevel.Evaluate(boostModel.level.value), .1f);


    static readonly WaitForFixedUpdate waitFixed = new WaitForFixedUpdate();
    /// <summary>
    /// Holds one RecordedFrame per physics step, oldest at the front; the time shift plays it back
    /// from newest to oldest.
    /// </summary>
    readonly Queue<RecordedFrame> positionHistory = new Queue<RecordedFrame>();
    /// <summary>
    /// Built with factor 0 and inactive; switching it on freezes scaled time during pause and
    /// rewind.
    /// </summary>
    readonly TimeScaleMultiplier stopTime = TimeScaleMultiplier.a(0, false);

    public bool boostRunning { get; private set; }
    /// <summary>
    /// Mirrors pauseState for outside observers; pause and resume set it together with stopTime.
    /// </summary>
    public readonly IRxRef<bool> isPaused = RxRef.a(false);

    #endregion

    #region Init

    /// <summary>
    /// Stores the dependencies, finds the car's physics binding, then either opens the boost popup
    /// (when any non-NONE boost is unlocked) or takes the NONE model. It wires the event and pause
    /// buttons afterwards in both cases. If the car has no DrasatorPhysicsBinding it logs and
    /// returns early, so no boost, event or pause button gets wired.
    /// </summary>
    public void init(
      Car car,
      DrasatorEvents drasatorEvents,
      [NotNull] Action boostUsed,
      LORVARELAnalytics analytics,
      GameCoinsModel coins,
      Dictionary<BoostType, DrasatorBoostModel> boostModels,
      Camera camera,
      Option<Act<BoostType>> boostChosen,
      IObserver<ScreenEvent> eventStream,
      WorldLevelId currentWorldLevel
    )
    {
      this.car = car;
      this.drasatorEvents = drasatorEvents;
      // Starts with the BOOST model even before the player chooses. The level-based values
      // computed below, such as timeShiftFrames, use this model's level until a boost is chosen.
      boostModel = boostModels[BoostType.BOOST];
      this.analytics = analytics;
      this.coins = coins;
      this.camera = camera;
      this.eventStream = eventStream;
      drasatorBinding = car.GetComponent<DrasatorPhysicsBinding>();
      goIcon.SetActive(true);
      if (drasatorBinding == null) {
        Log.d.error($"{nameof(DrasatorPhysicsBinding)} - no instance found");
        return;
      }
      // Uses the car's own particle set when it has one, and otherwise the binding's.
      car.drasatorParticles.voidFold(
        () => drasatorParticles = drasatorBinding.drasatorParticles,
        p => drasatorParticles = p
      );
      #pragma warning disable CS0618
      carBodies = car.GetComponentsInChildren<Rigidbody2D>();
      #pragma warning restore CS0618
      // Captures the car's speed settings now, before any boost, so the turbo can restore them
      // when it ends.
      var initialParameters = new RCPlayUI.CarSpeedParameters(car);
      // For example, 1.5 s of history at the usual 0.02 s physics step gives 75 frames.
      timeShiftFrames = (calculateTimeShiftDuration() / Time.fixedDeltaTime).roundToInt();
      // Each call creates a new tutorial under this UI and returns a future; the future completes,
      // and the tutorial is destroyed, on the first press of its button or the back action.
      Fn<Future<Unit>> showTutorial = () =>
        Future<Unit>.async(p => {
          var tutorial = Instantiate(controlsTutorial, transform);
          isTutorialOpen = true;
          // The tutorial's boost part appears only when at least one non-NONE boost is unlocked,
          // using the same test as the popup.
          tutorial.boost.SetActive(boostModels.Count(pair => pair.Value.unlocked.value && pair.Key != BoostType.NONE) > 0);
          var screenEvent = new PlayUIButton(tutorial.gameObject, new[] {tutorial.button.gameObject}, new[] {InputController.playerActions.back});
          screenEvent.onClick.subscribeForOneEvent(gameObject.asDisposableTracker(), _ => {
            isTutorialOpen = false;
            Destroy(tutorial.gameObject);
            p.complete(F.unit);
            });
        });
      var shouldShowTutorial = Defines.FIRE_TV  && isTutorialLevel(currentWorldLevel);
      if (boostModels.Count(pair => pair.Value.unlocked.value && pair.Key != BoostType.NONE) > 0) {
        // The popup completes the promise with the picked model. Until then the game is paused
        // with skipAd set, and boostSelectOpened makes handleBack ignore the back key.
        Future<DrasatorBoostModel>.async(p => {
            boostSelectOpened = true;
            boostPopup.gameObject.SetActive(true);
            new BoostPopup.Init(boostPopup, boostModels, p, boostImagePatrent.position);
            pause(true);
          })
          .onComplete(boost => {
            // Listeners hear of the choice first. Then the popup closes and the game resumes,
            // after the tutorial closes if there is one, and only then is the boost button built
            // for the chosen model.
            foreach (var b in boostChosen) b(boost.type);
            boostPopup.gameObject.SetActive(false);
            boostSelectOpened = false;
            if (shouldShowTutorial) {
              showTutorial().onComplete(_ => resume());
            }
            else resume();
            createBoostButton(boost, boostUsed, initialParameters);
          });
      }
      else {
        // With nothing unlocked no boost button is created, so boostIconGoOpt stays None and
        // Update never touches an icon.
        foreach (var b in boostChosen) b(BoostType.NONE);
        boostModel = boostModels[BoostType.NONE];
        boostPopup.gameObject.SetActive(false);
        if (shouldShowTutorial) {
          pause(true);
          showTutorial().onComplete(_ => resume());
        }
      }
      pausePanel.SetActive(false);
      // Fires on press rather than on release, through the UI button or the A action.
      new PlayUIButton(
        eventButton.gameObject, new[] {eventButton.gameObject}, new[] {InputController.playerActions.a}
      ).onDown.subscribe(
        gameObject, _ => {
          drasatorEvents.activate();
        }
      );
      // All four buttons share one toggle: settings pauses while playing, and the other three,
      // which the pause panel shows, resume from the paused state.
      settingsButton.uiClick().subscribe(gameObject, _ => togglePause());
      resumeButton.uiClick().subscribe(gameObject, _ => togglePause());
      homeButton.uiClick().subscribe(gameObject, _ => togglePause());
      restartButton.uiClick().subscribe(gameObject, _ => togglePause());
    }
    #endregion
    
    /// <summary>
    /// True only for level 1 of world 1 or world 2; together with the FIRE_TV define it decides
    /// whether the controls tutorial appears.
    /// </summary>
    private static bool isTutorialLevel(WorldLevelId currentWorldLevel) =>
		  (currentWorldLevel.worldNr == 1 || currentWorldLevel.worldNr == 2) && currentWorldLevel.levelNr == 1;

    /// <summary>
    /// Creates the icon for the chosen type under the boost parent and makes it a button on the Y
    /// or Down action. A press is accepted only when the cooldown has run out, no event is running
    /// and the game is playing. Each press calls boostUsed, clears camera overrides and restarts
    /// the cooldown before starting the boost, even for NONE. First throws if boostIcons has no
    /// entry of the chosen type.
    /// </summary>
    void createBoostButton(DrasatorBoostModel model, [NotNull] Action boostUsed, RCPlayUI.CarSpeedParameters initialParameters) {
      boostModel = model;
      // The rewind window follows the chosen boost's level.
      timeShiftFrames = (calculateTimeShiftDuration() / Time.fixedDeltaTime).roundToInt();
      var boost = Instantiate(boostIcons.First(ele => ele.boostType == boostModel.type));
      boost.transform.SetParent(boostImagePatrent, false);
      boostCooldown = getCooldown(boostModel);
      boostIconGoOpt = boost.some();
      new PlayUIButton(
        boost.gameObject, new[] {boost.gameObject}, new[] {InputController.playerActions.y, InputController.playerActions.down},
        extraPrecondition: () => cooldownLeft <= 0 && !drasatorEvents.eventRunning && pauseState == PauseState.PLAYING
      ).onClick.subscribe(
        gameObject, _ => {
          boostUsed();
          resetCarStuff();
          // Setting the full cooldown here makes the icon's fill start again from empty on the
          // next Update.
          cooldownLeft = getCooldown(boostModel);
          switch (boostModel.type) {
            case BoostType.BOOST:
              applyBoost(initialParameters);
              break;
            case BoostType.BREAK:
              StartCoroutine(breakRoutineV2());
              break;
            case BoostType.JUMP:
              applyJump();
              break;
            case BoostType.SANDS_OF_TIME:
              StartCoroutine(timeShiftRoutine());
              break;
            case BoostType.ROCKET:
              StartCoroutine(rocketRoutine3());
              break;
            case BoostType.NONE:
              return;
            default:
              throw new ArgumentOutOfRangeException();
          }
        }
      );
    }

    Option<BoostIconBinding> boostIconGoOpt = Option<BoostIconBinding>.None;
    DrasatorEvents drasatorEvents;
    DrasatorBoostModel boostModel;
    LORVARELAnalytics analytics;
    GameCoinsModel coins;
    IObserver<ScreenEvent> eventStream;

    /// <summary>
    /// Clears any custom camera zoom, zoom speed and move speed on the play screen, if one exists,
    /// so a boost starts from the default camera.
    /// </summary>
    void resetCarStuff() {
      foreach (var playScreen in PlayScreen.instance) {
        playScreen.customCameraZoomSpeed = F.none<float>();
        playScreen.customCameraZoom = F.none<float>();
        playScreen.customCameraMoveSpeed = F.none<float>();
      }
    }

    #region Boost implementations

    #region Rocket

    IEnumerator rocketRoutine() {
      boostRunning = true;
      yield return waitFixed;
      car.setControlsActive(false);
      var endTime = Time.time + calculateRocketDuration();
      var angle = rocketDirection * Mathf.Deg2Rad;
      var speed = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * rocketSpeed;
      while (Time.time < endTime) {
        car.body.rotation = rocketDirection;
        foreach (var rigidBody in carBodies) {
          rigidBody.velocity = speed;
        }
        yield return waitFixed;
      }
      car.setControlsActive(true);
      boostRunning = false;
    }

    IEnumerator rocketRoutine2() {
      boostRunning = true;
      yield return waitFixed;
      car.setControlsActive(false);
      var endTime = Time.time + calculateRocketDuration();
      var angle = rocketDirection * Mathf.Deg2Rad;
      rocketVelocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * rocketSpeed;
      runRocketBoost = true;
      car.body.freezeRotation = true;
      while (Time.time < endTime) {
        yield return waitFixed;
      }
      runRocketBoost = false;
      car.body.freezeRotation = false;
      car.setControlsActive(true);
      boostRunning = false;
    }

    /// <summary>
    /// Rocket boost: for its duration the car's normal colliders are swapped for the rocket
    /// colliders, controls are off and rotation is frozen. Meanwhile FixedUpdate, seeing
    /// runRocketBoost, sets the heading and velocity each physics step. Waiting one physics step
    /// before taking control gives the collider swap a step to take effect. The end time uses
    /// scaled Time.time, so the boost lasts calculateRocketDuration seconds of game time.
    /// </summary>
    IEnumerator rocketRoutine3() {
      boostRunning = true;
      rocketSound.playWithTarget(car.gameObject);
      foreach (var collider2D in drasatorBinding.carColliders) collider2D.enabled = false;
      foreach (var collider2D in drasatorBinding.rocketColliders) collider2D.enabled = true;
      foreach (var particleSystem in drasatorParticles.rocketParticles) particleSystem.setEmissionEnabled(true);
      drasatorParticles.rocketAnim.DORestart();
      drasatorParticles.rocketAnim.DOPlay();
      yield return waitFixed;
      car.setControlsActive(false);
      var endTime = Time.time + calculateRocketDuration();
      runRocketBoost = true;
      car.body.freezeRotation = true;
      // Resetting to 0 makes each rocket start flying level to the right and then turn toward the
      // terrain.
      currentRocketDirection = 0;
      while (Time.time < endTime) {
        yield return waitFixed;
      }
      runRocketBoost = false;
      car.body.freezeRotation = false;
      car.setControlsActive(true);
      foreach (var collider2D in drasatorBinding.carColliders) collider2D.enabled = true;
      foreach (var collider2D in drasatorBinding.rocketColliders) collider2D.enabled = false;
      foreach (var particleSystem in drasatorParticles.rocketParticles) particleSystem.setEmissionEnabled(false);
      rocketSound.fadeOut();
      drasatorParticles.rocketAnim.DOPlayBackwards();
      boostRunning = false;
    }

    #endregion

    #region TimeShift

    /// <summary>
    /// Rewind: it freezes scaled time, disables the car's colliders and leaves a black ghost behind
    /// at the oldest recorded pose. It then plays the recorded frames backwards over
    /// timeShiftReverseDuration seconds of unscaled time, because scaled time is stopped.
    /// Afterwards it clears the history, unfreezes time and turns colliders back on. With fewer
    /// than two recorded frames nothing moves, but the freeze, collider and sprite steps still run.
    /// </summary>
    IEnumerator timeShiftRoutine() {
      boostRunning = true;
      timeShiftSound.playWithTarget(car.gameObject);
      // The ghost is a copy of the car's sprites at sorting order −100, so it draws behind most
      // sprites; its audio is switched off so it makes no sound.
      var ghost = Instantiate(car.carSprites);
      ghost.enabled = false;
      foreach (var spriteRenderer in ghost.GetComponentsInChildren<SpriteRenderer>()) {
        spriteRenderer.color = Color.black;
        spriteRenderer.sortingOrder = -100;
      }
      foreach (var textMesh in ghost.GetComponentsInChildren<TextMesh>()) {
        textMesh.color = Color.black;
      }
      foreach (var audioSource in F.opt(ghost.GetComponent<AudioSource>()))
        audioSource.enabled = false;
      car.carSprites.fadeOut();
      stopTime.active = true;
      foreach (var collider2D in drasatorBinding.carColliders) collider2D.enabled = false;
      // Waiting one frame lets the freeze apply before the history is copied; the copy stays fixed
      // while playback runs.
      yield return null;
      var newPositions = positionHistory.ToArray();
      if (newPositions.Length >= 2) {
        // Recorded body positions are local, so the car's transform is added to place the ghost in
        // world space.
        ghost.transform.position = newPositions[0].body.pos + car.transform.position;
        ghost.transform.rotation = newPositions[0].body.rotation;
        var t1 = Time.unscaledTime;
        var t2 = t1 + timeShiftReverseDuration;
        while (Time.unscaledTime < t2) {
          // The location runs from the newest index to 0. For example, with 75 frames the location
          // starts at 74; once the location reaches 36.4 the index is 36 and the car is posed 40%
          // of the way from frame 36 to frame 37.
          var time = Mathf.InverseLerp(t1, t2, Time.unscaledTime);
          var location = Mathf.Lerp(newPositions.Length - 1, 0, time);
          var index = Mathf.FloorToInt(location);
          var subLocation = Mathf.Repeat(location, 1);
          var currTransform = newPositions[index];
          if (index < newPositions.Length - 1) {
            currTransform = currTransform.lerp(newPositions[index + 1], subLocation);
          }
          currTransform.applyTransform(car);
          yield return null;
        }
        // Either the car stops dead after the rewind, or it gets back the body velocities recorded
        // at the oldest frame.
        if (useEditedTimeShift) {
          car.body.velocity = Vector2.zero;
          car.body.angularVelocity = 0;
        }
        else {
          newPositions[0].applyBody(car);
        }
      }
      // Clearing means the next rewind only covers frames recorded after this one.
      positionHistory.Clear();
      stopTime.active = false;
      yield return waitFixed;
      // The fixer object is active for exactly one physics step, before the car's colliders are
      // turned back on.
      drasatorBinding.timeShiftFixer.gameObject.SetActive(true);
      yield return waitFixed;
      drasatorBinding.timeShiftFixer.gameObject.SetActive(false);
      foreach (var collider2D in drasatorBinding.carColliders) collider2D.enabled = true;
      car.carSprites.fadeIn();
      Destroy(ghost.gameObject);
      timeShiftSound.fadeOut();
      boostRunning = false;
    }

    /// <summary>
    /// Snapshot of the car for one physics step: local transforms of the body and both wheels, and
    /// the body's linear and angular velocity.
    /// </summary>
    struct RecordedFrame {
      public readonly RecordedTransform body;
      readonly RecordedTransform leftWheel;
      readonly RecordedTransform rightWheel;
      readonly Vector2 velocity;
      readonly float angularVelocity;

      RecordedFrame(RecordedTransform body, RecordedTransform leftWheel, RecordedTransform rightWheel, Vector2 velocity, float angularVelocity) {
        this.body = body;
        this.leftWheel = leftWheel;
        this.rightWheel = rightWheel;
        this.velocity = velocity;
        this.angularVelocity = angularVelocity;
      }

      public RecordedFrame(BaseCar car) {
        body = new RecordedTransform(car.body.transform);
        leftWheel = new RecordedTransform(car.leftWheel.transform);
        rightWheel = new RecordedTransform(car.rightWheel.transform);
        velocity = car.body.velocity;
        angularVelocity = car.body.angularVelocity;
      }

      public void applyTransform(BaseCar car) {
        body.apply(car.body.transform);
        leftWheel.apply(car.leftWheel.transform);
        rightWheel.apply(car.rightWheel.transform);
      }

      public void applyBody(BaseCar car) {
        car.body.velocity = velocity;
        car.body.angularVelocity = angularVelocity;
      }

      /// <summary>
      /// Blends every part by t, where 0 gives this frame and 1 gives next; rotations use
      /// Quaternion.Lerp.
      /// </summary>
      public RecordedFrame lerp(RecordedFrame next, float t) => new RecordedFrame(
        body.lerp(next.body, t),
        leftWheel.lerp(next.leftWheel, t),
        rightWheel.lerp(next.rightWheel, t),
        Vector2.Lerp(velocity, next.velocity, t),
        Mathf.Lerp(angularVelocity, next.angularVelocity, t)
      );

      /// <summary>
      /// Stores local position and rotation only, so a frame moves parts relative to their parent.
      /// </summary>
      public struct RecordedTransform {
        public readonly Vector3 pos;
        public readonly Quaternion rotation;

        RecordedTransform(Vector3 pos, Quaternion rotation) {
          this.pos = pos;
          this.rotation = rotation;
        }

        public RecordedTransform(Transform transform) {
          pos = transform.localPosition;
          rotation = transform.localRotation;
        }

        public void apply(Transform transform) {
          transform.localPosition = pos;
          transform.localRotation = rotation;
        }

        public RecordedTransform lerp(RecordedTransform next, float t) =>
          new RecordedTransform(Vector3.Lerp(pos, next.pos, t), Quaternion.Lerp(rotation, next.rotation, t));
      }
    }

    #endregion

    #region Jump

    /// <summary>
    /// Divides horizontal speed by jumpSpeedReduction and zeroes vertical speed before adding the
    /// impulse, so a fall does not eat into the jump; for example, an x speed of 20 with a
    /// reduction of 2 becomes 10. The impulse comes from the two per-level curves, which with the
    /// defaults give (45, 45) at level 15.
    /// </summary>
    void applyJump() {
      foreach (var particle in drasatorParticles.jumpParticles) particle.Play();
      car.body.velocity = new Vector2(car.body.velocity.x / jumpSpeedReduction, 0);
      car.body.AddForce(calculateJumpForce(), ForceMode2D.Impulse);
      if (jumpSound) jumpSound.play();
    }

    #endregion

    #region Break

    IEnumerator breakRoutine() {
      boostRunning = true;
      if (brakeSound) brakeSound.play();
      foreach (var particleSystem in drasatorParticles.breakParticles) particleSystem.Play();
      yield return waitFixed;
      var startTime = Time.time;
      var endTime = startTime + calculateBreakDuration();
      var extraEndTime = endTime + afterBreakDuration.Evaluate(boostModel.level.value);
      var body = car.body;
      var startSpeed = body.velocity.magnitude;
      var startAngularSpeed = Mathf.Abs(body.angularVelocity);
      while (Time.time < extraEndTime) {
        var speedFactor = Mathf.InverseLerp(endTime, startTime, Time.time);

        var targetSpeed = startSpeed * speedFactor;
        var currentSpeed = body.velocity.magnitude;
        if (currentSpeed > targetSpeed) {
          body.velocity = body.velocity.normalized * targetSpeed;
        }

        var targetAngularSpeed = startAngularSpeed * speedFactor;
        body.angularVelocity = Mathf.Clamp(body.angularVelocity, -targetAngularSpeed, targetAngularSpeed);
        yield return waitFixed;
      }
      boostRunning = false;
    }

    /// <summary>
    /// Caps only horizontal speed, keeping its sign and leaving vertical speed alone. The cap falls
    /// linearly from the starting |x speed| to 0 over calculateBreakDuration, then stays 0 for the
    /// extra afterBreakDuration time because InverseLerp clamps past endTime. For example, a start
    /// of 10 with a 1 s brake gives a cap of 7.5 at 0.25 s. The cap only lowers speed: a car
    /// already slower than the cap is left untouched.
    /// </summary>
    IEnumerator breakRoutineV2() {
      boostRunning = true;
      if (brakeSound) brakeSound.play();
      foreach (var particleSystem in drasatorParticles.breakParticles) particleSystem.Play();
      yield return waitFixed;
      var startTime = Time.time;
      var endTime = startTime + calculateBreakDuration();
      var extraEndTime = endTime + afterBreakDuration.Evaluate(boostModel.level.value);
      var body = car.body;
      var startSpeed = Mathf.Abs(body.velocity.x);
      while (Time.time < extraEndTime) {
        var speedFactor = Mathf.InverseLerp(endTime, startTime, Time.time);

        var targetSpeed = startSpeed * speedFactor;
        var currentSpeed = Mathf.Abs(body.velocity.x);
        if (currentSpeed > targetSpeed) {
          body.velocity = new Vector2(Mathf.Sign(body.velocity.x) * targetSpeed, body.velocity.y);
        }
        yield return waitFixed;
      }
      boostRunning = false;
    }

    #endregion

    /// <summary>
    /// Turbo applies the turbo speed parameters at once. After calculateTurboDuration seconds,
    /// through a delayed call tied to this behaviour, it restores the parameters captured in init
    /// and stops the boost particles.
    /// </summary>
    void applyBoost(RCPlayUI.CarSpeedParameters initialParameters) {
      boostRunning = true;
      foreach (var particle in drasatorParticles.boostParticles) particle.setEmissionEnabled(true);
      turboParameters.apply(car);
      if (boostSound) boostSound.play();
      ASync.WithDelay(
        calculateTurboDuration(), () => {
          initialParameters.apply(car);
          foreach (var particle in drasatorParticles.boostParticles) particle.setEmissionEnabled(false);
        }, this
      );
      boostRunning = false;
    }
    #endregion

    #region update

    /// <summary>
    /// Counts down the cooldown, shows the event button only while an event is on offer and no
    /// boost is running in play, places that button over the event's target, and updates the boost
    /// icon's fill and visibility.
    /// </summary>
    public void Update() {
      cooldownLeft -= Time.deltaTime;
      var drasatorEvent = drasatorEvents.getDrasatorEvent();
      eventButton.gameObject.SetActive(drasatorEvent.isSome && !boostRunning && pauseState == PauseState.PLAYING);
      if (drasatorEvent.isSome) {
        var drasatorEventData = drasatorEvent.__unsafeGetValue;
        // Viewport coordinates run 0–1, so multiplying by the parent canvas size gives canvas
        // units. x is kept at least 100; (y − 1) × height is 0 at the top edge and negative below
        // it, and 150 raises the button above the target. For example, a viewport y of 0.8 on a
        // 1080-high canvas gives −66.
        var position = camera.WorldToViewportPoint(drasatorEventData.drasatorTarget.position);
        var uiPosition = (RectTransform) eventButton.transform;
        var canvasSize = ((RectTransform) uiPosition.parent).rect.size;
        var x = Mathf.Max(position.x * canvasSize.x, 100);
        var y = (position.y - 1) * canvasSize.y + 150;
        uiPosition.anchoredPosition = new Vector2(x, y);
      }
      foreach (var ele in boostIconGoOpt) {
        // With a 15 s cooldown the fill is 0 just after a press, about 0.67 with 5 s left, and 1
        // once the counter reaches or passes 0.
        ele.innerCircle.fillAmount = Mathf.InverseLerp(boostCooldown, 0, cooldownLeft);
        ele.gameObject.SetActive(!drasatorEvents.eventRunning && pauseState == PauseState.PLAYING);
      }
    }

    public void FixedUpdate() {
      // Records every physics step, rocket included, and drops the oldest frames so at most
      // timeShiftFrames are kept.
      positionHistory.Enqueue(new RecordedFrame(car));
      while (positionHistory.Count > timeShiftFrames) positionHistory.Dequeue();
      if (runRocketBoost) {
        var direction = 0f;
        {
          // Casts 10 units to the right on the Terrain layer and turns the hit normal 90° into a
          // tangent that points forward; a floor normal of (0,1) gives 0° and a wall facing left,
          // (−1,0), gives 90°. With no hit the target heading stays 0°.
          var origin = car.body.position;
          var hit = Physics2D.Raycast(origin, Vector2.right, 10, SRLayers.Terrain.mask);
          if (hit.collider != null) {
            Debug.DrawLine(origin, hit.point);

            var normal = hit.normal;
            normal = normal.y < 0 ? new Vector2(-normal.y, normal.x) : new Vector2(normal.y, -normal.x);
            var angle = Mathf.Atan2(normal.y, normal.x);
            direction = angle * Mathf.Rad2Deg;
          }
        }
        // Moves a fixed share of the remaining angle each step; at a 0.02 s step that is 0.2 of
        // the gap.
        currentRocketDirection = Mathf.LerpAngle(
          currentRocketDirection, direction, Time.fixedDeltaTime * 10
        );
        car.body.rotation = currentRocketDirection;
        // Every rigidbody of the car gets the same velocity, so the wheels move with the body at
        // rocketSpeed along the heading.
        foreach (var rigidBody in carBodies) {
          rigidBody.velocity = (new Vector2(
            Mathf.Cos(currentRocketDirection * Mathf.Deg2Rad),
            Mathf.Sin(currentRocketDirection * Mathf.Deg2Rad)
          ) * rocketSpeed);
        }
      }
    }

    float raycastForRocket(float startPoint) {
      var origin = car.body.position + Vector2.up * startPoint;
      var hit = Physics2D.Raycast(origin, Vector2.right, 10, SRLayers.Terrain.mask);
      Debug.DrawLine(origin, hit.point);
      if (hit.collider != null) return hit.distance;
      return 10;
    }

    #endregion

    /// <summary>
    /// Releases the time freeze so disabling the UI mid-pause or mid-rewind does not leave the game
    /// stopped.
    /// </summary>
    public void OnDisable() => stopTime.active = false;

    /// <summary>
    /// skipAd chooses which pause-clicked event is pushed; the pause is also reported to analytics
    /// with the current coin count.
    /// </summary>
    void pause(bool skipAd) {
      if (pauseState == PauseState.PLAYING) {
        pauseState = PauseState.PAUSED;
        isPaused.value = true;
        stopTime.active = true;
        pausePanel.SetActive(true);
        goIcon.SetActive(false);
        eventStream.push(skipAd ? ScreenEventPauseClicked.instanceSkipAd : ScreenEventPauseClicked.instanceForceAd);
        analytics.report(new AE_DrasatorPauseGame(coins.coins));
      }
    }

    void resume() {
      if (pauseState == PauseState.PAUSED) {
        pauseState = PauseState.PLAYING;
        isPaused.value = false;
        stopTime.active = false;
        pausePanel.SetActive(false);
        goIcon.SetActive(true);
      }
    }

    /// <summary>
    /// Always reports the back key as handled; it toggles pause only when neither the boost popup
    /// nor the tutorial is open.
    /// </summary>
    public override bool handleBack() {
      if (!boostSelectOpened && !isTutorialOpen)
        togglePause();
      return true;
    }

    void togglePause() {
      if (pauseState == PauseState.PAUSED) {
        resume();
      }
      else if (pauseState == PauseState.PLAYING) {
        pause(false);
      }
    }

    /// <summary>
    /// Pauses when the application is suspended; coming back does not resume, so the pause panel
    /// stays up.
    /// </summary>
    public void OnApplicationPause(bool pause) {
      if (pause) {
        this.pause(true);
      }
    }
  }
}
