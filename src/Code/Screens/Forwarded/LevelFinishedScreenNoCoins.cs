/*
 * A level-finished screen that sends the car-select event when home is pressed. After the base
 * refresh it refreshes timers with the level's coins. On a win it waits starAnimationsDuration
 * seconds, one by default, before showing the interstitial and buttons, so the star animation
 * plays first; on a loss it shows them at once.
 */
using System;
using static Assets.Code.Car;
using Assets.Code.Currency;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens.Forwarded {
  public class LevelFinishedScreenNoCoins : LevelFinishedScreen {
    [SerializeField] protected float starAnimationsDuration = 1f;

    protected override ScreenEvent onHomeClicked =>
      ScreenEventCarSelectClicked.instance;

    public override void refresh(
      LevelId levelId, LevelCompletedData data,
      Option<AdvancedLevelResult> advancedResult,
      Option<Tpl<GameCoinsModel, GameCoinsView>> gameCoinsTpl,
      Option<uint> nextWorldUnlocked, Action<bool, bool> onExit
    ) {
      base.refresh(
        levelId, data, advancedResult, gameCoinsTpl, nextWorldUnlocked, onExit
      );
      refreshTimers(data, data.coins);

      if (data.won) ASync
        .WithDelay(starAnimationsDuration, showInterstitialAndButtons);
      else showInterstitialAndButtons();
    }
  }
}
