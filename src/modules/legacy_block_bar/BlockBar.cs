using System.Collections.Generic;
using UnityEngine;

namespace Assets.modules.legacy_block_bar {
  /// <summary>
  /// A row of maxActions blocks named "1", "2" ...; the first activeActions of them show their
  /// "Filled" child. A click on a block pushes its number to click.
  /// </summary>
  public class BlockBar : MonoBehaviour {
    readonly Subject<int> _click = new Subject<int>();
    public IObservable<int> click => _click;
    readonly List<GameObject> filled = new List<GameObject>();
    int active;

    public uint maxActions {
      set {
        foreach (var f in filled) Destroy(f.transform.parent.gameObject);
        filled.Clear();
        for (var i = 1; i <= value; i++) {
          var block = new GameObject(i.ToString());
          block.transform.SetParent(transform, false);
          var n = i;
          block.uiClick().subscribe(block, _ => _click.push(n));
          var f = new GameObject("Filled");
          f.transform.SetParent(block.transform, false);
          filled.Add(f);
        }
        activeActions = active;
      }
    }

    public int activeActions {
      set {
        active = value;
        for (var i = 0; i < filled.Count; i++) filled[i].SetActive(i < value);
      }
    }
  }
}
