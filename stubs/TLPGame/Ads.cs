// Stand-in for the maker's ad services (LORVAREL ads, Nazara API, offerwall, rate-us): no ad network, nothing to show. Test hooks: LORVARELAds.testAvailable and NazaraApi.testAvailable (static, false) make ads available when a test sets them before the boot.
using System;
using UnityEngine;
using com.beltelor.LORVARELGame.Configuration;

public enum OperationMode { throttled, never }
public static class AdMode { public const OperationMode no_ads = OperationMode.never; }

public class AdTargetingData {
  public AdTargetingData(Option<Gender> gender, Option<Age> age, bool dataCollectionAllowed) {}
}

public class FallbackAdsCfg { public static readonly FallbackAdsCfg empty = new FallbackAdsCfg(); }
public class ShowOfferwallScreenOpts {}
public class LorvarelOfferwall {}
public class OfferwallButtonPositions : MonoBehaviour {}
public class LORVARELAdNetBannerAdView : MonoBehaviour {}
public class LORVARELAdNetInterstitialAdView : MonoBehaviour {}

public class LORVARELAds {
  public class RewardedResult {
    public readonly Future<bool> videoWatched;
    public RewardedResult(Future<bool> videoWatched) { this.videoWatched = videoWatched; }
  }

  // Test hook: ads are available (an interstitial shows, a rewarded video is watched to the end).
  public static bool testAvailable;

  public readonly IRxRef<OperationMode> mode;
  public readonly IRxVal<Option<LORVARELAdNetBannerAdView>> bannerShowing = RxRef.a(Option<LORVARELAdNetBannerAdView>.None);
  public readonly IRxVal<bool> rewardedAdAvailable;

  public LORVARELAds(OperationMode mode) {
    this.mode = RxRef.a(mode);
    rewardedAdAvailable = RxRef.a(testAvailable);
  }

  bool available => testAvailable && mode.value != OperationMode.never;

  public void showInterstitial(string screen) =>
    Log.d.info($"[{nameof(LORVARELAds)}] interstitial on {screen}: {(available ? "shown" : "no ad to show")}");

  public Option<RewardedResult> showRewarded(string screen) {
    Log.d.info($"[{nameof(LORVARELAds)}] rewarded on {screen}: {(available ? "shown" : "no ad to show")}");
    return available ? new RewardedResult(Future.successful(true)).some() : Option<RewardedResult>.None;
  }
}

public interface INazaraApi {
  IRxVal<bool> videoAvailable { get; }
  bool isVideoAvailable();
  Future<NazaraApi.AdCloseResult> showVideo();
  Future<NazaraApi.AdCloseResult> showAd();
  void showExitAd();
  bool isCrossPromoAvailable();
  void showCrossPromo();
  IObservable<NazaraApi.OfferwallResult> onOfferwallResult { get; }
  bool isOfferwallAvailable();
  void showOfferWall();
}
public class NazaraApi : INazaraApi {
  public enum AdCloseReason { COMPLETED, NOT_AVAILABLE }

  public class AdCloseResult {
    public readonly AdCloseReason reason;
    public readonly Option<string> errorInBetween;
    public readonly string adNetwork;
    public AdCloseResult(AdCloseReason reason, Option<string> errorInBetween, string adNetwork) {
      this.reason = reason;
      this.errorInBetween = errorInBetween;
      this.adNetwork = adNetwork;
    }
  }

  public class OfferwallCoins { public int amount; }
  // Either an error text or the coins an offer paid.
  public class OfferwallResult { public Either<string, OfferwallCoins> value; }

  // Test hook: ads are available (video, interstitial, cross-promo, offerwall).
  public static bool testAvailable;

  readonly Subject<OfferwallResult> offerwallResults = new Subject<OfferwallResult>();
  public IObservable<OfferwallResult> onOfferwallResult => offerwallResults;
  public IRxVal<bool> videoAvailable { get; } = RxRef.a(testAvailable);

  public static Future<Option<INazaraApi>> init(bool isFirstSession, bool fireTv) =>
    Future.successful(((INazaraApi) new NazaraApi()).some());

  Future<AdCloseResult> show(string what) {
    Log.d.info($"[{nameof(NazaraApi)}] {what}: {(testAvailable ? "shown" : "no ad to show")}");
    return Future.successful(testAvailable
      ? new AdCloseResult(AdCloseReason.COMPLETED, Option<string>.None, "stand-in")
      : new AdCloseResult(AdCloseReason.NOT_AVAILABLE, "no ad network".some(), "none"));
  }

  public bool isVideoAvailable() => testAvailable;
  public Future<AdCloseResult> showVideo() => show("video");
  public Future<AdCloseResult> showAd() => show("interstitial");
  public void showExitAd() => show("exit ad");
  public bool isCrossPromoAvailable() => testAvailable;
  public void showCrossPromo() => show("cross-promo");
  public bool isOfferwallAvailable() => testAvailable;
  // An offer completed only with the test hook: it pays 100 coins.
  public void showOfferWall() {
    show("offerwall");
    if (testAvailable) offerwallResults.push(new OfferwallResult {
      value = Either<string, OfferwallCoins>.Right(new OfferwallCoins { amount = 100 })
    });
  }
}

// Asks for a store rating after a level; there is no store to rate in, so it only logs.
public class RateUs : MonoBehaviour {
  public void init(Future<LORVARELConfig> config, object dialogPool) {}
  public void show() => Log.d.info($"[{nameof(RateUs)}] no store to rate the game in");
  public void hide() {}
}
