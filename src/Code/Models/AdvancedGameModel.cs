/*
 * Keeps a fuel count and the time of the last refill in player preferences, and regenerates one
 * unit every fuelWait while fuel is below maxFuel. The constructor loads both values, caps stored
 * fuel at maxFuel and starts a coroutine that checks once a second. It also watches fuel changes
 * so that leaving a full tank restarts the regeneration clock. The public currentFuel reports
 * maxFuel while infiniteFuel is true, but the fuel methods still change the stored count
 * underneath.
 */
using System;
using System.Collections;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.dispose;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Models {
  public class AdvancedGameModel {
    const string PREFIX = "advanced|";

    readonly IRxRef<int> _currentFuel;

    public readonly IRxVal<int> currentFuel;

    readonly IRxRef<DateTime> lastReFill;
    public readonly int maxFuel;
    public readonly Duration fuelWait;
    public readonly bool freeRefills;

    public bool rewardFuelOnWin {
      get { return false; }
    }

    public Duration durationToFullyRefill {
      // The unit now regenerating needs leftWaitSeconds, and each other missing unit needs a full
      // fuelWait. For example, maxFuel 5, fuel 2, fuelWait 60 and 20 s left gives (5-2-1)*60+20 =
      // 140 s.
      get { return ((maxFuel - currentFuel.value - 1) * fuelWait.seconds + leftWaitSeconds).seconds(); }
    }

    int leftWaitSeconds {
      // This is the rounded wait minus the elapsed time rounded up, and zero or less means a unit
      // is due. For example, a 60 s wait with 45.2 s elapsed gives 60-46 = 14.
      get { return fuelWait.seconds.roundToInt() - Mathf.CeilToInt((float)(DateTime.Now - lastReFill.value).TotalSeconds); }
    }

    public AdvancedGameModel(Configuration.AdvancedSettings gameConfig, IRxVal<bool> infiniteFuel) {
      maxFuel = gameConfig.maxFuel;
      fuelWait = gameConfig.fuelWait;
      freeRefills = gameConfig.freeRefills;

      // New players default to maxFuel and start full.
      _currentFuel = PrefVal.player.integer(PREFIX + "fuel", maxFuel);
      if (_currentFuel.value > maxFuel) {
        _currentFuel.value = maxFuel;
      }
      lastReFill = PrefVal.player.dateTime(PREFIX + "lastRefill", new DateTime(2000, 1, 1));
      ASync.StartCoroutine(tick());

      // When fuel drops from exactly maxFuel, the clock restarts now, otherwise an old lastReFill
      // would grant fuel on the next tick.
      _currentFuel.changes().subscribe(NeverDisposeDisposableTracker.instance, t => {
        if (t._1 == maxFuel && t._2 < maxFuel) {
          lastReFill.value = DateTime.Now;
        }
      });

      currentFuel = infiniteFuel.zip(_currentFuel, (isInfinite, fuel) => isInfinite ? maxFuel : fuel);
    }

    IEnumerator tick() {
      while (true) {
        yield return oneSecond;

        // This catches up on every unit earned while away. Advancing lastReFill by one interval
        // instead of setting it to now keeps partial progress: 150 s away with a 60 s wait grants
        // two units and leaves 30 s toward the third.
        while(_currentFuel.value < maxFuel) {
          if(leftWaitSeconds <= 0) {
            lastReFill.value += new TimeSpan(0, 0, (int)fuelWait.seconds);
            _currentFuel.value++;
          }
          else {
            break;
          }
        }
      }
      // ReSharper disable once FunctionNeverReturns
    }

    static readonly WaitForSeconds oneSecond = new WaitForSeconds(1);

    public void useFuel() {
      _currentFuel.value--;
    }

    public void gotFuel() {
      // This caps at maxFuel, unlike fullRefill which sets it directly.
      if (_currentFuel.value < maxFuel) {
        _currentFuel.value++;
      }
    }

    public void fullRefill() {
      _currentFuel.value = maxFuel;
    }

    public void clearEnergy() {
      _currentFuel.value = 0;
    }

    public TimeSpan timeTillRefill() {
      // The result can be zero or negative when a unit is due but the one-second tick has not yet
      // granted it.
      return new TimeSpan(0, 0, (int)fuelWait.seconds) - (DateTime.Now - lastReFill.value);
    }
  }
}
