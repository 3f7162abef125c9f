/*
 * Runs one play session of a level. The public init places a car at the "Level/Start Position"
 * object and builds the world's play UI. It also wires the car's finish, coin, star, collision and
 * wheel-contact signals to scoring and sounds, then sets initialized. Only after that does
 * FixedUpdate feed UI input into car physics and LateUpdate move the camera and check the lose
 * conditions. The state moves from PLAYING to LOST through lose and back through continueGame, or
 * to FINISHED and then WON through finish. levelEnded pushes a LevelCompletedData on finished and
 * disposes the tracked subscriptions; initDrasator has to run before init.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Advanced;
using Assets.Code.Cars;
using Assets.Code.Endless;
using static Assets.Code.Endless.PlayerMissions;
using Assets.Code.GamePlugins;
using Assets.Code.Models;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Utils;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Components.DebugConsole;
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.dispose;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Logger;
using com.beltelor.TLPLib.Reactive;
using DG.Tweening;
using Assets.modules.camera_chase;
using Assets.modules.code_events.Events;
using Assets.modules.module_sounds;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using EventSystems = UnityEngine.EventSystems;
using Random = UnityEngine.Random;
using static com.beltelor.TLPLib.Concurrent.ASync;

namespace Assets.Code.Screens {
  /// <summary>
  /// FixedUpdate, OnEnable and LateUpdate below are the per-frame and enable callbacks these
  /// interfaces declare.
  /// </summary>
  public class PlayScreen : Screen, IMB_FixedUpdate, IMB_OnEnable, IMB_LateUpdate {
    public override bool useBackground => false;

    /// <summary>
    /// Radius of the random camera offset added each LateUpdate while shakeSeconds is positive.
    /// </summary>
    [SerializeField] private float cameraShakeMagnitude = 0.2f;
    /// <summary>
    /// If the car's velocity changes by more than this between two FixedUpdate steps, a shake
    /// starts. For example, dropping from 15 to 3 units/s is a change of 12, which exceeds 10.
    /// </summary>
    [SerializeField] private float cameraShakeThreshold = 10;

    private BaseCar car;
    private EndlessLevel endless;
    private DrasatorEvents drasatorEvents;
    public Camera camera;

    /// <summary>
    /// Pushed by levelEnded with the real result, and by the debug console entries registered in
    /// Start.
    /// </summary>
    private readonly Subject<LevelCompletedData> _finished = new Subject<LevelCompletedData>();
    public override bool recordInHistory => false;
    public Observable<LevelCompletedData> finished => _finished;
    /// <summary>
    /// Set when the RC UI reports a finish place and reported in levelEnded, which then clears it.
    /// </summary>
    private Option<FinishPlace> finishedPlace = F.none<FinishPlace>();

    public Audio coinAudio;

    /// <summary>
    /// Counts AchievementStar pickups from the car trigger; reset to 0 by init.
    /// </summary>
    public readonly RxRef<int> achievementStars = new RxRef<int>(0);
    private readonly RxRef<PlayState> _state = new RxRef<PlayState>(PlayState.PLAYING);
    public enum PlayState { PLAYING, FINISHED, LOST, WON }
    private readonly RxRef<int> _coins = new RxRef<int>(0);
    /// <summary>
    /// A zero multiplier that freezes time while active; pause sets it, and resume and continueGame
    /// clear it.
    /// </summary>
    private readonly TimeScaleMultiplier stopTime = TimeScaleMultiplier.a(0f);
    /// <summary>
    /// When false, LateUpdate leaves the camera where it is.
    /// </summary>
    [NonSerialized] public bool moveCamera = true;

    public IRxVal<PlayState> state => _state;

    /// <summary>
    /// Becomes true only in finish, so missions that need a completed level never pass after a
    /// loss.
    /// </summary>
    private readonly RxRef<bool> _levelEnded = new RxRef<bool>(false);

    [UnityEngine.Serialization.FormerlySerializedAs("distanceText")] [UnityEngine.SerializeField] private Text timeDistanceText;
    [UnityEngine.SerializeField] private Text timeDistanceLetter;
    [UnityEngine.SerializeField] private Rigidbody2D coinPrefab;
    public bool levelWon { get; private set; }
    private Option<MissionDataWithDesc> currentMission = F.none<MissionDataWithDesc>();
    private readonly List<AchievementStar> specialObjectsFound = new List<AchievementStar>();

    public static Option<PlayScreen> instance => rxInstance.value;

    public static IRxVal<Option<PlayScreen>> rxInstance => _instance;
    /// <summary>
    /// Set by the init override, so instance can be present before the public init has created the
    /// car.
    /// </summary>
    private static readonly IRxRef<Option<PlayScreen>> _instance = RxRef.a(F.none<PlayScreen>()); 

    public static Option<BaseCar> carInstance => instance.map(ps => ps.car);

    /// <summary>
    /// Calls back at once if an instance exists. Otherwise the callback waits until the end of the
    /// public init, which invokes every queued callback once and clears them.
    /// </summary>
    public static void onPlayScreenInitialized(Act<PlayScreen> callback) {
      foreach (var screen in instance) {
        callback(screen);
        return;
      }
      _onPlayScreenInitialized += callback;
    }

    /// <summary>
    /// The camera target never goes lower than this above the level's bottom line. With bottomLineY
    /// = -3, the target y stays at 1 or higher.
    /// </summary>
    private const float MIN_CAMERA_Y = 4;
    // Death Y must be lower than minimum possible Y on terrain.
    private const float DEATH_Y = -20f;

    /// <summary>
    /// Wait between finish and the WON state: the level's own delay when useFinishDelay is set,
    /// otherwise 0.5 s.
    /// </summary>
    private float finishDelaySeconds;
    private float shakeSeconds;
    /// <summary>
    /// Velocity from the previous fixed step; compared against the current one to detect hard hits.
    /// </summary>
    private Vector2 prevVelocity;
    /// <summary>
    /// Real time and frame count at init; levelEnded uses both to estimate the average FPS.
    /// </summary>
    private float realStartTime;
    private int startFrame;
    /// <summary>
    /// Number of losses so far in this session; lose offers a revive while it is below 6.
    /// </summary>
    private int reviveCount;
    /// <summary>
    /// Start point of the level timer. For an AdvancedCar it keeps moving forward until the car
    /// reports it has started driving.
    /// </summary>
    private float startedDrivingTime;
    /// <summary>
    /// End point of the level timer; only advanced while the state is PLAYING.
    /// </summary>
    private float currentTime;

    private static event Act<PlayScreen> _onPlayScreenInitialized;

    /// <summary>
    /// Target camera offset and its SmoothDamp time, set by MoveCameraOffsetOverTime events.
    /// </summary>
    private CameraOffsetData customCameraOffset = new CameraOffsetData(Vector3.zero, 0);
    private bool prevGoForward;
    private int clickedGoTimes;
    private GameObject levelGO;
    private Level level;
    private WorldBindingLevelPart worldLp;
    private WorldBinding world;

    /// <summary>
    /// The smoothed camera position without offset and chase; LateUpdate lerps it toward the target
    /// each frame.
    /// </summary>
    private Vector3 currentCameraPos;
    private Vector3 currentCameraOffset;
    private Vector3 cameraOffsetVelocity;

    /// <summary>
    /// Bundles forward, back and tilt controls as read-only fields set once in the constructor.
    /// </summary>
    public struct CarInput {
      public readonly bool forward;
      public readonly bool back;
      public readonly float tilt;

      public CarInput(bool forward, bool back, float tilt) {
        this.forward = forward;
        this.back = back;
        this.tilt = tilt;
      }
    }

    /// <summary>
    /// Guards FixedUpdate and LateUpdate. It stays false if the level or start position is missing,
    /// and disable clears it after destroying the UI.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Toggled with the A testing shortcut; when on, it is ORed into forward as if Go were held.
    /// </summary>
    private bool toggledGoButton;
    /// <summary>
    /// gotForce sets this to 5 and each fixed step decrements it. The shake check stays blocked
    /// while it is 0 or more, which covers six steps.
    /// </summary>
    private int pauseShakeframes;
    public bool pauseShake;
    public PlayUI.PlayUI playUI;
    /// <summary>
    /// Holds the camera event subscriptions and the volume-delegate restore; disposed in
    /// levelEnded.
    /// </summary>
    private readonly DisposableTracker tracker = new DisposableTracker();

    /// <summary>
    /// Maps a sprite's instance ID to the sound played when the car hits something showing that
    /// sprite.
    /// </summary>
    private Dictionary<int, SoundInfo> collisionSounds;

    /// <summary>
    /// When set, these replace the world's zoom, zoom speed and move speed in LateUpdate; init
    /// clears them.
    /// </summary>
    public Option<float> customCameraZoom = F.none<float>();
    public Option<float> customCameraZoomSpeed = F.none<float>();
    public Option<float> customCameraMoveSpeed = F.none<float>();

    [NonSerialized] public float customShakeSeconds = 0;
    [NonSerialized] public float customShakeMagnitude;
    /// <summary>
    /// Starts true, so the first OnEnable calls resume.
    /// </summary>
    private readonly IRxRef<bool> _isPaused = RxRef.a(true);
    public IRxVal<bool> isPaused => _isPaused;

    private readonly CameraChaseController chaseController = new CameraChaseController();

    /// <summary>
    /// Whole 4-unit steps the car is ahead of the endless start x, never negative.
    /// </summary>
    private float distance;
    public bool missionCompleted;
    private WorldLevelId currentWorldLevel;
    private WorldLevelId highestWorldLevel;
    private bool boostUsed;
    /// <summary>
    /// Repeating one-second mission check started in init and stopped in levelEnded.
    /// </summary>
    private com.beltelor.TLPLib.Concurrent.Coroutine missionPinger;

    public override bool handleBack() => playUI ? playUI.handleBack() : base.handleBack();

    protected override void init() {
      _instance.value = this.some();
      camera.transparencySortMode = TransparencySortMode.Orthographic;
    }

    public void Start() {
      // Builds a won result with fixed coin, FPS and distance values and the given place. Stars,
      // Go clicks, play time and flip counts are taken from the live session.
      Act<uint> testFinishedAct = place => _finished.push(
        new LevelCompletedData(won: true, coins: 111, achievementStars: achievementStars.value, 
          clickedGoTimes: clickedGoTimes, time: getLevelPlayTime(), averageFps: 100,
          advanced: F.opt(car as AdvancedCar).map(
            adv => new LevelCompletedAdvancedData(adv.backflips.value, adv.frontflips.value, adv.perfectRun.value)
          ), 
          distance: 10000, finishPlaceOpt: F.some(new FinishPlace(place)), gameMode: endless.gameMode));

      // The handler runs on every console show and registers one entry per finish place, 1st to
      // 5th.
      DConsole.instance.onShow += dc => {
        var rc = dc.registrarFor("RC racing");
        rc.register("On Finished place 1st", () => testFinishedAct(1));
        rc.register("On Finished place 2nd", () => testFinishedAct(2));
        rc.register("On Finished place 3rd", () => testFinishedAct(3));
        rc.register("On Finished place 4th", () => testFinishedAct(4));
        rc.register("On Finished place 5th", () => testFinishedAct(5));
      };
      
    }

    public void FixedUpdate() {
      if (!initialized) return;
      // Controls are read from the play UI each physics step; the toggled Go button counts as
      // forward.
      var input = playUI.fixedUpdateControls();
      var forward = input.forward || toggledGoButton;
      var back = input.back;
      var tiltValue = input.tilt;

      // This report is sent on every fixed step while forward is held.
      if (forward) {
        analytics.report(AE_FirstRace.Action.FirstAcceleratePress);
      }
      // The condition holds in the editor, in debug builds and on Windows players.
      if (!(!Application.isEditor && !Debug.isDebugBuild) || Application.platform == RuntimePlatform.WindowsPlayer) {
        forward |= toggledGoButton;
      }
      // Tilt is limited to [-1, 1] before it reaches the car physics.
      tiltValue = Mathf.Clamp(tiltValue, -1, 1);
      car.updatePhysics(forward, back, tiltValue);

      var advCar = car as AdvancedCar;
      if (advCar != null) {
        // Until the advanced car starts driving, the timer start tracks the current time, so
        // waiting at the start is not counted.
        if (!advCar.startedDriving) startedDrivingTime = Time.time;
      }

      // Once the state leaves PLAYING, currentTime freezes, so getLevelPlayTime stops growing
      // after finish or loss.
      if (_state.value == PlayState.PLAYING) {
        currentTime = Time.time;
      }

      if (prevGoForward != forward) {
        prevGoForward = forward;
        // Counting rising edge presses.
        if (forward) {
          clickedGoTimes += 1;
        }
      }

      // Engine audio counts as driving only when a pedal is pressed and the car's controls are
      // active.
      var forwardOrBack = (forward || back) && car.controlsActive;
      if (car.carSprites && car.carSprites.customAudio){
        car.carSprites.customAudio.fixedUpdate(forwardOrBack);
      }
      var velocity = car.body.velocity;

      // This code assumes that fixed call rate is higher than update call rate.
      if (!shakeIsPaused() && (prevVelocity - velocity).magnitude > cameraShakeThreshold) {
        // The shake lasts half a second and is measured in unscaled time in LateUpdate.
        shakeSeconds = 0.5f;
        if (worldLp.carShakeSound) {
          worldLp.carShakeSound.play();
        }
      }
      // Decremented every step, including steps where the shake check passes.
      pauseShakeframes--;
      prevVelocity = velocity;

      // Measures from the endless start x, or from x = 0 without an EndlessLevel. For example,
      // being 41 units ahead gives 10 steps, while being behind gives a negative value that the
      // next line turns into 0.
      var distanceSteps = Mathf.FloorToInt((car.body.transform.position.x - (endless?.playerStartPos.x ?? 0f)) / 4f);
      distance = distanceSteps > 0 ? distanceSteps : 0;
    }

    public float getLevelPlayTime() {
      // Clamped to 0 in case the start time is later than the last recorded currentTime.
      return Mathf.Max(currentTime - startedDrivingTime, 0f);
    }

    public void LateUpdate() {
      if (!initialized) return;
      float dt = Time.deltaTime;

      // Shortcuts for testing issues only
      if (TestingShortcuts.enabled) {
        // Restart level
        if (Input.GetKeyDown(KeyCode.R)) eventStream.push(ScreenEventRestartClicked.instance);
        // Hold "Go!" Button
        if (Input.GetKeyDown(KeyCode.A)) toggledGoButton = !toggledGoButton;
        // Finish
        if (Input.GetKeyDown(KeyCode.F)) finish();
      }

      Vector3 bodyPos = car.body.transform.position;

      // Zoom drops with speed. For example, an initial zoom of 10, cameraSpeedZoom of 0.5 and
      // speed 4 give 8; a custom zoom replaces this value entirely.
      float zoom = world.initialCameraZoom - world.cameraSpeedZoom * car.body.velocity.magnitude;
      foreach (var customZoom in customCameraZoom) zoom = customZoom;
      Vector3 cameraPos = new Vector3(bodyPos.x, bodyPos.y, zoom);

      // Keeps the camera target at least MIN_CAMERA_Y above the level's bottom line before the
      // forward and custom Y offsets are added.
      if (cameraPos.y < MIN_CAMERA_Y + level.bottomLineY) cameraPos.y = MIN_CAMERA_Y + level.bottomLineY;
      // Puts the target 7 units ahead of the car.
      cameraPos.x += 7f;
      // Add custom Y positioning
      cameraPos.y += world.cameraY;

      // Both shakes count down in unscaled time, so they still run out while stopTime freezes the
      // game.
      if (shakeSeconds > 0) {
        shakeSeconds -= Time.unscaledDeltaTime;
        cameraPos += Random.onUnitSphere * cameraShakeMagnitude;
      }
      if (customShakeSeconds > 0) {
        customShakeSeconds -= Time.unscaledDeltaTime;
        cameraPos += Random.onUnitSphere * customShakeMagnitude;
      }


      // In the editor, holding the right mouse button freezes the camera for that frame.
      bool moveC = moveCamera;
      if (Application.isEditor && Input.GetMouseButton(1))
        moveC = false;

      // The endless level shows distance in meters; every other level shows whole seconds of play
      // time.
      if (currentWorldLevel.levelNr == EndlessLevel.ENDLESS_LVL) {
        timeDistanceText.text = $"{distance}";
        timeDistanceLetter.text = "m";
      }
      else {
        timeDistanceText.text = $"{Mathf.FloorToInt(getLevelPlayTime())}";
        timeDistanceLetter.text = "s";
      }

      if (moveC) {
        float moveSpeed = world.cameraMoveChangeSpeed;
        foreach (var customMoveSpeed in customCameraMoveSpeed) moveSpeed = customMoveSpeed;
        float zoomSpeed = world.cameraZoomChangeSpeed;
        foreach (var customZoomSpeed in customCameraZoomSpeed) zoomSpeed = customZoomSpeed;
        // Each axis closes a fraction dt * speed of the remaining gap. For example, dt 0.02 and
        // speed 5 move the camera 10% of the way per frame.
        currentCameraPos = new Vector3(
          Mathf.Lerp(currentCameraPos.x, cameraPos.x, dt * moveSpeed),
          Mathf.Lerp(currentCameraPos.y, cameraPos.y, dt * moveSpeed),
          Mathf.Lerp(currentCameraPos.z, cameraPos.z, dt * zoomSpeed)
        );
        // The offset eases toward the custom target over its duration, with cameraOffsetVelocity
        // carrying state between frames.
        currentCameraOffset = Vector3.SmoothDamp(
          currentCameraOffset, customCameraOffset.offset, ref cameraOffsetVelocity, customCameraOffset.duration
        );
        var newPosition = currentCameraPos + currentCameraOffset;
        // Lerp to camera chase position.
        var lerpedPosition = chaseController.state == CameraChaseController.ChaseState.idle ? 
          newPosition : chaseController.getCameraPos(camera.transform.position, newPosition, dt);
        camera.transform.position = lerpedPosition;
      }

      // Losing is suppressed while a Drasator event or boost runs, so scripted sequences can move
      // the car low or stop it.
      if (!drasatorEvents.eventRunning && !drasatorBoostRunning()) {
        // Lose condition
        if (bodyPos.y < DEATH_Y + level.bottomLineY) lose();
        // Another lose condition
        if (car.lost) lose();
      }
    }

    /// <summary>
    /// Returns false when the play UI is not a DrasatorPlayUI.
    /// </summary>
    private bool drasatorBoostRunning() {
      var drasator = (playUI as DrasatorPlayUI);
      return drasator?.boostRunning ?? false;
    }

    /// <summary>
    /// Call this after initDrasator, because the Drasator UI receives boostModels here. Returns
    /// early and leaves initialized false if the level objects are missing.
    /// </summary>
    public PlayScreen init(BaseCar carPrefab, Option<CarSprites> carSprites, WorldBinding world, string label, 
      LevelId levelId, IRxVal<bool> moveGUIUp, bool isTestMode, DrasatorAnimations drasatorAnimsPrefab, 
      Option<MissionDataWithDesc> missionOpt, WorldLevelId currentWorldLevel, WorldLevelId highestLevel,
      GameCoinsModel coinsModel, Option<Act<DrasatorPlayUI.BoostType>> boostChosen) {

      // These subscriptions belong to tracker and end when levelEnded disposes it.
      CameraChaseEvent.onEvent.subscribe(tracker, evt => 
        setChase(evt.transformToChase, evt.duration, evt.zoom)
      );
      CameraResetChaseEvent.onEvent.subscribe(tracker, evt => 
        resetChase(evt.duration)
      );
      MoveCameraOffsetOverTime.onEvent.subscribe(tracker, evt => 
        customCameraOffset = new CameraOffsetData(evt.offset, evt.duration)
      );

      // Log that player started new race
      DrasatorPrefs.instance.newRace();

      // The values below are reset because the same screen is reused across races.
      this.world = world;
      reviveCount = 0;
      nameSuffix = label;
      customCameraZoomSpeed = F.none<float>();
      customCameraZoom = F.none<float>();
      customCameraMoveSpeed = F.none<float>();
      customCameraOffset = new CameraOffsetData(Vector3.zero, 0);
      camera.farClipPlane = world.cameraFarClip;
      moveCamera = true;
      levelWon = false;
      _levelEnded.value = false;
      specialObjectsFound.Clear();

      // The level and its start position are found by their scene object names.
      levelGO = GameObject.Find("Level");
      var startPos = GameObject.Find("Level/Start Position");
      // Without a level or a start position no car is created and initialized stays false, so
      // FixedUpdate and LateUpdate do nothing.
      if (levelGO == null || startPos == null) {
        Log.d.error($"Can't initialize level. [scene name={SceneManager.GetActiveScene().name}]" +
             $"[levelGO={levelGO}][startPos={startPos}]");
        return this;
      }
      level = levelGO.GetComponent<Level>();

      endless = FindObjectOfType<EndlessLevel>();

      // A missing world binding part is logged and replaced with an empty one, so later reads of
      // worldLp still have an object to work on.
      worldLp = F.opt(level.worldBindingLp).getOrElse(
        () => {
          Log.d.error($"Level.worldBindingLp is empty on {label}");
          return new WorldBindingLevelPart();
        }
      );
      
      WaterSplash.initWorld(worldLp.splashParticles);

      // For example, with useFinishDelay off the WON state arrives 0.5 s after the finish trigger.
      finishDelaySeconds = level.useFinishDelay ? level.finishDelaySeconds : 0.5f;

      // ---------------------------------------
      // Fields

      prevGoForward = false;
      clickedGoTimes = 0;
      _coins.value = 0;
      distance = 0f;
      achievementStars.value = 0;
      toggledGoButton = false;
      // Baselines for the FPS estimate and the play timer.
      realStartTime = Time.realtimeSinceStartup;
      startedDrivingTime = Time.time;
      startFrame = Time.frameCount;
      _state.value = PlayState.PLAYING;

      // ---------------------------------------
      // Create car

      car = Instantiate(carPrefab);
      // Keeps the start position's x and y but uses the world's car depth.
      car.transform.position = startPos.transform.position.with3(z: F.some(world.carZ));
      foreach (var sprites in carSprites) car.addSprites(sprites, worldLp.carAudioGroup);

      // ---------------------------------------
      // Create play UI

      playUI = world.playUIPrefab.clone(parent: transform);
      // Each UI branch matches the concrete prefab type, so at most one branch of each kind runs.
      foreach (var standardUI in F.opt(playUI as StandardPlayUI)) {
        standardUI.init(selectedWorld.value.binding, moveGUIUp);
      }
      foreach (var drasatorUI in F.opt(playUI as DrasatorPlayUI)) {
        // The restart and home buttons only push screen events; the subscriptions live as long as
        // this screen's GameObject.
        drasatorUI.restartButton.uiClick().subscribe(
          gameObject, a=> eventStream.push(ScreenEventRestartClicked.instance)
        );
        drasatorUI.homeButton.uiClick().subscribe(
          gameObject, a=> eventStream.push(ScreenEventHomeClicked.instance)
        );
      }
      
      var drasatorAnims = Instantiate(drasatorAnimsPrefab);
      // Set by the Drasator boost listener and read by the DontUsePowerup mission.
      boostUsed = false;

      var drasatorSpritesBinding = car.carSprites.GetComponentInChildren<DrasatorCarSpritesBinding>();
      drasatorEvents = new DrasatorEvents(car, drasatorAnims, this, drasatorSpritesBinding, coinPrefab);
      // First-race analytics are wired only when this is the first race since installation.
      if (DrasatorPrefs.instance.racesSinceInstallation == 1) {
        var fireExtinguished = false;
        // fireExtinguished is captured so that level event 1 reports a skip only when the fire
        // event never activated.
        drasatorEvents.onActivateEvent.subscribe(gameObject, _ => { 
          analytics.report(AE_FirstRace.Action.FirstFireExtinguish);
          fireExtinguished = true;
        });
        DrasatorLevelEvents.onTrigger.subscribe(gameObject, eventId => {
          switch (eventId) {
            case 1: if (!fireExtinguished) analytics.report(AE_FirstRace.Action.FirstFireSkip);
              break;
            case 2: analytics.report(AE_FirstRace.Action.FirstElevatorCleared); 
              break;
            case 3: analytics.report(AE_FirstRace.Action.FirstBehindTheWallsCleared); 
              break;
            default: Log.d.error($"Invalid Drasator Level Event ID [{eventId}]");
              break;
          }
        });
      }

      // Drasator and RC UIs need the concrete Car type, and other cars skip them.
      foreach (var _car in F.opt(car as Car)) {
        foreach (var drasatorUI in F.opt(playUI as DrasatorPlayUI)) { 
          // Marks the boost as used so the DontUsePowerup mission fails.
          Action activateBoostListener = () => boostUsed = true;
          drasatorUI.init(_car, drasatorEvents, activateBoostListener, analytics, coinsModel, boostModels, camera, 
            boostChosen, eventStream, currentWorldLevel);
        }
        foreach (var rcUI in F.opt(playUI as RCPlayUI)) {
          rcUI.init(_car, _state);
          // Stores the RC finish place so levelEnded can report it.
          rcUI.onRCFinished.subscribe(gameObject, place => finishedPlace = F.some(place));
        }
      }
      
      foreach (var tankUI in F.opt(playUI as TankPlayUI)) tankUI.init(car);
      
      foreach (var firefighterUI in F.opt(playUI as FirefighterPlayUI)) firefighterUI.init(car);

      // The car is initialized after the UIs have received it; advanced cars then get the shared
      // state to observe.
      car.init(true);
      foreach (var advancedCar in F.opt(car as AdvancedCar)) advancedCar.initAdvanced(_state);
      // The advanced UI is set up only when both the UI and the car are the advanced kinds.
      foreach (var advancedUI in F.opt(playUI as AdvancedPlayUI)) foreach (var advancedCar in F.opt(car as AdvancedCar)) advancedUI.init(this, advancedCar, world.getAchievements(levelId));

      // ---------------------------------------
      // Start pos
      startPos.SetActive(false);

      // Snaps the camera and its smoothed position to the start, so the first LateUpdate does not
      // lerp in from an old position.
      camera.transform.position = currentCameraPos = startPos.transform
        .position.with3(z: F.some(world.initialCameraZoom));

      // Set finish trigger delegates
      car.finishTrigger.subscribe(gameObject, _ => this.finish());

      // Set coin trigger
      car.carTrigger.subscribe(gameObject, c => {
        var go = c.gameObject;
        if (go.activeSelf && c.CompareTag("coin")) {
          c.tag = "Untagged";
          _coins.value++;
          // Coins are added to both the session count and the shared coins model right away.
          coinsModel.coins++;
          foreach (var coinBody in F.opt(c.attachedRigidbody)) Destroy(coinBody);
          var t = go.transform;
          DOTween.Sequence()
            .Append(t.DOMove(new Vector3(t.position.x, t.position.y + 80, t.position.z), 1.5f).SetEase(Ease.OutCubic))
            .Insert(0, t.DOScale(2, 0.5f))
            .OnComplete(() => Destroy(go));
          // A world-specific coin sound replaces the default coinAudio.
          var customCoinSound = worldLp.customCoinSound;
          if (customCoinSound) {
            customCoinSound.play();
          }
          else {
            AudioPlayer.play(coinAudio);
          }
        }
        else {
          // A star is counted, checked against the mission at once, and then hidden so it cannot
          // be hit again.
          var star = go.GetComponent<AchievementStar>();
          if (star) {
            achievementStars.value++;
            specialObjectsFound.Add(star);
            refreshMission();
            star.gameObject.SetActive(false);
          }
        }
      });

      prevVelocity = Vector2.zero;

      // ---------------------------------------
      // Hit collision sounds

      // Init
      collisionSounds = new Dictionary<int, SoundInfo>();
      foreach (var data in worldLp.hitSoundData) {
        if (data.sprite == null || data.sound == null) {
          Log.d.error($"Hit Sound Data element is not set in [{worldLp.name}]");
          continue;
        }
        var id = data.sprite.GetInstanceID();
        collisionSounds[id] = data.sound;
      }

      // Get collision callback from car and replay sound
      car.collisions.subscribe(gameObject, carCollision);

      // ---------------------------------------
      // Drive sounds

      // Init
      var driveSounds = new Dictionary<int, ContinuousSoundPlayer>();
      var prevSound = F.none<ContinuousSoundPlayer>();
      foreach (var data in worldLp.driveSoundData) {
        if (data.sprite == null || data.sound == null) {
          Log.d.error($"Drive Sound Data element is not set in [{worldLp.name}]");
          continue;
        }
        var id = data.sprite.GetInstanceID();
        var csp = car.body.gameObject.AddComponent<ContinuousSoundPlayer>();
        csp.init(data.sound, false, false);
        driveSounds[id] = csp;
      }

      // Get current wheel position sprite
      car.wheelTouch.subscribe(gameObject, opt => {
        // Stop prev sound
        foreach (var sp in prevSound)
          sp.stop();

        // Start current sound
        prevSound = opt.flatMap(spr =>
          driveSounds.get(spr.GetInstanceID()).tap(
            sp => sp.playWithVolume(car.getCurrentSpeedRatio())
          )
        );
      });

      // Keeps the active drive sound's volume in step with speed on every physics step.
      car.onFixedUpdate.subscribe(gameObject, _ => {
        if (prevSound.isSome) {
          prevSound.get.setVolume(car.getCurrentSpeedRatio());
        }
      });

      // ---------------------------------------------------------
      // Sound distance from character

      // Set delegate for the duration of this play screen activity
      var oldVolumeFromPosition = SoundEffectPlayer.volumeFromPosition;
      SoundEffectPlayer.volumeFromPosition = soundEffectVolume;

      // Clean up
      tracker.track(new Subscription(
        () => SoundEffectPlayer.volumeFromPosition = oldVolumeFromPosition
      ), "init");

      // Moves the finish object to z = 0.1 within its parent.
      var finish = GameObject.Find("Level/Finish");
      if (finish != null) {
        finish.transform.localPosition = finish.transform.localPosition.with3(z: F.some(0.1f));
      }

      // Better interpolation for Rigidbody2D objects
      var body2Ds = SceneManager.GetActiveScene().findObjectsOfTypeAll<Rigidbody2D>();
      foreach (var body in body2Ds) {
        body.interpolation = RigidbodyInterpolation2D.Interpolate;
      }

      // Each plugin on the world object gets the world, this screen and the car.
      var levelPlugins = world.gameObject.GetComponents<BaseGamePlugin>();
      foreach (var plugin in levelPlugins) {
        plugin.init(world, this, car);
      }

      // In test mode the EndlessLevel is not started. Otherwise level id 5 starts endless mode and
      // any other id starts that level.
      if (isTestMode == false) {
        if (levelId.value == 5)
          endless.startEndless(car);
        else
          endless.startLevel(levelId.value, car);
      }

      // Only from here do the update callbacks run; waiting callbacks are invoked once and then
      // dropped.
      initialized = true;
      if (_onPlayScreenInitialized != null) {
        _onPlayScreenInitialized(this);
        _onPlayScreenInitialized = null;
      }

      // Rechecks the mission once a second until levelEnded stops the pinger.
      missionPinger = ASync.EveryXSeconds(1f, () => {
        refreshMission();
        return true;
      });

      missionCompleted = false;
      this.currentWorldLevel = currentWorldLevel;
      highestWorldLevel = highestLevel;
      // The mission is kept only if it applies to this world level, and its popup is shown after
      // one second.
      foreach (var mission in missionOpt) {        
        if (mission.isMissionForWorldLevel(currentWorldLevel, highestLevel)) {
          currentMission = missionOpt;
          ASync.WithDelay(1f, () =>
            eventStream.push(new ScreenEventMission(ScreenEventMission.PopupMode.ShowMission, mission))
          );
        }
        else {
          currentMission = F.none<MissionDataWithDesc>();
        }
      }

      return this;

    }

    public void setChase(Either<Transform, Vector3> target, float duration, float zoom) {
      chaseController.chase(target, duration, zoom);
    }

    public void resetChase(float duration) {
      // Chases back from the camera's current position over the given duration.
      chaseController.resetChase(duration, camera.transform.position);
    }

    /// <summary>
    /// Overlay screens such as parental gate, revive and shop pause the game and keep the scene.
    /// Any other screen destroys the play UI, loads the empty scene and returns recordInHistory,
    /// which is false.
    /// </summary>
    public override bool disable(Screen newScreen) {      
      if (newScreen is ParentalGateScreen || newScreen is ReviveScreen || newScreen is ShopScreen) {
        pause();
        disable();
        return true;
      }
      else {
        if (playUI) {
          disable();
          Destroy(playUI.gameObject);
          initialized = false;
        }
        SceneManager.LoadScene((int) SRScenes.Empty);
        return recordInHistory;
      }
    }

    private void pause() {
      _isPaused.value = true;
      stopTime.active = true;
    }

    public void resume() {
      _isPaused.value = false;
      stopTime.active = false;
    }

    /// <summary>
    /// Returning from an overlay screen, or the first enable, resumes the game because _isPaused
    /// starts true.
    /// </summary>
    public void OnEnable() {
      if (isPaused.value) {
        resume();
      }
    }

    /// <summary>
    /// Acts only while PLAYING. The first six losses, with reviveCount 0 to 5, open the revive
    /// screen; the seventh ends the level as lost. The play UI is hidden in both cases.
    /// </summary>
    public void lose() {
      if (_state.value != PlayState.PLAYING) return;

      _state.value = PlayState.LOST;
      if (reviveCount < 6) {
        eventStream.push(new ScreenEventOpenReviveScreen(reviveCount));
        if (car.carSprites && car.carSprites.customAudio) car.carSprites.customAudio.pause();
      }
      else {
        levelEnded(false);
      }
      reviveCount++;
      playUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Acts only after a loss. It restores audio, time and the UI, then puts the car at the next
    /// part's start, or at the current part's start when there is no next part, with all motion
    /// zeroed.
    /// </summary>
    public void continueGame() {
      if (_state.value != PlayState.LOST) return;

      if (car.carSprites && car.carSprites.customAudio) car.carSprites.customAudio.resume();
      stopTime.active = false;

      playUI.gameObject.SetActive(true);

      _state.value = PlayState.PLAYING;

      // Refreshes the wheel-collision and move timestamps to the current time after the revive.
      foreach (var c in F.opt(car as Car)) {
        c.lastWheelCollision = Time.time;
        c.lastMoveTime = Time.time;
      }
      car.lost = false;

      var nextPart = F.opt(endless.currentDriving.Next);
      car.body.transform.position = nextPart.fold(() => endless.currentDriving.Value, part => part.Value)
        .playerStartPos.position;
  
      car.body.transform.rotation = Quaternion.identity;
      car.body.velocity = Vector2.zero;
      car.body.angularVelocity = 0;

      // Moves the camera back to the car at the initial zoom over 0.2 s.
      chaseController.resetChase(0.2f, car.transform.position.withZ(world.initialCameraZoom));
    }

    /// <summary>
    /// Moving to FINISHED at once stops further lose calls. After finishDelaySeconds, tied to this
    /// MonoBehaviour, the state becomes WON and levelEnded(true) runs.
    /// </summary>
    private void finish() {
      if (_state.value != PlayState.PLAYING) return;

      _state.value = PlayState.FINISHED;

      // Play finish sound.
      if (worldLp.finishSound) {
        // Important to play with `.allScenes`, so that scene switch wouldn't mute the sound afterwards.
        worldLp.finishSound.play(SoundInfo.PlayIn.allScenes);
      }

      playUI.completedLevel(getLevelPlayTime());
      _levelEnded.value = true;

      WithDelay(finishDelaySeconds, () => {
        _state.value = PlayState.WON;
        levelEnded(true);
      }, monoBehaviour: this);
    }

    /// <summary>
    /// Endless mode always counts as won. Missions are rechecked before the pinger stops, then the
    /// result is pushed, the mission summary is shown, per-race fields are cleared, and tracker is
    /// disposed.
    /// </summary>
    public void levelEnded(bool won) {
      analytics.report(won ? AE_FirstRace.Action.Cleared : AE_FirstRace.Action.Failed);

      levelWon = endless.gameMode == EndlessLevel.GameMode.Endless | won;
      refreshMission();
      missionPinger.stop();
      // Calculate estimated FPS
      var levelRealDuration = Time.realtimeSinceStartup - realStartTime;
      var levelFrameCount = Time.frameCount - startFrame;
      // Average frames per real second, for example 1800 frames over 60 s gives 30.
      var fps = levelFrameCount / levelRealDuration;

      _finished.push(
        new LevelCompletedData(won, _coins.value, achievementStars.value, clickedGoTimes, getLevelPlayTime(), fps,
          advanced: F.opt(car as AdvancedCar).map(
            adv => new LevelCompletedAdvancedData(adv.backflips.value, adv.frontflips.value, adv.perfectRun.value)
          ), 
          distance: distance, finishPlaceOpt: finishedPlace, gameMode: endless.gameMode));

      foreach (var mission in currentMission) {
        eventStream.push(new ScreenEventMission(ScreenEventMission.PopupMode.Summary, mission));
      }

      currentMission = F.none<MissionDataWithDesc>();

      finishedPlace = F.none<FinishPlace>();
      distance = 0f;

      tracker.Dispose();
    }

    public void gotForce() {
      // Blocks hit shakes for this and the next five fixed steps.
      pauseShakeframes = 5;
    }

    public bool shakeIsPaused() {
      // Shake is blocked by the frame counter or by the public pauseShake flag.
      return pauseShakeframes >= 0 || pauseShake;
    }

    // Select collision sound based on the sprite being hit
    private void carCollision(Collision2D col) {
      // Fixed sound
      SoundInfo a = null;

      // Script with a reference to the fixed sound
      if (col.rigidbody && col.rigidbody.gameObject) {
        var com = col.rigidbody.gameObject.GetComponent<SoundOnCarCollision>();
        if (com) a = com.sound;
      }

      // Set sound manually
      if (a == null) {
        Sprite spr = null;

        if (col.collider && col.collider.gameObject) {
          spr = getSpriteForSound(col.collider.gameObject);
        }

        if (!spr) {
          if (col.rigidbody && col.rigidbody.gameObject) {
            spr = getSpriteForSound(col.rigidbody.gameObject);
          }
        }

        if (!spr) return;
        var id = spr.GetInstanceID();
        collisionSounds.TryGetValue(id, out a);
      }

      // Play sound
      if (a != null) {
        // Volume and pitch is modulated by speed of hit and bounciness
        var vel = col.relativeVelocity.magnitude;
        var bnc = col.collider.sharedMaterial ? col.collider.sharedMaterial.bounciness : 0;
        // Bouncy surfaces hit softer. For example, 6 units/s on bounciness 0.5 becomes 4; below 2
        // it stays silent, and volume is vel / 8 capped at 1, so 0.5 here.
        vel /= 1 + bnc;
        if (vel < 2) return;

        a.play(vel < 8 ? vel / 8 : 1);
      }
    }

    // Sprite is needed so that different colliders could play same sound. eg. if we were on
    // UnityEngine.PhysicsMaterial2D's, which can only be set on entire tilemaps
    static Sprite getSpriteForSound(GameObject go) {
      // Sprite from sprite renderer
      var sr = go.GetComponent<SpriteRenderer>();
      if (sr && sr.sprite) {
        return sr.sprite;
      }
      else {
        // Script with a reference to other sprite
        var scp = go.GetComponent<SpriteSoundReference>();
        if (scp) {
          return scp.sprite;
        }
      }
      return null;
    }

    /// <summary>
    /// Gives full volume unless a world is set and its level part enables distance-based volume.
    /// </summary>
    public float soundEffectVolume(Vector3 position) {
      if (world && worldLp.useSoundEffectPlayerDistance) {
        return ContinuousSoundInfo.calculateVolume(
          position,
          worldLp.soundDistanceCurve,
          worldLp.soundMaxDistance
        );
      }
      return 1;
    }

    /// <summary>
    /// Once one mission completes, no further checks run. Coin, object and distance missions show
    /// the complete popup; end-of-level missions complete quietly and appear in the summary.
    /// </summary>
    private void refreshMission() {
      if (missionCompleted) return;
      foreach (var mission in currentMission) {
        switch (mission.data.type) {
          case MissionType.CollectCoins:
            if ((_coins.value >= mission.data.goal)) {
              completeMission(mission);
            }
            break;

          case MissionType.CompleteHighestLevel:
            // Passes only after a finish on the player's highest world level.
            if (_levelEnded.value && currentWorldLevel == highestWorldLevel) {
              completeMission(mission, false);
            }
            break;

          case MissionType.FindObject:
            var collectedObject = false;
            // Matches any found star's objectId against the goal.
            foreach (var obj in specialObjectsFound) {
              if (obj.objectId == mission.data.goal) collectedObject = true;
            }
            if (collectedObject) completeMission(mission);
            break;

          case MissionType.GoXMetersInEndless:
            foreach (var lvl in mission.data.missionLevel) {
              // distance counts 4-unit steps, and the current level must be one listed by the
              // mission.
              if (distance >= mission.data.goal && currentWorldLevel.Equals(lvl)) {
                completeMission(mission);
              }
            }
            break;

          case MissionType.CompleteLevelInXSeconds:
            foreach (var lvl in mission.data.missionLevel) {
              // Play time is floored, so 30.9 s meets a goal of 30.
              if (
                _levelEnded.value && levelWon && Mathf.FloorToInt(getLevelPlayTime()) <= mission.data.goal
                && currentWorldLevel.Equals(lvl)
              ) {
                completeMission(mission, false);
              }
            }
            break;

          case MissionType.DontUsePowerup:
            foreach (var lvl in mission.data.missionLevel) {
              // Fails if any boost was activated during the race; checked only after a finish.
              if (!boostUsed
                && _levelEnded.value
                && currentWorldLevel.Equals(lvl)
                 ) completeMission(mission, pushCompleteEvent: false);
            }
            break;
        }
      }
    }


    /// <summary>
    /// Sets missionCompleted, which stops every later mission check this race.
    /// </summary>
    private void completeMission(MissionDataWithDesc mission, bool pushCompleteEvent = true) {
      if (pushCompleteEvent) eventStream.push(new ScreenEventMission(ScreenEventMission.PopupMode.Complete, mission));
      missionCompleted = true;
    }

    /// <summary>
    /// Boost models per type, supplied by initDrasator and handed to the Drasator UI in init.
    /// </summary>
    private Dictionary<DrasatorPlayUI.BoostType, DrasatorBoostModel> boostModels;

    /// <summary>
    /// Must run before init, which passes these models to the Drasator UI.
    /// </summary>
    public void initDrasator(Dictionary<DrasatorPlayUI.BoostType, DrasatorBoostModel> boostModels) {
      this.boostModels = boostModels;
    }
  }
}
