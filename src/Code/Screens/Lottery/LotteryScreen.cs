/*
 * Runs a box lottery: Awake clones one box per target and wires its click handlers, and play fills
 * up to three boxes with distinct locked cars from the selected world. The first box clicked costs
 * the box price, permanently unlocks its car, and starts a wave that opens the other active boxes
 * one by one, 1.5 seconds apart. After the wave a confirm button appears. Each revealed car button
 * can buy its car for the additional price. Pressing the confirm button plays the box tweens
 * backwards and then asks to return to the play screen. Box i always shows randomCars[i].
 */
using Assets.Code.Configuration.CoinsSettings;
using Assets.Code.Currency;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using com.tinylabproductions.TLPLib.Components.Interfaces;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Logger;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using com.tinylabproductions.TLPLib.Components;
using UnityEngine;

namespace Assets.Code.Screens.Lottery {
  /// <summary>
  /// Holds the scene references for one box. opened marks whether this box has already been
  /// revealed in the current round.
  /// </summary>
  public class LotteryBoxBinding : MonoBehaviour {
    public DOTweenAnimation boxDoTween;
    public DOTweenAnimation boxShake;
    public ParticleSystem openingFlash;
    public ParticleSystem openingFlashBang;
    public Transform spinningShine;
    public ParticleSystem glitter;
    public GameObject box;
    public CarButtonLottery carButton;

    public bool opened;
  }

  public class LotteryScreen : Screen, IMB_Update, IMB_Awake {
    public LotteryBoxBinding prefab;
    public Transform[] targets;
    public UIClickForwarder greatButton;

    readonly List<LotteryBoxBinding> boxes = new List<LotteryBoxBinding>();
    readonly List<CarsSkinModel> randomCars = new List<CarsSkinModel>();

    GameCoinsModel gameCoins;
    GameCoinsView gameCoinsView;
    Lottery lotteryCfg;

    /// <summary>
    /// Set once the paid first box has been clicked. Delayed reveals and the wave check it and do
    /// nothing while it is false, and play resets it to false.
    /// </summary>
    bool opened;
    /// <summary>
    /// Guards against handling the confirm button more than once per round.
    /// </summary>
    bool greatPressed;

    public bool boxesOpened { get { return opened; } }

    public LotteryScreen init(GameCoinsModel gameCoins, GameCoinsView gameCoinsView, Lottery lotteryCfg) {
      this.gameCoins = gameCoins;
      this.gameCoinsView = gameCoinsView;
      this.lotteryCfg = lotteryCfg;
      return this;
    }

    public void Update() {
      foreach (var lotteryBoxBinding in boxes) {
        // Turns each shine 15 degrees per second about the z axis.
        lotteryBoxBinding.spinningShine.Rotate(new Vector3(0f, 0f, 1f), Time.deltaTime * 15f);
      }
    }

    public void play() {
      opened = false;
      greatPressed = false;
      greatButton.gameObject.SetActive(opened);

      if (selectedWorld == null) return;
      // With five locked cars, three are chosen without repeats because each pick is removed from
      // carsLocked. With two locked cars, only the first two boxes are prepared and the third is
      // hidden.
      var carsLocked = selectedWorld.value.carsSkinModels.Where(car => !car.isUnlocked.value).ToList();
      randomCars.Clear();
      var loopCount = System.Math.Min(carsLocked.Count, 3);
      for (var i = 0; i < loopCount; i++) {
        var carSkinModel = carsLocked[Random.Range(0, carsLocked.Count)];
        randomCars.Add(carSkinModel);
        carsLocked.Remove(carSkinModel);
      }

      // Indexes boxes 0 to 2 directly, so at least three targets are needed.
      for (var i = 0; i < loopCount; i++) {
        prepareBox(boxes[i]);
      }

      for (var i = loopCount; i < 3; i++) {
        boxes[i].gameObject.SetActive(false);
      }
    }

    static void prepareBox(LotteryBoxBinding lotteryBoxBinding) {
      // A box hidden in an earlier round with fewer cars shows again.
      lotteryBoxBinding.gameObject.SetActive(true);
      lotteryBoxBinding.opened = false;
      lotteryBoxBinding.openingFlash.gameObject.SetActive(false);
      lotteryBoxBinding.openingFlashBang.gameObject.SetActive(false);
      lotteryBoxBinding.carButton.gameObject.SetActive(false);
      lotteryBoxBinding.box.SetActive(true);
      lotteryBoxBinding.glitter.Play();

      lotteryBoxBinding.boxDoTween.gameObject.transform.localScale = Vector3.one;
      lotteryBoxBinding.boxDoTween.CreateTween();
      lotteryBoxBinding.boxDoTween.DORestart();

      // Waits a random delay of 0.25 to 2 seconds so that the boxes begin shaking at different
      // times.
      ASync.WithDelay(Random.Range(0.25f, 2f), () => {
        lotteryBoxBinding.boxShake.CreateTween();
        lotteryBoxBinding.boxShake.DORestart();
      });
    }

    void openBox(LotteryBoxBinding subLotteryBoxBinding, CarsSkinModel carToshow, bool fireworks) {
      subLotteryBoxBinding.opened = true;
      if (fireworks) {
        subLotteryBoxBinding.openingFlashBang.gameObject.SetActive(true);
        subLotteryBoxBinding.openingFlashBang.Play();
      }

      subLotteryBoxBinding.openingFlash.gameObject.SetActive(true);
      subLotteryBoxBinding.openingFlash.Play();
      // The reveal waits 0.25 seconds to follow the flash, and it is skipped if opened is false by
      // then.
      ASync.WithDelay(0.25f, () => {
        if (!opened) return;
        subLotteryBoxBinding.box.SetActive(false);
        subLotteryBoxBinding.carButton.setModel(carToshow, lotteryCfg.additionalCarPrice);
        subLotteryBoxBinding.carButton.gameObject.SetActive(true);
      });
    }

    void openInWave() {
      if (!opened) return;
      // Takes the first active box that is not yet opened, so boxes the player has already opened
      // by hand are skipped.
      var boxToOpen = boxes.FirstOrDefault(box => !box.opened && box.gameObject.activeSelf);
      if (boxToOpen != null) {
        var indexOf = boxes.IndexOf(boxToOpen);
        if (indexOf >= 0 && indexOf < randomCars.Count) {
          openBox(boxToOpen, randomCars[indexOf], false);
          // Reschedules itself, opening one box every 1.5 seconds until none remain.
          ASync.WithDelay(1.5f, openInWave);
        } else {
          Log.d.error($"LotteryScreen bad index: [{indexOf}], {nameof(randomCars)}.Count == [{randomCars.Count}]");
        }
      } else {
        // Once every active box is open, shows the confirm button and animates its scale up from
        // zero.
        greatButton.gameObject.SetActive(opened);
        greatButton.transform.localScale = Vector3.one;
        greatButton.transform.DOScale(Vector3.zero, 0.25f).From();
      }
    }

    public void Awake() {
      for (var i = 0; i < targets.Length; i++) {
        boxes.Add(prefab.clone(null, null, targets[i]));

        var lotteryBoxBinding = boxes[i];
        // Copied on each iteration because the lambdas below would otherwise all see the final
        // value of the shared loop variable i.
        var carToUnlock = i;
        lotteryBoxBinding.gameObject.uiClick().subscribe(gameObject, a => {
          if (lotteryBoxBinding.opened) return;

          // The first click of a round pays for the box and unlocks its car. opened is set after
          // openBox, which is still before that box's 0.25-second reveal check runs.
          if (!opened) {
            gameCoins.coins -= lotteryCfg.boxPrice;
            randomCars[carToUnlock].unlockPermanently();
            gameCoinsView.gameObject.SetActive(true);

            openBox(lotteryBoxBinding, randomCars[carToUnlock], true);
            opened = true;
            ASync.WithDelay(1.5f, openInWave);
          } else {
            // Later clicks open boxes for free without unlocking anything; the car button handles
            // buying those cars.
            openBox(lotteryBoxBinding, randomCars[carToUnlock], false);
          }
        });
        
        lotteryBoxBinding.carButton.gameObject.uiClick().subscribe(gameObject, a => {
          // The paid box's car is already unlocked, so its button does nothing.
          if (randomCars[carToUnlock].isUnlocked.value) return;

          if (gameCoins.coins >= lotteryCfg.additionalCarPrice) {
            lotteryBoxBinding.openingFlashBang.gameObject.SetActive(true);
            lotteryBoxBinding.openingFlashBang.Play();
            gameCoins.coins -= lotteryCfg.additionalCarPrice;
            randomCars[carToUnlock].unlockPermanently();
          } else {
            eventStream.push(ScreenEventNeedMoreCoins.instance);
          }
        });
      }

      greatButton.onClick.subscribe(gameObject, a => {
        if (greatPressed) return;
        greatPressed = true;
        var greatButtonTime = 0.25f;
        greatButton.transform.DOScale(Vector3.zero, greatButtonTime).OnComplete(() => {
          greatButton.gameObject.SetActive(false);
          greatButton.transform.localScale = Vector3.one;
          // Waits for the longest box tween, but for at least 1 second because the fold starts at
          // 1. Durations of 0.5 and 0.8 give 1, while a duration of 1.5 gives 1.5.
          var time = boxes.Select(box => box.boxDoTween.duration).Aggregate(1f, Mathf.Max);
          foreach (var lotteryBoxBinding in boxes)
            lotteryBoxBinding.boxDoTween.DOPlayBackwards();
          ASync.WithDelay(time, () => eventStream.push(new ScreenEventBackClicked(ScreenId.play)));
        });
      });
    }
  }
}
