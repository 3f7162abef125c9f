/*
 * Animates the level-finished time and coin counters by stepping integer reactive values one unit
 * at a time toward their targets, and the subscriptions made in init write each change into its
 * Text. refreshTimers zeroes both counters and queues one tween for each. Update advances all
 * queued tweens every frame and drops the ones that have finished. init must run first because it
 * creates the tween list.
 */
using com.tinylabproductions.TLPLib.Components.Interfaces;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using DG.Tweening;
using System;
using System.Collections.Generic;
using com.tinylabproductions.TLPLib.Utilities;
using Assets.Code.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Forwarded {
  public abstract class LevelFinishedScreen : LevelFinishedScreenBase, IMB_Update {
    [SerializeField] protected Text timeText;
    [SerializeField] protected Text coinsText;

    [SerializeField] DOTweenAnimation[] stars;
    [SerializeField] ParticleSystem[] starsParticles;

    [SerializeField] Text[] textsToModify;

    [SerializeField] Image winImage;
    [SerializeField] Image loseImage;

    readonly RxRef<int> timeCurrent = new RxRef<int>(0);
    readonly RxRef<int> scoreCurrent = new RxRef<int>(0);

    protected List<LinearTweenData> numbers;

    protected override void init() {
      base.init();
      numbers = new List<LinearTweenData>();
      timeCurrent.subscribe(gameObject, (v) => timeText.text =$"{v} s");
      scoreCurrent.subscribe(gameObject, (v) => coinsText.text = v.ToString());
    }

    protected void refreshTimers(LevelCompletedData data, int score) {
      numbers.Clear();
      timeCurrent.value = scoreCurrent.value = 0;
      // Time is floored, so 12.7 seconds counts up to 12.
      numbers.Add(new LinearTweenData(timeCurrent, Mathf.FloorToInt(data.time)));
      numbers.Add(new LinearTweenData(scoreCurrent, score));
    }

    protected class LinearTweenData {
      public readonly Duration duration;

      readonly int target;
      readonly float rate;
      readonly RxRef<int> currentValue;
      readonly Option<Action> done;
      private float delta;

      public LinearTweenData(RxRef<int> currentValue, int target, Duration duration, Action done = null) {
        this.currentValue = currentValue;
        this.target = target;
        this.done = F.opt(done);
        this.duration = duration;
        delta = 0;

        // This is the number of seconds per one-unit step: counting from 0 to 40 over 2 seconds
        // gives 0.05 seconds per step.
        rate = duration.seconds / Mathf.Abs((currentValue.value - target));
      }

      public LinearTweenData(RxRef<int> currentValue, int target, Action done = null) : this(currentValue, target, 2.seconds(), done) { }

      /// <summary>
      /// Returns true, after running the optional callback, only when a call finds the value
      /// already at its target. The tween is therefore removed one frame after it arrives.
      /// </summary>
      public bool update() {
        if (currentValue.value == target) {
          foreach (var action in done) action();
          return true;
        }
        delta += Time.deltaTime;
        // A long frame can take several steps, and leftover time carries into the next frame. The
        // inner check ends the loop once the target is reached.
        while (delta > rate) {
          if (currentValue.value == target) return false;
          currentValue.value += Math.Sign(target - currentValue.value);
          delta -= rate;
        }

        return false;
      }
    }

    public virtual void Update() {
      if (numbers.nonEmpty()) numbers.RemoveAll(counter => counter.update());
    }
  }
}
