/*
 * Reads car tilt input from the arrow keys, the two on-screen tilt buttons and controller actions,
 * and gives subclasses virtual hooks for setup, back handling and level completion. The nested
 * button class merges pointer events from several UI objects with controller presses that it
 * checks every frame. Either source drives the same up, down and click streams. A controller press
 * also replays the pointer-down visuals on the button's scale and rotation components.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Utils;
using Code.GameContext;
using com.beltelor.TLPGame.Components.Controller;
using com.beltelor.TLPGame.Components.Screens;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Components.Forwarders;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.Utilities;
using DG.Tweening;
using InControl;
using TypeSafe;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Random = UnityEngine.Random;

namespace Assets.Code.Screens.PlayUI {
  public class PlayUI : MonoBehaviour {
    [SerializeField] private UIDownUp leftTilt, rightTilt;

    /// <summary>
    /// Holding right subtracts one and holding left adds one, so holding both cancels to 0 and
    /// holding only right gives -1.
    /// </summary>
    public virtual PlayScreen.CarInput fixedUpdateControls() {
      var accel = 0f;
      if (tiltRightTouching()) accel--;
      if (tiltLeftTouching()) accel++;
      return new PlayScreen.CarInput(false, false, accel);
    }

    public virtual void init(WorldBinding selectedWorld) {
    }

    public virtual void init(BaseCar car) { }
    protected enum PauseState { PLAYING, PAUSED }

    public virtual bool handleBack() {
      return false;
    }

    public virtual void completedLevel(float totalTime) {
    }

    /// <summary>
    /// Any one of the three sources is enough: the keyboard, the serialized tilt button or the
    /// controller action.
    /// </summary>
    private bool tiltLeftTouching() {
      return Input.GetKey(KeyCode.LeftArrow) ||
             leftTilt.isDown ||
             InputController.playerActions.left.IsPressed
      ;
    }

    private bool tiltRightTouching() {
      return Input.GetKey(KeyCode.RightArrow) ||
             rightTilt.isDown ||
             InputController.playerActions.right.IsPressed
      ;
    }

    public class PlayUIButton {
      private readonly ImmutableList<Option<UIDownScaleWithSound>> uiDownScales;
      private readonly ImmutableList<Option<UIRotation>> uiRotations;

      private readonly ImmutableList<UIDownUpForwarder> downUpForwarders;
      private readonly Fn<bool> isActive;
      public readonly IObservable<Unit> onUp, onDown, onClick;
      public IList<PlayerAction> actions;
      private bool isControllerDown;

      /// <summary>
      /// The delegates in others press the button the same way actions do, while extraPrecondition
      /// gates both pointer and controller input.
      /// </summary>
      public PlayUIButton(GameObject gameObject, ICollection<GameObject> objects, IList<PlayerAction> actions,
        IList<Fn<bool>> others = null,
        Fn<bool> extraPrecondition = null) {
        this.actions = actions;

        // A null extraPrecondition means the button is always active.
        isActive = extraPrecondition ?? (() => true);

        others = others ?? ImmutableList<Fn<bool>>.Empty;

        var onControllerUp = new Subject<Unit>();
        var onControllerDown = new Subject<Unit>();

        // This runs every frame. isControllerDown keeps the previous frame's state, so a held
        // press pushes one event only on each change. If the button becomes inactive while held,
        // that counts as a release.
        gameObject.EnsureComponent<UpdateForwarder>().onEvent.subscribe(gameObject, _ => {
          var controllerDown = isActive() &&
                                   (this.actions.anyGCFree(a => a) || others.anyGCFree(a => a()));
          if (controllerDown) {
            if (!isControllerDown) {
              onControllerDown.push(F.unit);
              isControllerDown = true;
              simulateUITouch(isControllerDown);
            }
          }
          else {
            if (isControllerDown) {
              onControllerUp.push(F.unit);
              isControllerDown = false;
              simulateUITouch(isControllerDown);
            }
          }
        });

        downUpForwarders = objects.Select(go => go.EnsureComponent<UIDownUpForwarder>()).ToImmutableList();

        var downs = downUpForwarders.Select(forwarder => forwarder.onDown).ToList();
        var ups = downUpForwarders.Select(forwarder => forwarder.onUp).ToList();
        var clicks = objects.Select(go => go.EnsureComponent<UIClickForwarder>().onClick).ToList();

        // A missing component becomes an empty option, so simulateUITouch skips that object.
        uiDownScales = objects.Select(go => go.GetComponent<UIDownScaleWithSound>().opt()).ToImmutableList();
        uiRotations = objects.Select(go => go.GetComponent<UIRotation>().opt()).ToImmutableList();

        var onDownFiltered = downs.joinAll().filter(_ => isActive());
        var onClickFiltered = clicks.joinAll().filter(_ => isActive());

        // Releases are not filtered by isActive, so a pointer release still fires while the button
        // is inactive.
        onUp = ups.joinAll().join(onControllerUp);
        onDown = onDownFiltered.join(onControllerDown);
        // Joining onControllerUp means a controller click fires on release, the way a pointer
        // click ends on release.
        onClick = onClickFiltered.join(onControllerUp);
      }

      public bool isDown {
        // Returns false whenever the button is inactive, even if a pointer or controller is still
        // holding it.
        get => isActive() && (downUpForwarders.anyGCFree(f => f.isDown) || isControllerDown);
      }

      private void simulateUITouch(bool isDown) {
        foreach (var uiDownScale in uiDownScales) {
          // Iterating an option runs the body only when the component exists.
          foreach (var uiScale in uiDownScale) {
            if (uiScale.isActiveAndEnabled) {
              if (isDown) uiScale.pointerDown();
              else uiScale.pointerUp();
            }
          }
        }

        foreach (var uiRotationOpt in uiRotations) {
          foreach (var rotation in uiRotationOpt) {
            if (rotation.isActiveAndEnabled) rotation.rotate = isDown;
          }
        }
      }
    }
  }
}
