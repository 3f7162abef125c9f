/*
 * Serves as the base for end-of-level screens: it wires the restart, next and home buttons and the
 * R key into screen events and analytics, and controls when those buttons appear. refresh
 * activates the won or lost object and hides every button. A subclass later calls
 * showInterstitialAndButtons, which pushes an interstitial request to subscribers of
 * showInterstitial and then pops the buttons in one after another. Incentivized ads are requested
 * by pushing a promise through showIncentivized for a subscriber to complete.
 */
using System;
using AdvancedInspector;
using Assets.Code.Async.AsyncEvents;
using Assets.Code.Currency;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Components.animations;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using static com.tinylabproductions.TLPLib.Functional.F;

namespace Assets.Code.Screens.Forwarded {
  public abstract class LevelFinishedScreenBase : ForwardedScreen
  {
    [SerializeField, FormerlySerializedAs("restart")] protected UIClickForwarder restartOnWin;
    [SerializeField, FormerlySerializedAs("restart2")] protected UIClickForwarder restartOnLose;
    [SerializeField, FormerlySerializedAs("home")] protected UIClickForwarder homeOnWin;
    [SerializeField, FormerlySerializedAs("home2")] protected UIClickForwarder homeOnLose;
    [SerializeField] protected UIClickForwarder next;

    /// <summary>
    /// Optional pulsing effects; opt turns a missing inspector reference into None, so the loops
    /// below skip it.
    /// </summary>
    [Group("Optional"), SerializeField] private SinusoidScale _playButtonSinScale;
    private Option<SinusoidScale> playButtonSinScale { get { return opt(_playButtonSinScale); } }

    [Group("Optional"), SerializeField] private SinusoidScale _restart2ButtonSinScale;
    private Option<SinusoidScale> restart2ButtonSinScale { get { return opt(_restart2ButtonSinScale); } }

    [SerializeField] private GameObject wonGO;
    [SerializeField] private GameObject lostGO;

    /// <summary>
    /// Emits a unit value each time an interstitial should be shown; the screen does not show ads
    /// itself.
    /// </summary>
    protected Subject<Unit> _showInterstitial = new Subject<Unit>();
    public IObservable<Unit> showInterstitial { get { return _showInterstitial; } }

    /// <summary>
    /// Each pushed promise is for a subscriber to complete, with None or with Some future of a
    /// bool.
    /// </summary>
    protected Subject<Promise<Option<Future<bool>>>> _showIncentivized = new Subject<Promise<Option<Future<bool>>>>();
    public IObservable<Promise<Option<Future<bool>>>> showIncentivized { get { return _showIncentivized; } }

    /// <summary>
    /// Seconds per button in the pop-in chains of setButtonsActive.
    /// </summary>
    protected float buttonAnimInDuration = 0.25f;
    protected abstract ScreenEvent onHomeClicked { get; }

    protected override void init() {
      base.init();

      // Polled on every frame, but it only counts while this screen is active in the hierarchy, so
      // pressing R elsewhere does not restart.
      var keyIsDown_R = Observable.everyFrame.filter(_ => gameObject.activeInHierarchy && Input.GetKeyDown(KeyCode.R));

      // Both restart buttons and the R key end in the same restart event; only restartOnWin is
      // also reported to analytics, below.
      restartOnWin.onClick
        .joinDiscard(restartOnLose.onClick)
        .joinDiscard(keyIsDown_R)
        .subscribe(gameObject, _ => eventStream.push(ScreenEventRestartClicked.instance));
      next.onClick.subscribe(gameObject, _ => {
        analytics.report(AE_FirstRace.Action.ClearedNext);
        eventStream.push(ScreenEventNextLevelClicked.instance);
      });
      // Home pushes whatever event the subclass returns from onHomeClicked; analytics are reported
      // only for the win-side home button.
      homeOnWin.onClick.join(homeOnLose.onClick).subscribe(gameObject, _ => eventStream.push(onHomeClicked));
      homeOnWin.onClick.subscribe(gameObject, _ => analytics.report(AE_FirstRace.Action.ClearedHome));
      restartOnWin.onClick.subscribe(gameObject, _ => analytics.report(AE_FirstRace.Action.ClearedRetry));
    }

    public virtual void refresh(
      LevelId levelId, LevelCompletedData data,
      Option<AdvancedLevelResult> advancedResult, Option<Tpl<GameCoinsModel, GameCoinsView>> gameCoinsTpl,
      Option<uint> nextWorldUnlocked, Action<bool, bool> onExit
    ) {
      wonGO.SetActive(data.won);
      lostGO.SetActive(!data.won);
      // The buttons stay hidden until showButtons runs; on a win the advanced screen delays that
      // until its stars finish.
      setButtonsActive(false);
    }

    protected void showInterstitialAndButtons() {
      showInterstitialAd();
      showButtons();
    }

    protected void showInterstitialAd() => _showInterstitial.push(F.unit);

    protected void showButtons() {
      // Unity's overloaded equality treats a destroyed object as equal to null, so a delayed call
      // that arrives after this screen is destroyed does nothing.
      if (Equals(null)) return;
      setButtonsActive(true);
    }

    /// <summary>
    /// The promise is pushed synchronously to subscribers; the returned future completes only when
    /// one of them completes it.
    /// </summary>
    protected Future<Option<Future<bool>>> showIncentivizedAd() =>
      Future.a<Option<Future<bool>>>(p => _showIncentivized.push(p));

    private void setButtonsActive(bool active) {
      homeOnWin.gameObject.SetActive(active);
      homeOnLose.gameObject.SetActive(active);
      restartOnWin.gameObject.SetActive(active);
      restartOnLose.gameObject.SetActive(active);
      next.gameObject.SetActive(active);
      // Pulsing stays off while the buttons are hidden or popping in, and turns back on only when
      // a chain finishes.
      foreach (var sinScale in playButtonSinScale)
        sinScale.enabled = false;
      foreach (var sinScale in restart2ButtonSinScale)
        sinScale.enabled = false;

      if (active) {
        // Starting each button at zero scale lets it grow to full size in its turn.
        homeOnWin.transform.localScale = Vector3.zero;
        homeOnLose.transform.localScale = Vector3.zero;
        restartOnWin.transform.localScale = Vector3.zero;
        restartOnLose.transform.localScale = Vector3.zero;
        next.transform.localScale = Vector3.zero;

        // Win chain: home, then restart, then next, at 0.25 s each, so the play-button pulse
        // starts after 0.75 s; next uses the default ease.
        homeOnWin.transform.DOScale(Vector3.one, buttonAnimInDuration).SetEase(Ease.InOutElastic).Play()
          .OnComplete(() => restartOnWin.transform.DOScale(Vector3.one, buttonAnimInDuration).SetEase(Ease.InOutElastic).Play()
          .OnComplete(() => next.transform.DOScale(Vector3.one, buttonAnimInDuration).Play()
                            .OnComplete(() => {
                              foreach (var sinScale in playButtonSinScale) sinScale.enabled = true;
                            })));

        // The lose chain runs at the same time: home, then restart, with the restart pulse
        // starting after 0.5 s.
        homeOnLose.transform.DOScale(Vector3.one, buttonAnimInDuration).SetEase(Ease.InOutElastic).Play()
          .OnComplete(() => restartOnLose.transform.DOScale(Vector3.one, buttonAnimInDuration).SetEase(Ease.InOutElastic).Play()
            .OnComplete(() => {
              foreach (var sinScale in restart2ButtonSinScale) sinScale.enabled = true;
            }));
      }
    }
  }
}
