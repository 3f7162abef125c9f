using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Bindings {
  /// <summary>One boost's row on the car select screen: its icon, name, level pips and upgrade buttons.</summary>
  public class BoostBinding : MonoBehaviour {
    public Transform iconSpace, handPosition;
    public Text boostName, levelNumber, lockedText;
    public Canvas canvas;
    public GameObject unlockedGO;
    public Image plusIconActive, plusIconInactive;
    public LevelBar levels;

    /// <summary>maxActions pips, the first activeActions of them filled; each is on while the boost is unlocked.</summary>
    public class LevelBar : MonoBehaviour {
      public class Pip {
        public bool on, filled;
        public void setState(bool on) => this.on = on;
      }

      readonly List<Pip> pips = new List<Pip>();
      int active;

      public int maxActions {
        get => pips.Count;
        set {
          while (pips.Count < value) pips.Add(new Pip());
          if (pips.Count > value) pips.RemoveRange(value, pips.Count - value);
          activeActions = active;
        }
      }

      public int activeActions {
        set {
          active = value;
          for (var i = 0; i < pips.Count; i++) pips[i].filled = i < value;
        }
      }

      public void withEachElement(Act<Pip> f) => pips.ForEach(p => f(p));
    }
  }
}
