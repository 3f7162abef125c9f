/*
 * Screen for a buy-box panel. init wires the buy and close buttons and hides the panel.
 * showAnimated flies the box in and grows it into place, then reveals its delayed content.
 * hideAnimated shrinks the panel away and pushes a back event. Two static helpers show modal
 * dialogs about lacking coins and return futures that complete with the player's choice.
 */
using Assets.Code.Currency;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.Lib;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using DG.Tweening;
using UnityEngine;

namespace Assets.Code.Screens.Coins {
  public class BuyBoxScreen : Screen {
    public BuySupriseBoxBinding buySupriseBoxBinding;

    /// <summary>
    /// True only while the delayed content is visible, which is after showAnimated's scale tween
    /// finishes and until hideAnimated's shrink completes.
    /// </summary>
    public bool isActive {
      get { return buySupriseBoxBinding.delayStuff.activeSelf; }
    }

    public UIClickForwarder buyBoxButton {
      get { return buySupriseBoxBinding.buyBoxButton; }
    }

    /// <summary>
    /// Call this before showAnimated, because it captures the box transform that serves as the
    /// resting position. It returns this so calls can be chained.
    /// </summary>
    public BuyBoxScreen init(int lotteryBoxPrice) {
      buyBoxButton.onClick.subscribe(gameObject, _ => eventStream.push(ScreenEventBuyBoxClicked.instance));
      buySupriseBoxBinding.boxPriceText.text = lotteryBoxPrice.ToString();
      buySupriseBoxBinding.gameObject.SetActive(false);
      buySupriseBoxBinding.delayStuff.SetActive(false);

      stopAnimationPosition = buySupriseBoxBinding.boxGameObject.transform;
      buySupriseBoxBinding.closeButton.onClick.subscribe(gameObject, _ => hideAnimated());

      return this;
    }

    private Transform stopAnimationPosition;

    public void showAnimated(Transform startAnimationPositionParam) {
      buySupriseBoxBinding.gameObject.SetActive(true);
      // Hides the delayed content again so that it appears only when the scale tween below
      // completes.
      buySupriseBoxBinding.delayStuff.gameObject.SetActive(false);
      buySupriseBoxBinding.boxGameObject.transform.localPosition = stopAnimationPosition.localPosition;
      buySupriseBoxBinding.boxGameObject.transform.localScale = Vector3.one;

      // From() animates from the given start position back to the box's current local position
      // over one second.
      buySupriseBoxBinding.boxGameObject.transform.DOLocalMove(startAnimationPositionParam.localPosition, 1)
        .From();

      // Likewise grows the box from 0.11 of its size to full size in one second.
      buySupriseBoxBinding.boxGameObject.transform.DOScale(Vector3.one * 0.11f, 1)
        .From()
        .OnComplete(() => {
          buySupriseBoxBinding.delayStuff.gameObject.SetActive(true);
        });
    }

    public void hideAnimated() {
      var time = 0.25f;

      buySupriseBoxBinding.transform.DOScale(Vector3.zero, time)
        .OnComplete(() => {
          buySupriseBoxBinding.gameObject.SetActive(false);
          buySupriseBoxBinding.delayStuff.gameObject.SetActive(false);
          // Restores full scale after deactivation so the next showAnimated starts from normal
          // size.
          buySupriseBoxBinding.transform.localScale = Vector3.one;
          eventStream.push(ScreenEventBackClicked.once);
        });
    }

    public static Future<bool> notEnoughCoinsDialog(DialogFactory dialogFactory) {
      Promise<bool> promise;

      var result = Future<bool>.async(out promise);
      var yes = new ModalDialog.ButtonData(
        new ModalDialog.ButtonCommonData("Yes", ModalDialog.ButtonColor.GREEN),
        new ModalDialog.BA_Code(() => { promise.complete(true); })
      );
      // The No action is also passed as the last argument of run, so that path completes the
      // promise with false as well.
      var no = new ModalDialog.BA_Code(() => { promise.complete(false); });
      var btnData2 = new ModalDialog.ButtonData(new ModalDialog.ButtonCommonData("No", ModalDialog.ButtonColor.ORANGE), no);

      ModalDialog.run(
        "Not enough coins.\nDo you want to buy more?",
        new These<ModalDialog.ButtonData, ModalDialog.ButtonData>(yes, btnData2),
        dialogFactory.pool, no
      );

      return result;
    }

    public static Future<bool> notEnoughCoinsInfo(DialogFactory dialogFactory) {
      Promise<bool> promise;

      var result = Future<bool>.async(out promise);
      // The Close button and the last argument of run share one action, so this future only ever
      // completes with true.
      var ok = new ModalDialog.BA_Code(() => { promise.complete(true); });
      var btnData = new ModalDialog.ButtonData(new ModalDialog.ButtonCommonData("Close", ModalDialog.ButtonColor.GREEN), ok);

      ModalDialog.run(
        "Not enough coins.",
        F.thiz<ModalDialog.ButtonData, ModalDialog.ButtonData>(btnData),
        dialogFactory.pool, ok
      );

      return result;
    }
  }
}
