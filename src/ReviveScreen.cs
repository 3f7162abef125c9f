/*
 * Revive prompt where the player pays coins, watches a rewarded ad or cancels; each choice is
 * pushed as an event on the screen's event stream. The coin price rises with each coin revive
 * until refresh resets the counters and the watched-ad flag. Ad requests go out through
 * showIncentivized as promises that a subscriber completes. The animating flag blocks further
 * presses while a button's tween plays.
 */
using System;
using System.Linq;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Components.Interfaces;
using com.tinylabproductions.TLPLib.Components.UI;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Reactive;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Screen = Assets.Code.Screens.Screen;

public class ReviveScreen : Screen, IMB_OnEnable {
    readonly Subject<Act<bool>> _notEnoughCoins = new Subject<Act<bool>>();
    public IObservable<Act<bool>> notEnoughCoins => _notEnoughCoins;

    #pragma warning disable 169,649
    [SerializeField] private UIClickForwarder reviveButton, cancelButton, watchAdButton;
    #pragma warning restore 169,649

    /// <summary>
    /// Indexed by coin revives so far: none costs 48, five cost 1800 for the next.
    /// </summary>
    private static readonly int[] revivePrices = { 48, 96, 192, 408, 840, 1800 };

    [SerializeField] private Text priceText;

    public int revivedForCoinsCount { get; private set; }
    public int revivedForAdCount { get; private set; }
    public int spentOnRevives { get; private set; }

    /// <summary>
    /// From the seventh coin revive on, the index is past the table and the price falls back to
    /// 1500.
    /// </summary>
    private int revivePrice =>
        revivePrices.get(revivedForCoinsCount).getOrElse(1500);

    /// <summary>
    /// A subscriber completes the promise with None when no ad can be shown, or with Some future
    /// that yields whether the ad succeeded.
    /// </summary>
    protected Subject<Promise<Option<Future<bool>>>> _showIncentivized =
        new Subject<Promise<Option<Future<bool>>>>();
    public IObservable<Promise<Option<Future<bool>>>> showIncentivized =>
        _showIncentivized;
    readonly RxRef<bool> videoWatched = new RxRef<bool>(false);

    private Future<Option<Future<bool>>> showIncentivizedAd() =>
        Future.async<Option<Future<bool>>>(p => _showIncentivized.push(p));

    public void init(GameCoinsModel gameCoinsModel) {
        // Set here and again on enable, since the price grows with each coin revive.
        priceText.text = revivePrice.ToString();
        cancelButton.onClick.subscribe(gameObject, _ => {
            if (animating) return;
            eventStream.push(ScreenEventCancelRevive.instance);
        });
        // Active when an ad was already watched or none is available; while an unwatched ad is on
        // offer only the ad button shows.
        videoWatched.zip(gameCoinsModel.incentivizedAdAvailable)
            .subscribe(gameObject,
                tpl => reviveButton.gameObject.SetActive(tpl._1 || !tpl._2));

        reviveButton.onClick.subscribe(gameObject, _ => {
            if (animating) return;
            animating = true;
            jelloButtonTween(reviveButton.transform).OnComplete(() => {
                animating = false;
                // Affordability is checked after the tween ends, against the coin count at that
                // moment.
                var canBuyForCoins = gameCoinsModel.coins >= revivePrice;
                if (canBuyForCoins) {
                    // The event is pushed before coins and counters change, so its handlers see
                    // the pre-revive values.
                    eventStream.push(new ScreenEventRevive(
                        ScreenEventRevive.ReviveType.COINS
                    ));
                    gameCoinsModel.coins -= revivePrice;  
                    spentOnRevives += revivePrice;
                    revivedForCoinsCount++;
                }
                else eventStream.push(ScreenEventNeedMoreCoins.instance);
            });
        });

        gameCoinsModel.incentivizedAdAvailable.subscribe(gameObject, available =>
            watchAdButton.gameObject.SetActive(available)
        );

        watchAdButton.onClick.subscribe(gameObject, _ => {
            if (animating) return;
            animating = true;
            jelloButtonTween(watchAdButton.transform).OnComplete(() => {
                animating = false;
                // Two steps: the outer future says whether an ad could be shown, the inner one
                // whether it succeeded; only success revives.
                var future = showIncentivizedAd();
                future.onComplete(result => {
                    if (result.isSome) {
                        var incentivized = result.get;
                        incentivized.onComplete(success => {
                            if (success) {
                                videoWatched.value = true;
                                revivedForAdCount++;

                                eventStream.push(
                                    new ScreenEventRevive(
                                        ScreenEventRevive.ReviveType.AD
                                    )
                                );
                            }
                        });
                    }
                });
            });
        });
    }

    // Built-in sequences don't work with Time.timeScale = 0;
    public static Sequence jelloButtonTween(Transform t) {
        return DOTween.Sequence()
            .Append(t.DOScale(new Vector3(1.2f, 0.8f, 1f), 0.2f))
            .Append(t.DOScale(new Vector3(0.8f, 1.2f, 1f), 0.2f))
            .Append(t.DOScale(Vector3.one, 0.2f))
            .SetUpdate(true);
    }

    /// <summary>
    /// Starts a new session: prices return to 48 and the revive button hides again while an ad is
    /// available.
    /// </summary>
    public void refresh() {
        videoWatched.value = false;
        revivedForCoinsCount = 0;
        revivedForAdCount = 0;
        spentOnRevives = 0;
    }

    /// <summary>
    /// Back behaves like cancel but skips the animating guard.
    /// </summary>
    public override bool handleBack() {
        eventStream.push(ScreenEventCancelRevive.instance);
        return true;
    }

    bool animating = false;

    /// <summary>
    /// Resets scales and the flag so a screen disabled mid-tween does not reopen with a squashed
    /// button or blocked presses.
    /// </summary>
    public void OnEnable() {
        priceText.text = revivePrice.ToString();
        reviveButton.transform.localScale = watchAdButton.transform.localScale = Vector3.one;
        animating = false;
    }
}
