/*
 * Holds per-boost state. The caller supplies the type and unlock flag. The upgrade level and
 * tutorial flag are saved under keys built from the enum's numeric value, and the selection flag
 * is kept in memory only. The price grows with the level, and canUpgrade stops at 30.
 */
using Assets.Code.Screens.PlayUI;
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Models {
  public class DrasatorBoostModel {
    public readonly DrasatorPlayUI.BoostType type;
    public readonly IRxVal<bool> unlocked;
    readonly IRxRef<int> _level;
    public IRxRef<int> level { get { return _level; } }
    public IRxRef<bool> tutorialShown { get; }
    public IRxRef<bool> boostSelected;

    public DrasatorBoostModel(DrasatorPlayUI.BoostType type, IRxVal<bool> unlocked) {
      this.type = type;
      this.unlocked = unlocked;
      // The keys use the enum's number, so changing a member's numeric value moves it onto another
      // save slot.
      var typeNumber = (int)type;
      _level = PrefVal.player.integer("boost-level|" + typeNumber);
      tutorialShown = PrefVal.player.boolean("tutorial-shown|" + typeNumber);
      boostSelected = new RxRef<bool>();
    }

    public int priceForNextUpgrade() {
      // The price is 20 + 10*(1+2+…+level), which is 20 + 5·level·(level+1). Level 0 costs 20 and
      // level 3 costs 80.
      var res = 20;
      for (var i = 1; i <= level.value; i++) {
        res += (i * 10);
      }
      return res;
    }

    public bool canUpgrade() {
      // upgradeLevel does not check this limit itself, so callers must ask first.
      return level.value < 30;
    }

    public void upgradeLevel() {
      _level.value++;
    }
  }
}
