using System.Collections.Generic;
using Assets.Code.Bindings;
using Assets.Code.Models;
using DG.Tweening;
using UnityEngine;
using static Assets.Code.Screens.PlayUI.DrasatorPlayUI;

namespace Assets.Code.Screens.PlayUI {
  /// <summary>The boost picker before a race: a button for each boost, shown while that boost is unlocked.</summary>
  public class BoostPopup : MonoBehaviour {
    public BoostIconBinding[] buttons = new BoostIconBinding[0];

    /// <summary>
    /// One pick: the clicked boost's icon flies to position (in real time, as the race waits
    /// paused), then p completes with that boost, which is marked as the selected one.
    /// </summary>
    public class Init {
      public Init(BoostPopup popup, Dictionary<BoostType, DrasatorBoostModel> boosts, Promise<DrasatorBoostModel> p, Vector3 position) {
        var picked = false;
        foreach (var button in popup.buttons) {
          var shown = button.boostType != BoostType.NONE && boosts.TryGetValue(button.boostType, out var m) && m.unlocked.value;
          button.gameObject.SetActive(shown);
          if (!shown) continue;
          var model = boosts[button.boostType];
          button.gameObject.uiClick().subscribe(button.gameObject, _ => {
            if (picked) return;
            picked = true;
            foreach (var b in boosts.Values) b.boostSelected.value = b == model;
            button.transform.DOMove(position, 0.3f).SetUpdate(true).OnComplete(() => p.complete(model));
          });
        }
      }
    }
  }
}
