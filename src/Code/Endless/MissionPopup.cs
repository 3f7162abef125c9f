/*
 * Drives a popup that shows a mission description, a completed or failed title, and, in the
 * summary view, a reward button that pays out once. show plays the popup tween and by default
 * schedules hide two seconds later. hide disposes the reward-button subscription and plays the
 * tween backwards. The summary view does not auto-hide and also publishes reward presses on
 * rewardTap. initInfo sets the text and hides the popup and button, so it is meant to run before
 * each showing.
 */
using System;
using Assets.Code.Screens.Coins;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.dispose;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using com.tinylabproductions.TLPLib.Reactive;
using Random = UnityEngine.Random;

namespace Assets.Code.Endless {
  public class MissionPopup : MonoBehaviour {
    [SerializeField]
    private DOTweenAnimation popupAnimation;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Text descriptionTextIngame;
    [SerializeField]
    private GameObject completedGO;
    [SerializeField]
    private GameObject failedGO;

    [SerializeField]
    private GameObject coinParent;
    [SerializeField]
    private UIClickForwarder rewardButton;
    [SerializeField]
    private DOTweenAnimation rewardButtonAnim;
    [SerializeField]
    private CoinPool coinPool;
    [SerializeField]
    private ParticleSystem flashParticles;

    /// <summary>
    /// Gets REWARD pushed on the first accepted reward press.
    /// </summary>
    private readonly Subject<AE_RaceEndTap.ButtonTap> _rewardTap = new Subject<AE_RaceEndTap.ButtonTap>();
    public IObservable<AE_RaceEndTap.ButtonTap> rewardTap => _rewardTap;
    
    public void initInfo(string description, uint reward) {
      // Drops the button callback from an earlier summary, so it cannot fire for the new mission.
      clickSub.Dispose();
      descriptionText.text = description;
      descriptionTextIngame.text = description;
      popupAnimation.gameObject.SetActive(false);
      rewardButton.gameObject.SetActive(false);
    }

    public void showMission() {
      setTextboxes(true);
      completedGO.SetActive(false);
      failedGO.SetActive(false);
      // The mission intro closes itself after two seconds.
      show(true);
    }

    public void showCompleteOrFailed(bool completed) {
      setTextboxes(false);
      showCompleteTitle(completed);
      show(true);
    }

    /// <summary>
    /// Reset to NotTaken by each summary; after the first press it blocks further payouts.
    /// </summary>
    private RewardState rewardState = RewardState.NotTaken;
    private float coinTransferDuration = 4;
    private int coinTransferAmount = 15;
    /// <summary>
    /// Starts as an empty disposable, so initInfo and hide can dispose it before any summary has
    /// subscribed.
    /// </summary>
    private IDisposable clickSub = F.emptyDisposable;
    
    /// <summary>
    /// Shows the completed mission summary with a reward button.
    /// Pressing the button once adds the coins and draws them flying to the target;
    /// after <see cref="coinTransferDuration"/> seconds the reward button animates away.
    /// </summary>
    /// <param name="coinTargetPos">Transition target position of coins</param>
    /// <param name="onRewardButtonPressed">Add coins</param>
    public void showCompleteSummary(Vector3 coinTargetPos, Action onRewardButtonPressed) {
      // false keeps the summary open until hide is called.
      show(false);
      setTextboxes(false);
      showCompleteTitle(true);
      rewardState = RewardState.NotTaken;

      rewardButtonAnim.DORestart();
      rewardButton.gameObject.SetActive(true);
      // The subscription is kept in clickSub, which hide and initInfo dispose.
      clickSub = rewardButton.onClick.subscribe(NoOpDisposableTracker.instance, _ => {
        if (rewardState == RewardState.Taken) return;
        _rewardTap.push(AE_RaceEndTap.ButtonTap.REWARD);
        onRewardButtonPressed();
        rewardState = RewardState.Taken;
        // Fifteen coins fly over four seconds; the target is read through a function.
        CoinTransferAnimation.spawnNewCoins(coinTransferAmount, coinTransferDuration.second(),
          coinParent.transform, coinPool.pool, () => coinTargetPos);
        // The button animates away once the coins have had the full transfer time.
        ASync.WithDelay(coinTransferDuration, () => rewardButtonAnim.DOPlayBackwards());
        flashParticles.Play();
      });
    }


    private void show(bool closeWithDelay = true) {
      popupAnimation.gameObject.SetActive(true);
      popupAnimation.DORestart();
      popupAnimation.DOPlay();
      // The delay is two seconds.
      if (closeWithDelay) ASync.WithDelay(2, hide);
    }

    public void hide() {
      clickSub.Dispose();
      popupAnimation.DOPlayBackwards();
    }

    /// <summary>
    /// Exactly one of the two titles is visible.
    /// </summary>
    public void showCompleteTitle(bool complete) {
      completedGO.SetActive(complete);
      failedGO.SetActive(!complete);
    }

    /// <summary>
    /// true shows the in-game text box, and false shows the popup's own text box.
    /// </summary>
    public void setTextboxes(bool inGame) {
      descriptionText.gameObject.SetActive(!inGame);
      descriptionTextIngame.gameObject.SetActive(inGame);
    }

    private enum RewardState {
      NotTaken, Taken
    }
  }
}
