/*
 * Keeps a saved coin total and a separate reactive displayed count. savedCoins changes only the
 * stored value and viewCoins changes only the displayed one. coins sets both, and refreshView
 * copies saved into view. Both clamp at zero, and new players start with 50.
 */
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;
using com.tinylabproductions.TLPLib.Components.DebugConsole;
using com.tinylabproductions.TLPLib.Data;

namespace Assets.Code.Models {
  public class GameCoinsModel {
    readonly PrefVal<int> saved;
    readonly IRxRef<int> viewRx;
    public IRxVal<int> rx { get { return viewRx; } }
    public readonly IRxVal<bool> incentivizedAdAvailable;

    public GameCoinsModel(IRxVal<bool> incentivizedAdAvailable) {
      this.incentivizedAdAvailable = incentivizedAdAvailable;
      saved = PrefVal.player.integer("currency-total", 50);
      viewRx = RxRef.a(saved.value);
      DConsole.instance.onShow += dc => {
        var reg = dc.registrarFor(nameof(GameCoinsModel));
        // These go through coins, so both values change. Removing 2500 from a smaller balance
        // leaves 0.
        reg.register("Add coins", () => coins += 2500);
        reg.register("Remove Coins", () => coins -= 2500);
      };
    }
    public void refreshView(){
      // Call this after changing savedCoins alone to bring the display back in line.
      viewCoins = savedCoins;
    }

    public int savedCoins {
      get { return saved.value; }
      set { saved.value = Mathf.Max(value, 0); }
    }

    public int viewCoins {
      get { return viewRx.value; }
      set { viewRx.value = Mathf.Max(value, 0); }
    }

    public int coins {
      get { return savedCoins; }
      set {
        savedCoins = value;
        viewCoins = value;
      }
    }
  }
}
