/*
 * Extends the base play UI so forward input can come from an on-screen button, a controller
 * trigger, the Up arrow or Space, and moves the UI's anchor up by a set offset while a reactive
 * flag is true.
 */
using System;
using com.tinylabproductions.TLPLib.Components;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using com.tinylabproductions.TLPLib.Utilities;
using com.tinylabproductions.TLPGame.Components.Controller;
using com.tinylabproductions.TLPLib.Logger;
using com.tinylabproductions.TLPLib.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.PlayUI {
  public class StandardPlayUI : Assets.Code.Screens.PlayUI.PlayUI {
    /// <summary>
    /// Local Y offset given to uIPosition while moveGUIUp is true; it is 0 otherwise.
    /// </summary>
    [SerializeField]
    private int bannerOffsetY = 75;

    [SerializeField]
    private Transform uIPosition;

    public UIDownUp goButton;

    public override PlayScreen.CarInput fixedUpdateControls() {
      var input = base.fixedUpdateControls();
      var forward = goButton.isDown;
      forward |= InputController.playerActions.rightTrigger;
      forward |= Input.GetKey(KeyCode.UpArrow);
      forward |= Input.GetKey(KeyCode.Space);
      // The base result's forward is ORed in too, while back and tilt pass through unchanged.
      return new PlayScreen.CarInput(forward || input.forward, input.back, input.tilt);
    }

    public void init(WorldBinding selectedWorld, IRxVal<bool> moveGUIUp) {
      // An exception from base init or the subscription is only logged as a warning; the
      // subscription is bound to this gameObject.
      foreach (var e in F.doTry(delegate {
        base.init(selectedWorld);
        moveGUIUp.subscribe(gameObject, b => {
          uIPosition.localPosition = new Vector3(0.0f, b ? bannerOffsetY : 0);
        });
      }).exception) {
        if (Log.d.isWarn()) Log.d.warn(e.Message);
      }
    }
  }
}
