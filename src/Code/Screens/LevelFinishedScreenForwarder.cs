/*
 * Forwards the level-finished screen that the world's binding supplies, republishing its
 * interstitial, incentivized-ad and button-tap events on its own subjects. Listeners subscribe
 * once here and need not follow each screen instance. initScreen wires the current screen's
 * events, and refresh passes the level results on to that screen.
 */
using Assets.Code.Models;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens {
  using L = Forwarded.LevelFinishedScreenBase;

  public class LevelFinishedScreenForwarder : ScreenForwarder<Forwarded.LevelFinishedScreenBase> {
    // Interstitial has to be invoked from raceEndModel and not inside race end in order
    // to ensure there's no validation issues.
    public IObservable<Unit> showInterstitial => _showInterstitial;

    protected Subject<Unit> _showInterstitial = new Subject<Unit>();

    public readonly Subject<AE_RaceEndTap.ButtonTap> _buttonTapped = new Subject<AE_RaceEndTap.ButtonTap>();
    /// <summary>
    /// Each emission carries a promise through which the receiver answers with an optional future.
    /// </summary>
    protected Subject<Promise<Option<Future<bool>>>> _showIncentivized = new Subject<Promise<Option<Future<bool>>>>();
    public IObservable<AE_RaceEndTap.ButtonTap> buttonTapped => _buttonTapped;
    public IObservable<Promise<Option<Future<bool>>>> showIncentivized => _showIncentivized;

    /// <summary>
    /// The finish screen is not recorded in screen history.
    /// </summary>
    public override bool recordInHistory => false;

    protected override L getScreen(WorldModel world) => world.binding.finishScreenPrefab;

    protected override string screenName => "Level Finished";

    /// <summary>
    /// Screen streams are tied to the screen's game object, so forwarding ends with it; button taps
    /// come only from the Drasator variant, and other screens get an empty subscription.
    /// </summary>
    protected override ISubscription initScreen() {
      currentScreen.showInterstitial.subscribe(currentScreen.gameObject, _showInterstitial.push);
      currentScreen.showIncentivized.subscribe(currentScreen.gameObject, _showIncentivized.push);
      return currentScreen is Forwarded.LevelFinishedScreenDrasator d ? forwardButtonTaps(d) : Subscription.empty;
    }

    public LevelFinishedScreenForwarder() {
    }

    public void refresh(
      LevelId levelId,
      LevelCompletedData data,
      Option<AdvancedLevelResult> advancedResult,
      Option<System.Tpl<GameCoinsModel, Currency.GameCoinsView>> gameCoinsTpl,
      Option<uint> nextWorldUnlocked,
      System.Action<bool, bool> onExit
    ) {
      currentScreen.refresh(levelId, data, advancedResult, gameCoinsTpl, nextWorldUnlocked, onExit);
    }

    /// <summary>
    /// Uses a no-op tracker, so this forwarding lasts until the returned subscription is disposed.
    /// </summary>
    private ISubscription forwardButtonTaps(Forwarded.LevelFinishedScreenDrasator finish) =>
      finish.buttonTapped.subscribe(
        com.tinylabproductions.TLPLib.dispose.NoOpDisposableTracker.instance,
        b => _buttonTapped.push(b)
      );
  }
}
