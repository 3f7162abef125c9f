/*
 * Sets up the start screen. Offerwall results are shown in dialogs and add coins. A replacement
 * logo texture is swapped in once it loads, and buttons slide in with an entrance animation.
 * `init` stores the offerwall API option and builds the `animate` action, and both are used later.
 * `enable` therefore depends on the stored option, and `resetAnimations` depends on `animate`.
 * `enable` and `disable` form a pair: `enable` opens a subscription for an app-abandoned analytics
 * event and reports the screen opening. `disable` closes that subscription and records the first
 * home exit. Back presses never close the app from here.
 */
using System;
using Assets.Code.Init;
using Assets.Code.Models;
using Assets.Code.Screens.Dialog;
using Assets.Code.UI;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.drasator;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.logging.analytics;
using com.beltelor.LORVARELGame.nazara;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using JetBrains.Annotations;
using LORVAREL.UnityUI;
using UnityEngine;

namespace Assets.Code.Screens {
  public class StartScreen : Screen {
    public UIClickForwarder start;

    [SerializeField, NotNull] GameObject playButton;
    [SerializeField, NotNull] GameObject banner;
    [SerializeField, NotNull] GameObject kidsRace;
    [SerializeField, NotNull] GameObject tire;
    [SerializeField, NotNull] GameObject vootTv;
    [SerializeField, NotNull] GameObject particleSystem;
    [SerializeField, NotNull] UnityEngine.UI.Image logo;
    [SerializeField, NotNull] UnityEngine.UI.Image ggLogo;
    [SerializeField, NotNull] UIClickForwarder offerwallButton;

    /// <summary>
    /// Starts as an empty subscription, so `disable` can unsubscribe safely even if no real
    /// subscription was made.
    /// </summary>
    ISubscription abandonedSubscription = Subscription.empty;
    Option<INazaraApi> nazaraApiOpt;
    /// <summary>
    /// Holds the entrance animation built in `init`; `resetAnimations` needs `init` to have run
    /// first.
    /// </summary>
    Action animate = null;

    public void init(
      Option<RateUs> rateUs, Future<LORVARELConfig> lorvarelConfig, Option<LogoUIBinding> logoUiPrefab, Sprite playIcon,
      Future<Texture2D> mainLogoTextureReplacement, Option<INazaraApi> nazaraApiOpt, GameCoinsModel coinsModel
    ) {
      this.nazaraApiOpt = nazaraApiOpt;
      // Everything in this loop is wired only when an offerwall API is present.
      foreach (var nazaraApi in nazaraApiOpt) {
        nazaraApi.onOfferwallResult.subscribe(gameObject, result => {
          // An error always gives a message. A success gives one only when the amount is above
          // zero: 0 coins shows nothing, and 50 coins shows the congratulation text with 50.
          foreach (var response in 
            result.value.fold(
              err => string.Format("Fyber error:\n{0}", err).some(),
              coins =>
                (coins.amount > 0).opt(string.Format("Congratulations!\nYou received {0} coins for completing offer.",
                  coins.amount))
            )) {
            dialogFactory.createShortInfo(response, "Close", ModalDialog.ButtonColor.ORANGE, 300f);
          }
          // Only the success side adds coins, so errors leave the balance unchanged.
          foreach(var coins in result.value.rightValue) {
            coinsModel.coins += coins.amount;
          }
        });
        offerwallButton.onClick.subscribe(gameObject, _ => {
          // Availability is checked at click time; when the offerwall is unavailable the click
          // does nothing.
          if (nazaraApi.isOfferwallAvailable())
            nazaraApi.showOfferWall();
        });
      }

      // The alternate logo stays hidden until the replacement texture future completes. When it
      // does, the original logo is disabled and the alternate one shows the new texture.
      ggLogo.gameObject.SetActive(false);
      mainLogoTextureReplacement.onComplete(texture => {
        logo.enabled = false;
        ggLogo.gameObject.SetActive(true);
        ggLogo.replaceSpriteTexture(texture);
      });
      
      // The object is hidden here, but its click handler stays attached in case it is shown later.
      vootTv.SetActive(false);
      vootTv.uiClick().subscribe(gameObject, _ => {
        VootView.show(analytics);
      });
      
      // Waits one frame before starting the tweens. `From()` animates each element from the offset
      // to its current position over one second, staggered in time. The banner rises from 1000
      // below after 0.2s and the play button after 0.5s. The kids race, tire and particle objects
      // come in from 1700 to the left after 0.7s.
      animate = () => ASync.NextFrame(() => {
        banner.transform.DOLocalMoveY(-1000, 1).From().SetDelay(0.2f).SetEase(Ease.InSine);
        playButton.transform.DOLocalMoveY(-1000, 1).From().SetDelay(0.5f).SetEase(Ease.InSine);
        kidsRace.transform.DOLocalMoveX(-1700, 1).From().SetDelay(0.7f).SetEase(Ease.InSine);
        tire.transform.DOLocalMoveX(-1700, 1).From().SetDelay(0.7f).SetEase(Ease.InSine);
        particleSystem.transform.DOLocalMoveX(-1700, 1).From().SetDelay(0.7f).SetEase(Ease.InSine);
      });
      animate();
    }

    /// <summary>
    /// Opens the link first, then reports the click to analytics.
    /// </summary>
    static void openUrl(string url, LORVARELAnalytics analytics) {
      Application.OpenURL(url);
      analytics.report(new AE_LinkClicked(url));
    }

    public void resetAnimations() {
      animate();
    }
    
    public override void enable(IScreenChangeIntent intent) {
      base.enable(intent);
      // Button visibility is recomputed on every enable and is false when there is no offerwall
      // API.
      offerwallButton.gameObject.SetActive(nazaraApiOpt.fold(false, a => a.isOfferwallAvailable()));
      analytics.report(new AE_DrasatorHomeScreen(DrasatorPrefs.instance, AE_DrasatorHomeScreen.Action.Opened));
      // The abandoned-app report is active only while the screen is enabled, because `disable`
      // unsubscribes it.
      abandonedSubscription =
        DrasatorAnalytics.onAppAbandoned.subscribe(gameObject, _ =>
          analytics.report(new AE_DrasatorHomeScreen(DrasatorPrefs.instance, AE_DrasatorHomeScreen.Action.AppAbandoned)));
    }
 
    public override void disable() {
      base.disable();
      // Records a home-screen exit each time this screen is disabled.
      DrasatorPrefs.instance.firstHomeExited();
      abandonedSubscription.unsubscribe();
    }

    public override bool handleBack() {
      // Never allow to exit app here - since it shows only when app is started.
      eventStream.push(Events.StartScreenBack.instance);
      return true;
    }
  }
}
