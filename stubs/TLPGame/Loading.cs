// Stand-in for the maker's game start-up services (LORVARELGame, remote configs and their loader, delayed subsystems, permission explanations): there is no config server, so configs are never fetched and the defaults are used.
using System;
using System.Collections;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Init;

namespace com.beltelor.LORVARELGame.Configuration {
  // The remote game config; this is its default, used when nothing was fetched.
  public class LORVARELConfig {}
}

namespace com.beltelor.LORVARELGame.Init {
  // A subsystem made on demand: the first tryInit starts it, future completes when it is made.
  public interface IDelayedInitSubsystem<A> {
    Future<A> future { get; }
    void tryInit();
  }
}

class DelayedInitSubsystem<A> : IDelayedInitSubsystem<A> {
  readonly Promise<A> promise;
  Action<Promise<A>> init;
  public Future<A> future { get; }
  public DelayedInitSubsystem(Action<Promise<A>> init) {
    this.init = init;
    future = Future<A>.async(out promise);
  }
  public void tryInit() {
    var i = init;
    init = null;
    i?.Invoke(promise);
  }
}

public class LORVARELGame {
  public readonly LORVARELAnalytics analytics;
  public LORVARELGame(
    bool testMode, Future<LORVARELConfig> config, LORVARELAnalytics analytics, LORVARELAnalyticsSettings settings,
    Option<ITiming> timing, int seed
  ) {
    this.analytics = analytics;
  }

  // Starts the library for a new game session.
  public static Future<Unit> gameStart(LORVARELAnalytics analytics, Option<AndroidPermissionAskerExplanations> permissionExplanations) {
    LORVARELSettings.currentScreen = Option<string>.None;
    return Future.successful(F.unit);
  }
}

public static class Config {
  public delegate Either<string, A> Parser<A>(string json);
  public static Parser<A> constantParser<A>(A value) => _ => Either<string, A>.Right(value);
}

public class ImmediateConfigData {}
public class ImmediateConfigsData<A> {
  public ImmediateConfigsData(Option<A> lorvarelGame, Option<A> xpromo) {}
}

public static class LORVARELGameLoader {
  public static readonly Duration
    DEFAULT_WAIT_FOR_BACKGROUND_FETCH_FOR_CACHING = new Duration(2000),
    DEFAULT_WAIT_FOR_CONFIGS_NOT_CACHED = new Duration(5000),
    DEFAULT_WAIT_FOR_CONFIGS_CACHED = new Duration(1000);

  public class ConfigsStage {
    // The fetch has already failed (no server), so there is nothing to wait for.
    public IEnumerator waitForImmediateCfgEnumerator(Duration startedAt, Fn<bool, Duration> maxWait, ILog log) {
      yield break;
    }

    public ParseConfigsStageResult<A, B> parseConfigs<A, B>(
      Config.Parser<A> commonParser, string defaultCommon, Config.Parser<B> gameParser, string defaultGame,
      string bundleIdentifier, LORVARELAnalytics analytics, ILog log, FallbackAdsCfg fallbackAds, ITiming timing
    ) => new ParseConfigsStageResult<A, B>();
  }

  public class ParseConfigsStageResult<A, B> {
    public readonly IDelayedInitSubsystem<LORVARELConfig> lorvarelCfgSubsystem =
      new DelayedInitSubsystem<LORVARELConfig>(p => p.complete(new LORVARELConfig()));

    // The ads are made once the config is there.
    public IDelayedInitSubsystem<LORVARELAds> initLORVARELAds(
      LORVARELGame game, ITiming timing, AdTargetingData targeting,
      LazyVal<LORVARELAdNetBannerAdView> bannerView, LazyVal<LORVARELAdNetInterstitialAdView> interstitialView,
      ILog log, LORVARELAnalytics analytics, Fn<OperationMode> mode
    ) => new DelayedInitSubsystem<LORVARELAds>(p => lorvarelCfgSubsystem.future.onComplete(_ => p.complete(new LORVARELAds(mode()))));
  }

  public static ConfigsStage startFetchConfigs(
    Duration waitForBackgroundFetch, Option<DeviceGeocodingResult> geocoding, Option<Age> age,
    ImmediateConfigsData<ImmediateConfigData> immediateConfigs, Option<string> lorvarelGameUrl, string xpromoUrl,
    LORVARELAnalytics analytics, ILog log
  ) {
    log.info($"[{nameof(LORVARELGameLoader)}] no config server: configs not fetched, defaults are used");
    return new ConfigsStage();
  }
}

public class AndroidPermissionAskerExplanations {
  public static Either<string, AndroidPermissionAskerExplanations> loadFromResource() =>
    Either<string, AndroidPermissionAskerExplanations>.Left("no permission explanations resource");
}
public static class AndroidPermissionAskerExplanationsExts {
  public static Option<AndroidPermissionAskerExplanations> getOrLog(
    this Either<string, AndroidPermissionAskerExplanations> e, string msg, UnityEngine.Object context = null
  ) {
    foreach (var err in e.leftValue) Log.d.error($"{msg} {err}", context);
    return e.rightValue;
  }
}
