/*
 * Runs app startup from the loader scene. It geocodes the device with a short timeout, builds the
 * analytics stack, activates Facebook and starts the game services. When the ads part is enabled,
 * it then shows the consent/age gate and, if needed, the GDPR gate. After that the initialize
 * coroutine fetches configs while loading the main scene additively, runs misc init, waits for and
 * parses configs, and hands over to InitializationController before unloading the loader scene.
 * Progress is shown on a slider whose sceneLoadStart..sceneLoadEnd band tracks scene loading, with
 * the rest split evenly per init stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using AdvancedInspector;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Screens;
using Assets.Code.Utils;
using Assets.Generated;
using Assets.modules.legal_gates;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.user_consent;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.LORVARELGame.Android;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Components.MouseCursor;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELGame.FacebookCore;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.nazara;
using com.beltelor.LORVARELGame.Services;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Components.Interfaces;
using System.Collections.Immutable;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using com.beltelor.LORVARELGame.Configuration;

namespace Assets.Code.Init {
  public class Loader : MonoBehaviour, IMB_Start, IMB_OnValidate, IMB_Awake {
    /// <summary>
    /// Scene-load fractions at which loadMain sends a progress analytics event. They must stay
    /// ascending, because loadMain walks them with an index that only grows.
    /// </summary>
    static readonly ImmutableArray<float> eventsOnProgress = 
      ImmutableArray.Create(0.25f, 0.5f, 0.75f, 1);

    /// <summary>
    /// Shared across calls to registerTime. It is started in initialize, so each reported total
    /// counts from that point on.
    /// </summary>
    static readonly Stopwatch total = new Stopwatch();

    #region Progress events helper functions

    /// <summary>
    /// Reports a scene-load milestone under a name such as "Progress 25%", with 25 being a rounded
    /// fraction from eventsOnProgress.
    /// </summary>
    static void progressEvent(int percentage, Duration stageDuration, LORVARELAnalytics analytics) => 
      registerTime("Progress " + percentage + "%", stageDuration, analytics);

    /// <summary>
    /// Always sends an AE_Loader_StageTiming event. The log line is built only when info logging is
    /// on, and stageStr then falls back to the stage milliseconds. The total is the stopwatch's
    /// elapsed milliseconds cast to int.
    /// </summary>
    static void registerTime(string name, Duration stageDuration, LORVARELAnalytics analytics, string stageStr = null) {
      var totalDuration = new Duration((int) total.ElapsedMilliseconds);
      if (Log.d.isInfo()) {
        stageStr = stageStr ?? $"stage={stageDuration.millis}ms";
        Log.d.info($"[{nameof(Loader)} stopwatch] {name}: total={totalDuration.millis}ms {stageStr}");
      }
      analytics.report(new AE_Loader_StageTiming(name, stageDuration, totalDuration));
    }
    #endregion

    /// <summary>
    /// Loaded additively by loadMain, so the loader scene stays alive until initialize unloads it
    /// at the end.
    /// </summary>
    [SerializeField] RuntimeSceneRef mainScene;

    [SerializeField, NotNull] ConsentAndAgeGate.Prefab consentAndAgeGatePrefab;
    [SerializeField, NotNull] GDPRConsentBinding.GDPRConsentBindingPrefab gdprConsentPrefab;

    [SerializeField, NotNull] AudioListener loaderAudioListener;
#pragma warning disable 649
    [SerializeField] Slider slider;
    [SerializeField, NotNull] Canvas canvas;
    [SerializeField] Text status;
    [SerializeField] Texts texts;

    /// <summary>
    /// Fractions of the slider. Scene loading fills sceneLoadStart..sceneLoadEnd and the init
    /// stages fill sceneLoadEnd..1. OnValidate keeps start at or below end.
    /// </summary>
    [SerializeField, RangeValue(0, 1)] float sceneLoadStart = 0.2f;
    [SerializeField, RangeValue(0, 1)] float sceneLoadEnd = 0.7f;

    [SerializeField, NotNull] ControllerMouseCursor _controllerMouseCursor;
#pragma warning restore 649

    /// <summary>
    /// One entry per stage whose status text should change. Stages with no entry leave the previous
    /// text on screen.
    /// </summary>
    [Serializable] struct InitStageText {
      public InitStageName stage;
      public string text;
    }

    [Serializable] struct Texts {
      public InitStageText[] stageTexts;
      public string startInitialization;
      public string loadingMainScene;
      public string loaded;
    }

    static LORVARELAnalyticsSettings analyticsSettings => LORVARELAnalyticsSettings.instance;
    ControllerMouseCursor.Init controllerMouseCursor;
    /// <summary>
    /// The controller cursor is enabled only while this flag and controllerMouseCursorInScreens are
    /// both true. startInit clears it, and initialize sets it back after the loader scene is
    /// unloaded.
    /// </summary>
    readonly IRxRef<bool> controllerMouseCursorInLoader = RxRef.a(true);
    /// <summary>
    /// Handed to InitializationController, which can switch the cursor off from the screens side.
    /// </summary>
    readonly IRxRef<bool> controllerMouseCursorInScreens = RxRef.a(true);
    /// <summary>
    /// Starts on the loader canvas. initialize later points it at the main canvas, so the cursor
    /// follows the active UI.
    /// </summary>
    IRxRef<Canvas> canvasRx;

    /// <summary>
    /// All four timeouts are in seconds and get turned into Durations with fromSeconds where they
    /// are used.
    /// </summary>
    [SerializeField] float waitForBackgroundFetchForCaching;
    [SerializeField] float waitForLocalGeocodingTimeout;
    [SerializeField] float waitForConfigsNotCachedS;
    [SerializeField] float waitForConfigsCachedS;

    static readonly bool initAsTestMode = false;

    /// <summary>
    /// Sets the defaults. Values serialized on the component replace them when Unity deserializes
    /// the object.
    /// </summary>
    public Loader() {
      waitForBackgroundFetchForCaching = LORVARELGameLoader.DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING.seconds;
      waitForLocalGeocodingTimeout = 0.5f;
      waitForConfigsNotCachedS = LORVARELGameLoader.DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED.seconds;
      waitForConfigsCachedS = LORVARELGameLoader.DEFAULT_WAIT_FOR_CONFIGS_CACHED.seconds;
    }

    public void Awake() {
      // Disabled to not show anything until we know 
      // that we should show consent and age gates first.
      slider.gameObject.SetActive(false);
    }

    /// <summary>
    /// Drops to the fastest quality level only if some texture override format is unsupported and
    /// the device reports 256 MB or less of graphics memory.
    /// </summary>
    public void Start() {
      if (SpritePackerBuildSettings.textureOverride.exists(tf => !tf.isSupported() && SystemInfo.graphicsMemorySize <= 256)) {
        if (Log.d.isInfo()) Log.d.info("Setting quality settings to fastest");
        QualitySettings.SetQualityLevel((int) QualityLevel.Fastest);
      }

      slider.value = 0;

      // Geocoding is capped at waitForLocalGeocodingTimeout seconds of real time. afterGeocoding
      // runs in every case, with None when no result came in.
      LORVARELGeocoder.instance.geocode().timeout(waitForLocalGeocodingTimeout.fromSeconds(), TimeContext.realTime)
                .onComplete(e => afterGeocoding(e.rightValue.flatten()));
    }

    /// <summary>
    /// Wires up analytics and the legal gates, then starts initialize once the gates, if any, are
    /// passed.
    /// </summary>
    void afterGeocoding(Option<DeviceGeocodingResult> deviceGeocoding) {
      // The promise travels to initialize inside InitData, while the analytics stack gets the
      // matching future.
      var experimentNameF = Future<Option<string>>.async(out var experimentNameP);
      var screenDataF = Future<Fn<CurrentScreenInfo>>.async(out var screenDataP);
      // Until screenDataP is completed at the end of initialize, analytics reports the screen as
      // "Loader". After that it calls the completed function.
      Fn<CurrentScreenInfo> getCurrentScreenData 
        = () => screenDataF.value.fold(new CurrentScreenInfo("Loader", F.none<string>()), fn => fn());
      var dataCollectionConsent = new DataCollectionConsent(
        deviceGeocoding.map(geo => geo.result),
        LegalGatesInitProcess.age.value
      );

      // Activate FB. It has to be done ASAP.
      if (Log.d.isDebug()) FacebookCoreWrapper.instance.setIsDebugEnabled(true);
      Option<FacebokAnalytics> facebookAnalytics = FacebookCoreWrapper.instance.activateApp();
        
      LORVARELAnalytics analytics;
      // The full analytics stack is used unless TestingShortcuts is enabled. In that case a devel
      // stack is used, with a crunchy reporter only when the build has a custom crunchy URL.
      if (!TestingShortcuts.enabled) analytics = LORVARELGameAnalytics.stack(
        deviceGeocoding, experimentNameF, analyticsSettings, Log.@default, getCurrentScreenData,
        facebookAnalytics,
        dataCollectionConsent.analyticsDataCollectionAllowed
      );
      else {
        var crunchyStat = GeneratedBuildInfo.customCrunchyUrl.map(url => LORVARELGameAnalytics.crunchy(deviceGeocoding, experimentNameF, getCurrentScreenData));
        analytics = new LORVARELAnalyticsStackDevel(crunchyStat, Log.d);
      }

      var initData = new InitData(deviceGeocoding, analytics, experimentNameP);

      // Explanations are loaded only for Android builds without the nazara part. A failed load is
      // logged and becomes None.
      var androidPermissionAskerExplanations = 
        (GeneratedBuildInfo.buildTargetAndroid && !Parts.nazara)
        ? AndroidPermissionAskerExplanations.loadFromResource().getOrLog("Can't load android permission explanations!", this)
        : Option<AndroidPermissionAskerExplanations>.None;
      // Everything below waits for gameStart to complete and ignores its result.
      LORVARELGame.gameStart(analytics, androidPermissionAskerExplanations).onComplete(
        _ => {

          canvasRx = new RxRef<Canvas>(canvas);
          controllerMouseCursor = new ControllerMouseCursor.Init(
            _controllerMouseCursor, canvasRx, 
            sortingLayerOrder: (int)(SRSortingLayers.Dialog)
          );
          
          // Combines both flags, so either side can hide the cursor. The subscription is never
          // disposed.
          controllerMouseCursorInLoader
            .zip(controllerMouseCursorInScreens)
            .subscribe(
              NeverDisposeDisposableTracker.instance, t => controllerMouseCursor.enabled.value = t._1 && t._2
            );


          // Only builds the action. Nothing runs until one of the branches below calls it, either
          // with an age or with None.
          Act<Option<Age>> initializeAct = age => ASync.StartCoroutine(
            this.initialize(initData, age, screenDataP, dataCollectionConsent)
          );
          bool skipLegalGates = false;
          // With the ads part on, the consent/age gate comes first and yields a date of birth.
          // Otherwise the slider is shown at once and init runs with no age.
          if (Parts.tlpgame_ads && !skipLegalGates) LegalGatesInitProcess.startConsentAndAgeGate(
            () => consentAndAgeGatePrefab.prefab.clone(
              parent: canvas.transform
            ),
            analytics
          ).onComplete(
            bornOn => {
              // The gate's date of birth decides the consent state. The GDPR option is kept only
              // when that state says GDPR consent is needed.
              dataCollectionConsent.setAge(bornOn);
              var gdpr = dataCollectionConsent.asGDPR;
              gdpr = gdpr.filter(gdpr2 => gdpr2.needsGDPRConsent);

              // The local function hides the method's name, so the call inside it uses
              // this.startInit to reach the four-argument method.
              void startInit() {
                slider.gameObject.SetActive(true);
                this.startInit(analytics, bornOn, initializeAct, dataCollectionConsent);
                if (Log.d.isDebug()) Log.d.debug(dataCollectionConsent.ToString());
              }
              
              // With no GDPR need, init starts right away. Otherwise the GDPR popup is shown
              // first, and init starts when it completes, whatever it returned.
              gdpr.voidFold(
                startInit,
                gdpr2 => {
                  // Start GDPR popup and then start the game.
                  GDPRConsent.startGDPRGate(gdprConsentPrefab.prefab.clone(parent: canvas.transform), analytics.some()
                  ).onComplete(
                    __ => startInit()
                  );
                }
              );
            }
          );
          else {
            slider.gameObject.SetActive(true);
            initializeAct(Option<Age>.None);
          }
        }
      );
    }

    /// <summary>
    /// Hides the loader's cursor, initializes data monetization with the consent and date of birth,
    /// then starts initialize with the player's age.
    /// </summary>
    void startInit(LORVARELAnalytics analytics, DateTime dateOfBirth, 
      Act<Option<Age>> initialize, DataCollectionConsent consent
    ) { 
      if (Log.d.isDebug()) Log.d.debug($"[{nameof(Loader)}] Starting init");
      controllerMouseCursorInLoader.value = false;

      // If Age.calculate fails, for example for a date of birth it rejects, the age falls back to
      // 0 and is not dropped.
      var age = Age.calculate(dateOfBirth, DateTime.Now).rightValue.getOrElse(new Age(0));
      LORVARELGameDataMonetization.init(
        analyticsConsent: consent.dataMonetizationAllowed.value,
        dateOfBirth: dateOfBirth,
        gender: F.none<Gender>(),
        analytics: analytics,
        androidAdvertisingIdClientInfo: LORVARELGameAnalytics.androidAdvertisingIdClientInfo);

      if (Log.d.isDebug()) Log.d.debug($"Player age: {age}");
      initialize(age.some());
    }

    float sceneLoadRange => sceneLoadEnd - sceneLoadStart;
    float restLoadRange => 1 - sceneLoadEnd;

    void sceneLoadProgress(float p) {
      // Maps the raw load fraction into the scene band. With start 0.2 and end 0.7, a load
      // progress of 0.5 puts the slider at 0.2 + 0.5 * 0.5 = 0.45.
      slider.value = sceneLoadStart + p * sceneLoadRange;
    }

    uint currentStep = 0;
    /// <summary>
    /// One slider step per InitStageName value, counted from that enum's members.
    /// </summary>
    static readonly int REST_TOTAL_STEPS = Enum.GetValues(typeof(InitStageName)).Length;

    /// <summary>
    /// Each call moves the slider by one step and updates the status text only when one is given.
    /// It is called from each stage start and once more for the final "loaded" text.
    /// </summary>
    void loadProgress(Option<string> statusText) {
      var step = currentStep;
      foreach (var t in statusText) status.text = t;

      // Step 0 is 0. Step n sits at sceneLoadEnd + (n - 1) / REST_TOTAL_STEPS of the remaining
      // range. With end 0.7 and 5 stages, step 3 gives 0.7 + 2/5 * 0.3 = 0.82. The cast avoids
      // whole-number division of the uint.
      var part = step == 0 ? 0 : sceneLoadEnd + (float) (step - 1) / REST_TOTAL_STEPS * restLoadRange;
      slider.value = part;
      if (Log.d.isDebug()) Log.d.debug($"[{nameof(Loader)} {nameof(this.loadProgress)}] step={step} slider={slider.value} {statusText}");
      currentStep++;
    }

    /// <summary>
    /// A shorter or longer wait is chosen by whether cached configs exist. The choice is made
    /// inside the config wait, which passes in the flag.
    /// </summary>
    Duration configFetchMaxTime(bool hasCached) =>
      (hasCached ? waitForConfigsCachedS : waitForConfigsNotCachedS).fromSeconds();

    /// <summary>
    /// Reads the persisted session data, registers debug-console entries, and sends the retention
    /// and bootup events. It then starts a 30-second timer that records the last activity.
    /// </summary>
    static void onBootup(LORVARELAnalytics analytics, Option<Age> playerAge) {
      var lastSessionDataPV = PrefVal.player.custom(
        "last-session-data", Option<LastSessionData>.None,
        SerializedRW.opt(LastSessionData.serializedRW)
      );
      // Falls back to the current time when no first-bootup date is stored.
      var firstBootUpTime = PrefVal.player.dateTime("first-bootup-date", DateTime.Now);
      // The entries are registered on each console show, and each one reads its value only when it
      // is displayed.
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor(nameof(Loader));

        r.register(nameof(lastSessionDataPV), () => lastSessionDataPV);
        r.register(nameof(firstBootUpTime), () => firstBootUpTime);
        r.register("CIBuildInfo", () => {
          const string nonCi = "non-ci";
          return
            $"CI_BUILD_REF = {nonCi}\n" +
            $"CI_BUILD_REF_NAME = {nonCi}\n" +
            $"CI_BUILD_ID = {nonCi}\n" +
            $"CI_PIPELINE_ID = {nonCi}\n" +
            $"CI_BUILD_NAME = {nonCi}\n" +
            $"CI_JOB_ID = {nonCi}\n" +
            $"BUILD_DATE = {nonCi}\n";
        });
        r.register("Sprite Packer Build Texture Override", () => SpritePackerBuildSettings.textureOverride);
      };
      // Both reports read the previous session's stored data. They must run before the timer below
      // overwrites it with this session's values.
      analytics.report(
        new AE_Retention(
          firstBootUpTime.value,
          lastSessionDataPV.value.map(d => d.lastBootup)
        )
      );
      analytics.report(new AE_Bootup(
        lastSessionDataPV.value, playerAge, F.none<Gender>()
      ));

      // Starts from the stored data, or from LastSessionData.now on a first run, and stamps this
      // bootup time.
      var lastSessionData = lastSessionDataPV.value.getOrElse(() => LastSessionData.now).
        withLastBootup(DateTime.Now);
      // Every 30 seconds it updates the last activity time and saves it, so the next bootup can
      // see roughly when this session ended.
      ASync.EveryXSeconds(30, () => {
        lastSessionData = lastSessionData.withLastActivity(DateTime.Now);
        if (Log.d.isDebug()) Log.d.debug($"Setting last session data to: {lastSessionData}");
        lastSessionDataPV.value = lastSessionData.some();
        return true;
      });
    }

    /// <summary>
    /// Bundles the values from afterGeocoding that initialize needs, so they can be passed as one
    /// argument.
    /// </summary>
    struct InitData : IEquatable<InitData> {
      public readonly Option<DeviceGeocodingResult> deviceGeocoding;
      public readonly LORVARELAnalytics analytics;
      public readonly Promise<Option<string>> experimentNameP;

      public InitData(Option<DeviceGeocodingResult> deviceGeocoding, LORVARELAnalytics analytics, Promise<Option<string>> experimentNameP) {
        this.deviceGeocoding = deviceGeocoding;
        this.analytics = analytics;
        this.experimentNameP = experimentNameP;
      }

      public override string ToString() => 
        $"{nameof(InitData)}({nameof(deviceGeocoding)}: {deviceGeocoding}, {nameof(analytics)}: {analytics}, {nameof(experimentNameP)}: {experimentNameP})";

      #region Equals / Hash code
      /// <summary>
      /// Combines the fields with the multiplier 397. A null reference field counts as 0, and
      /// unchecked lets the multiplication wrap.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ deviceGeocoding.GetHashCode();
          hashCode = (hashCode * 397) ^ (analytics != null ? analytics.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (experimentNameP != null ? experimentNameP.GetHashCode() : 0);
          return hashCode;
        }
      }
      public bool Equals(InitData other) =>
        deviceGeocoding.Equals(other.deviceGeocoding) && analytics.Equals(other.analytics) &&
        experimentNameP.Equals(other.experimentNameP);
      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is InitData && Equals((InitData) obj);
      }
      public static bool operator ==(InitData left, InitData right) => left.Equals(right);
      public static bool operator !=(InitData left, InitData right) => !left.Equals(right);
      #endregion
    }

    /// <summary>
    /// Returns the text of the first entry for the stage, or None when there is none.
    /// </summary>
    Option<string> stageNameToText(InitStageName name) =>
      texts.stageTexts.collectFirst(t => (t.stage == name).opt(t.text));
    
    /// <summary>
    /// The init sequence as a coroutine. Each stage is wrapped in stageReporting start and finish
    /// calls that drive the slider, the status text and the timing scopes.
    /// </summary>
    IEnumerator initialize(InitData initData, Option<Age> age, Promise<Fn<CurrentScreenInfo>> screenDataP,
      DataCollectionConsent consent
    ) {
      Log.d.info("drasator android id = " + DrasatorAnalytics.androidID);
      var analytics = initData.analytics;
      status.text = texts.startInitialization;
      // Yielding one frame lets the status text render before the heavy work begins.
      yield return null;

      // Stays as none unless the nazara part is enabled. In that case it waits frame by frame for
      // NazaraApi.init and keeps its flattened result.
      Either<IDelayedInitSubsystem<LORVARELAds>, Option<INazaraApi>> nazara = F.none<INazaraApi>();
      if (Parts.nazara) {
        var nazaraF = NazaraApi.init(DrasatorPrefs.instance.isFirstSession, Defines.FIRE_TV);
        while (!nazaraF.isCompleted) yield return null;
        nazara = nazaraF.value.flatten();
      }

      DrasatorPrefs.init();
      // Geocodes again under the same timeout. This result, not the one from afterGeocoding, feeds
      // the config fetch.
      var deviceGeocodingF = LORVARELGeocoder.instance.geocode();
      yield return WaitForFuture.coroutineWait(deviceGeocodingF, waitForLocalGeocodingTimeout.fromSeconds());
      var deviceGeocoding = deviceGeocodingF.value.flatten();

      onBootup(analytics, age);

      var cPrefs = DrasatorPrefs.instance;
      // The subscription is never disposed. It reports abandonment, and also an abandoned first
      // race when the current screen is a PlayScreen.
      DrasatorAnalytics.onAppAbandoned.subscribe(NeverDisposeDisposableTracker.instance, _ => {
        if (Log.d.isInfo()) Log.d.info("App abandoned, reporting to analytics.");
        analytics.report(new AE_DrasatorAbandonGame(cPrefs, LORVARELSettings.currentScreen));
        foreach (var s in ScreensInitPart.currentScreenOpt)
          if (s is PlayScreen)
            analytics.report(new AE_FirstRace(AE_FirstRace.Action.AppAbandoned));
      });
      analytics.report(new AE_DrasatorLaunch(Application.internetReachability, cPrefs));
      analytics.report(new AE_ScreenView("Preload screen"));

      // From here, registerTime reports totals measured from this point.
      total.Start();

      var timingLog = Log.d;
      
      // Closed timing scopes are routed to registerTime, which logs them and sends them to
      // analytics.
      Act<TimingData> registerTiming = data => registerTime(data.scope, data.duration, initData.analytics,
        $"stage={data.durationStr}");
      
      var timing = new Timing(registerTiming);
      timing.openScope("root");
      
      // Opening a stage advances the slider and opens a timing scope named after the stage.
      // Finishing it closes that scope.
      Act<InitStageName> onStart = s => {
        loadProgress(stageNameToText(s));
        timing.openScope(s.ToString());
      };
      Act<InitStageName> onDone = s => timing.closeScope();
      var stageReporting = new StageReporting<InitStageName>(onStart, onDone);

      // Start time for the config wait, which is bounded by configFetchMaxTime.
      var lorvarelGameInitStart = Time.realtimeSinceStartup.fromSeconds();

      stageReporting.start(InitStageName.StartFetchConfigs);
      yield return null;
      var configUrls = LORVARELSettings.configurationUrls;
      var immConfigs = new ImmediateConfigsData<ImmediateConfigData>(
        Option<ImmediateConfigData>.None, 
        Option<ImmediateConfigData>.None
      );

      // The config fetch starts before the main scene load, so the two overlap. Its result is only
      // awaited in the WaitingForConfigs stage.
      var configsStage = LORVARELGameLoader.startFetchConfigs(
        waitForBackgroundFetchForCaching.fromSeconds(), deviceGeocoding,
        age, immConfigs,
        configUrls.lorvarelGame.some(), configUrls.xpromo,
        analytics, timingLog
      );
      stageReporting.finish(InitStageName.StartFetchConfigs);

      yield return loadMain(analytics);

      // Without game data the coroutine stops here. The loader scene stays and no later stage
      // runs.
      var main = FindObjectOfType<Main>();
      if (main.gameData == null) {
        Log.d.error($"{nameof(Main)}#gameData is null!");
        yield break;
      }

      var noAds = main.gameData.gameIAPs.noAds;
      yield return mainLoaded(main, stageReporting);

      stageReporting.start(InitStageName.WaitingForConfigs);
      yield return null;
      yield return configsStage.waitForImmediateCfgEnumerator(
        lorvarelGameInitStart, configFetchMaxTime, timingLog);
      stageReporting.finish(InitStageName.WaitingForConfigs);

      stageReporting.start(InitStageName.ParsingGameConfig);
      yield return null;
      var parsedConfigsStage = configsStage.parseConfigs(
        Config.constantParser<string>("game common cfg"),
        "default game common cfg",
        Config.constantParser<string>("game cfg"),
        "default game cfg",
        GeneratedBuildInfo.bundleIdentifier,
        analytics,
        timingLog,
        FallbackAdsCfg.empty,
        timing
      );

      // The LORVARELConfig subsystem is tried here only when the configured level index is 0.
      if (DrasatorPrefs.initLORVARELConfigAtNthLevelLoad == 0) {
        if (timingLog.isDebug())
          timingLog.debug("Trying to init LORVARELConfig at load.");
        parsedConfigsStage.lorvarelCfgSubsystem.tryInit();
      }

      stageReporting.finish(InitStageName.ParsingGameConfig);

      // Moves the controller cursor onto the main scene's canvas.
      canvasRx.value = main.canvas;

      // Lazy, so the GreedyGame instance and the ad view prefabs are created only if something
      // asks for them.
      var greedyGameInstance = F.lazy(() => new GreedyGameInstance(new RealGreedyGameAgent(GreedyGame.Runtime.GreedyGameAgent.Instance)));
      var bannerAdViewPrefab = F.lazy(() => main.bannerAdViewPrefab.clone());
      var interstitialAdViewPrefab = F.lazy(() => main.interstitialAdViewPrefab.clone());

      yield return InitializationController.init(
        stageReporting, main, parsedConfigsStage,
        analytics, analyticsSettings, greedyGameInstance, timing,
        timingLog, main.canvasCamera, 
        controllerMouseCursor, controllerMouseCursorInScreens, age, nazara, 
        bannerAdViewPrefab, interstitialAdViewPrefab,
        consent
      );
      // From here analytics reports the active screen instead of the loader.
      screenDataP.complete(() => new CurrentScreenInfo(LORVARELSettings.currentScreen.getOrElse("Loader"), F.none<string>()));
      // The collection runs as its own reported stage, so its cost shows up in the timings.
      stageReporting.start(InitStageName.GC);
      yield return null;
      GC.Collect();
      stageReporting.finish(InitStageName.GC);
      
      // The final slider step, with the "loaded" status text.
      loadProgress(texts.loaded.some());

      yield return null;
      // Closes the "root" scope opened earlier, which reports the whole init time.
      timing.closeScope();

      var scene = SceneManager.GetSceneByName(SRScenes.Loader.name);
      // Unloads the loader scene, then lets the cursor show again as far as the loader is
      // concerned.
      yield return SceneManager.UnloadSceneAsync(scene);
      controllerMouseCursorInLoader.value = true;
    }

    /// <summary>
    /// Loads the main scene additively. It reports 0%, each crossed milestone and 100% with the
    /// time since the load began, and drives the slider through sceneLoadProgress.
    /// </summary>
    IEnumerator loadMain(LORVARELAnalytics analytics) {
      status.text = texts.loadingMainScene;
      yield return null;
      var startTime = Time.realtimeSinceStartup;
      Fn<Duration> stageDuration = () => (Time.realtimeSinceStartup - startTime).fromSeconds();
      progressEvent(0, stageDuration(), analytics);
      var async = SceneManager.LoadSceneAsync(mainScene.sceneName, LoadSceneMode.Additive);
      var nextEvent = 0;
      while (!async.isDone) {
        // The inner loop reports every threshold crossed since the last frame, so a jump in
        // progress from 0.2 to 0.8 in one frame still sends both the 25% and 50% events. nextEvent
        // only grows, so each event goes out once.
        while (nextEvent < eventsOnProgress.Length && async.progress >= eventsOnProgress[nextEvent]) {
          progressEvent(
            (Mathf.RoundToInt(eventsOnProgress[nextEvent] * 100.0f)),
            stageDuration(), analytics
          );
          nextEvent++;
        }
        sceneLoadProgress(async.progress);
        yield return null;
      }
      progressEvent(100, stageDuration(), analytics);
    }

    /// <summary>
    /// Runs the MiscInit stage, which needs objects from the loaded main scene such as the splash
    /// and smoke objects and the audio binding.
    /// </summary>
    static IEnumerator mainLoaded(Main main, StageReporting<InitStageName> stageReporting) {
      // - After main scene is loaded

      {
        stageReporting.start(InitStageName.MiscInit);
        yield return null;
        Application.targetFrameRate = 60;

        WaterSplash.init(main.splashGo, main.smokeGo);

        AudioPlayer.init(new AudioPlayer(main.audioBinding));

        initGiftiz();
        stageReporting.finish(InitStageName.MiscInit);
      }
    }

    static void initGiftiz() {
    }

    public void OnValidate() {
      // Keeps start at or below end. For example, start 0.8 and end 0.7 both become 0.7, so the
      // scene band never has a negative range.
      sceneLoadStart = Math.Min(sceneLoadStart, sceneLoadEnd);
      sceneLoadEnd = Math.Max(sceneLoadStart, sceneLoadEnd);
    }
  }
}
