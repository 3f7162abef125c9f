/*
 * Sets up the ad state other code reads, and defines analytics events. AdsInitPart receives an ads
 * subsystem that is either a delayed-init LORVARELAds or an optional Nazara API, exposes it
 * through ads, and keeps reactive flags for banner visibility and no-ads availability. The
 * constructor seeds that state and adds debug console entries, and init must be called afterwards
 * to mirror the live banner state into bannerIsShowing. AgeGateData derives an age from a birth
 * date. Each AE_ class formats one event three ways: as a GA event, as Firebase params and as
 * Flurry params.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.enums;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Init;
using com.beltelor.LORVARELGame.nazara;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.Scripting;

namespace Assets.Code.Init {
  public class AdsInitPart {
    /** Screens that banner is shown on */
    public readonly ImmutableArray<ScreensEnum> showBannerScreens;
    /** Screens that offerwall is shown on and arguments to show it */
    public readonly Dictionary<ScreensEnum, ShowOfferwallScreenOpts> showOfferwallScreens;
    /** Whether user can show no ads screen, ref is set by subsystem */
    public readonly IRxRef<bool> canShowNoAds;
    /// <summary>
    /// Written by the subscription set up in init, and also switchable by hand through the debug
    /// console toggle.
    /// </summary>
    public readonly IRxRef<bool> bannerIsShowing;
    public readonly bool alwaysRefreshBanner;
    public readonly OfferwallButtonPositions offerwall;

    readonly ITLPIAB iab;
    readonly Future<LORVARELConfig> lorvarelConfigF;
    readonly Option<GreedyGameLORVARELManager> greedyGameManager;
    /// <summary>
    /// Left holds a subsystem whose future later completes with LORVARELAds; Right holds a Nazara
    /// API that is known up front, possibly None.
    /// </summary>
    public readonly Either<IDelayedInitSubsystem<LORVARELAds>, Option<INazaraApi>> adsSystem;
    public readonly Future<LorvarelOfferwall> offerwallF;
    /// <summary>
    /// Set once in the constructor and replaced at most once more by the completion callback, so
    /// reads made before the future completes see the initial value.
    /// </summary>
    public Either<Option<LORVARELAds>, Option<INazaraApi>> ads { get; private set; }
    /// <summary>
    /// flatten collapses the nested Option, so this is None both when ads is Left and when it is
    /// Right(None).
    /// </summary>
    public Option<INazaraApi> nazaraAds => ads.rightValue.flatten();
    public Option<LORVARELAds> lorvarelAds => ads.leftValue.flatten();

    public AdsInitPart(
      OfferwallButtonPositions offerwall,
      LORVARELAnalytics analytics, ITLPIAB iab,
      Future<LORVARELConfig> lorvarelConfigF,
      Option<GreedyGameLORVARELManager> greedyGameManager,
      Either<IDelayedInitSubsystem<LORVARELAds>, Option<INazaraApi>> adsSystem
    ) {
      this.offerwall = offerwall;
      this.iab = iab;
      this.lorvarelConfigF = lorvarelConfigF;
      this.greedyGameManager = greedyGameManager;
      this.adsSystem = adsSystem;
      // Before the delayed subsystem finishes, its future value is None, so ads starts as
      // Left(None) and lorvarelAds stays empty until the callback below fills it in.
      this.ads = adsSystem.fold(
        a => (Either<Option<LORVARELAds>, Option<INazaraApi>>) a.future.value,
        a => (Either<Option<LORVARELAds>, Option<INazaraApi>>) a
      );

      if (Log.d.isDebug()) Log.d.debug($"Ads system: {this.ads}");

      // The body runs only when adsSystem is Left; for a Right value ads is final after the
      // constructor.
      foreach (var delayed in adsSystem.leftValue) {
        // Replaces ads with Left(Some) once the delayed subsystem completes. Readers of lorvarelAds
        // and nazaraAds see the new value only after this runs.
        delayed.future.onComplete(lorvarelAds => {
          this.ads = lorvarelAds.some();
          if (Log.d.isDebug()) Log.d.debug($"Ads system updated: {this.ads}");
        });
      }

      // Both flags start false; for canShowNoAds the field comment leaves later updates to the
      // subsystem.
      canShowNoAds = RxRef.a(false);
      bannerIsShowing = RxRef.a(false);
      alwaysRefreshBanner = true;
      showBannerScreens = ImmutableArray.Create(
        ScreensEnum.Play
      );

      // Starts empty, so no screen shows the offerwall unless other code adds entries.
      showOfferwallScreens = new Dictionary<ScreensEnum, ShowOfferwallScreenOpts>();

      // Registration repeats on every console show, and the closures read the live ref and
      // property, so the console always reflects current values.
      DConsole.instance.onShow += console => {
        var registrar = console.registrarFor(nameof(AdsInitPart));
        registrar.registerToggle("bannerIsShowing", bannerIsShowing);
        registrar.register("greedyGameNativeAdsAvailable", () => greedyGameNativeAdsAvailable);
      };
    }

    /// <summary>
    /// Adds a second completion callback to the same future. The subscription uses a tracker that
    /// never disposes, so it lives for the rest of the run. If adsSystem is Right, bannerIsShowing
    /// is left untouched here.
    /// </summary>
    public virtual void init() {
      foreach (var delayed in adsSystem.leftValue) {
        delayed.future.onComplete(ads => {
            ads.bannerShowing.subscribe(
              NeverDisposeDisposableTracker.instance,
              opt => {
                // Some means a banner is currently displayed and None means none is, which maps
                // directly to true or false.
                bannerIsShowing.value = opt.isSome;
              }
            );
          }
        );
      }
    }

    /// <summary>
    /// False when no GreedyGame manager was supplied; otherwise the manager's current value is read
    /// on each access.
    /// </summary>
    public bool greedyGameNativeAdsAvailable => greedyGameManager.fold(false, a => a.nativeAdsAvailable);
  }

  public class AdsInitPartFKRs : AdsInitPart {
    readonly ImmutableArray<WorldModel> wModels;

    public AdsInitPartFKRs(
      OfferwallButtonPositions offerwall,
      ImmutableArray<WorldModel> wModels,
      LORVARELAnalytics analytics, ITLPIAB iab,
      Future<LORVARELConfig> lorvarelConfigF,
      Option<GreedyGameLORVARELManager> greedyGameManager,
      Either<IDelayedInitSubsystem<LORVARELAds>, Option<INazaraApi>> adsSystem
    ) : base(offerwall, analytics, iab, lorvarelConfigF, greedyGameManager, adsSystem) {
      this.wModels = wModels;
    }

    public override void init() {
      // Adds nothing to the base behaviour; the stored world models are not touched here.
      base.init();
    }

    /// <summary>
    /// Picks one world per calendar day and unlocks it until local midnight. With 4 worlds on day
    /// 365, index is 1.
    /// </summary>
    static void doDayUnlocks(ImmutableArray<WorldModel> wModels) {
      var now = System.DateTime.Now;
      // An empty wModels makes this a modulo by zero, which throws DivideByZeroException.
      var index = now.DayOfYear % wModels.Length;
      var wm = wModels[index];
      // Seconds left until the end of the day. At 22:30:15 the sum is 45 + 29*60 + 1*3600 = 5385,
      // which is exactly 1:29:45.
      var lockTime = 60 - now.Second;
      lockTime += (59 - now.Minute) * 60;
      lockTime += (23 - now.Hour) * 60 * 60;
      wm.unlockTimed(lockTime);
    }
  }

  public struct AgeGateData {
    public readonly System.DateTime dateOfBirth;
    public readonly Gender gender;
    public readonly Age age;

    public AgeGateData(
      System.DateTime dateOfBirth,
      Gender gender
    ) {
      this.dateOfBirth = dateOfBirth;
      this.gender = gender;
      // Age is fixed at construction time against the current clock. If calculate yields Left, age
      // falls back to Age(0) instead of failing.
      this.age = Age.calculate(dateOfBirth, System.DateTime.Now).rightValue.getOrElse(new Age(0));
    }
  }

  public class AE_UIButtonClick : IFirebaseEvent, IFlurryEvent {
    public readonly string buttonName;
    public readonly Option<string> context;

    public string eventName => "ui_button_click";

    public AE_UIButtonClick(string buttonName, string context = null) {
      this.buttonName = buttonName;
      // A null context becomes None. The GA label is then null, and the Firebase and Flurry maps
      // leave out the context key entirely.
      this.context = F.opt(context);
    }

    public GAEvent toGA() => new GAEvent(eventName, context.getOrNull(), buttonName);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
    FirebaseEvent.createEmptyParams()
                 .addAnd("button_name", buttonName.firebaseParam())
                 .addOptAnd("context", context.map(a => a.firebaseParam()));

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
                  .addAnd("button_name", buttonName)
                  .addOptAnd("context", context);
  }

  public class AE_WorldSelected : IFirebaseEvent, IFlurryEvent {
    public readonly string world;
    public readonly bool locked;

    public string eventName => "world_selected";

    public AE_WorldSelected(string world, bool locked) {
      this.world = world;
      this.locked = locked;
    }

    /// <summary>
    /// Lock state travels as the GA action ("selected_locked" or "selected_unlocked") with the
    /// world as label, while Firebase and Flurry get it as the bool's ToString, "True" or "False".
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, locked ? "selected_locked" : "selected_unlocked", world);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
                   .addAnd("world", world.firebaseParam())
                   .addAnd("locked", locked.ToString().firebaseParam());

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
                  .addAnd("world", world)
                  .addAnd("locked", locked.ToString());
  }

  public class AE_CarSelected : IFirebaseEvent, IFlurryEvent {
    public readonly string car;
    public readonly bool locked;

    public string eventName => "car_selected";

    public AE_CarSelected(string car, bool locked) {
      this.car = car;
      this.locked = locked;
    }

    /// <summary>
    /// Follows the same split as world selection: lock state becomes the GA action and the car name
    /// becomes the label.
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, locked ? "selected_locked" : "selected_unlocked", car);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
                   .addAnd("car", car.firebaseParam())
                   .addAnd("locked", locked.ToString().firebaseParam());

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
                  .addAnd("car", car)
                  .addAnd("locked", locked.ToString());
  }

  public class AE_NotEnoughCoins : IFirebaseEvent, IFlurryEvent {
    public readonly string context;
    public readonly string contextItem;

    public string eventName => "not_enough_coins";

    public AE_NotEnoughCoins(string context, string contextItem) {
      this.context = context;
      this.contextItem = contextItem;
    }

    /// <summary>
    /// Both strings pass through unchanged as GA action and label, and the same values fill the
    /// Firebase and Flurry maps.
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, context, contextItem);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
                   .addAnd("context", context.firebaseParam())
                   .addAnd("context_item", contextItem.firebaseParam());

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
                  .addAnd("context", context)
                  .addAnd("context_item", contextItem);
  }

  public class AE_WorldUnlockConfirmation : IFirebaseEvent, IFlurryEvent {
    public readonly string worldName;
    public readonly Method method;
    public readonly bool successful;
    public readonly int price;

    public string eventName => "world_unlock_confirmation";

    public AE_WorldUnlockConfirmation(string worldName, Method method, bool successful, int price) {
      this.worldName = worldName;
      this.method = method;
      this.successful = successful;
      this.price = price;
    }

    /// <summary>
    /// Action combines method and outcome, for example "Coins success" or "Coins failure", and the
    /// world name is the label.
    /// </summary>
    public GAEvent toGA() => new GAEvent(eventName, $"{method} {(successful ? "success" : "failure")}", worldName);

    public IDictionary<string, OneOf<string, long, double>> firebaseParams() =>
      FirebaseEvent.createEmptyParams()
                   .addAnd("world_name", worldName.firebaseParam())
                   .addAnd("method", method.ToString().firebaseParam())
                   .addAnd("successful", successful.ToString().firebaseParam())
                   .addAnd("price", FirebaseEvent.param(price));

    public IDictionary<string, string> flurryParams() =>
      FlurryEvent.createEmptyParams()
                  .addAnd("world_name", worldName)
                  .addAnd("method", method.ToString())
                  .addAnd("successful", successful.ToString())
                  .addAnd("price", price.ToString());

    /// <summary>
    /// Stored as a byte, and ToString yields the member name, so "Coins" is what every backend
    /// receives.
    /// </summary>
    public enum Method : byte {
      Coins
    }
  }
}
