/*
 * Works like the coin model, with a saved energy value and a reactive displayed value set together
 * by energy. Both are clamped to the range 0 to maxEnergy, and new players start at 0. With
 * maxEnergy 10, setting 14 stores 10 and setting -3 stores 0.
 */
using com.tinylabproductions.TLPLib.Data;
using com.tinylabproductions.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Models {
  public class GameEnergyModel {
    readonly int maxEnergy;
    readonly PrefVal<int> saved;
    readonly IRxRef<int> viewRx;
    public IRxVal<int> rx { get { return viewRx; } }

    public int MaxEnergy {
      get { return maxEnergy; }
    }

    public GameEnergyModel(int maxEnergy) {
      saved = PrefVal.player.integer("energy-total", 0);
      viewRx = RxRef.a(saved.value);
      this.maxEnergy = maxEnergy;
    }

    public int savedEnergy {
      get { return saved.value; }
      set { saved.value = Mathf.Min(Mathf.Max(value, 0), maxEnergy); }
    }
    
    public int viewEnergy {
      get { return viewRx.value; }
      set { viewRx.value = Mathf.Min(Mathf.Max(value, 0), maxEnergy); }
    }

    public int energy {
      get { return savedEnergy; }
      set {
        savedEnergy = value;
        viewEnergy = value;
      }
    }
  }
}
