using System;
using Assets.Code.Currency;
using Assets.Code.Endless;
using Assets.Code.Models;
using Assets.Code.Screens.Events;

namespace Assets.Code.Screens.Forwarded {
  using Tap = AE_RaceEndTap.ButtonTap;

  /// <summary>
  /// The race result of the Drasator worlds: time and the score (coins; the distance in endless)
  /// count up, the buttons come in at once, and every button tap is also reported as buttonTapped.
  /// It has no watch-video icon, so the race's onExit (its race-end report) runs at once.
  /// </summary>
  public class LevelFinishedScreenDrasator : LevelFinishedScreen {
    protected override ScreenEvent onHomeClicked => ScreenEventHomeClicked.instance;

    public IObservable<Tap> buttonTapped => new[] {
      tap(homeOnWin, Tap.HOME), tap(homeOnLose, Tap.HOME), tap(restartOnWin, Tap.RETRY),
      tap(restartOnLose, Tap.RETRY), tap(next, Tap.NEXT)
    }.joinAll();

    static IObservable<Tap> tap(UIClickForwarder button, Tap t) => button.onClick.map(_ => t);

    public override void refresh(
      LevelId levelId, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult,
      Option<Tpl<GameCoinsModel, GameCoinsView>> gameCoinsTpl, Option<uint> nextWorldUnlocked, Action<bool, bool> onExit
    ) {
      base.refresh(levelId, data, advancedResult, gameCoinsTpl, nextWorldUnlocked, onExit);
      refreshTimers(data, data.gameMode == EndlessLevel.GameMode.Endless ? (int) data.distance : data.coins);
      showInterstitialAndButtons();
      onExit(false, false);
    }
  }
}
