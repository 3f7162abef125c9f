/*
 * Shows a pooled modal dialog whose buttons and back action share one stream. run borrows a window
 * and asks the binding to build text and buttons, then setup merges the binding's button stream
 * with onBack. The first action to arrive runs its code if it is a BA_Code, slides the window away
 * and returns it to the pool. Open dialogs are kept in a static list so handleBack can close the
 * newest one.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Utils;
using com.tinylabproductions.TLPLib.BFSWP8Goodies;
using com.tinylabproductions.TLPLib.Concurrent;
using com.tinylabproductions.TLPLib.dispose;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using com.tinylabproductions.TLPLib.Reactive;
using DG.Tweening;
using UnityEngine;

namespace Assets.Code.Screens.Dialog {
  public partial class ModalDialog : FloatingWindow {
    public enum Button { CLOSE, BUTTON1, BUTTON2 }
    public enum ButtonColor { GREEN, ORANGE }
    public struct ButtonCommonData {
      public readonly string text;
      public readonly ButtonColor color;
      public ButtonCommonData(string text, ButtonColor color) {
        this.text = text;
        this.color = color;
      }
    }
    public struct ButtonData {
      public readonly ButtonCommonData common;
      public readonly ButtonAction action;
      public ButtonData(ButtonCommonData common, ButtonAction action=null) {
        this.common = common;
        // A null action becomes the shared BA_NoOp, so the handler in setup never receives null
        // from button data.
        this.action = action ?? BA_NoOp.instance;
      }
      public ButtonData(string text, ButtonColor color, ButtonAction action=null)
      : this(new ButtonCommonData(text, color), action) { }
    }
    public class BA_NoOp : ButtonAction {
      BA_NoOp() { }
      public static readonly BA_NoOp instance = new BA_NoOp();
    }
    public class BA_Code : ButtonAction {
      public readonly Action onClick;
      public BA_Code(Action onClick) { this.onClick = onClick; }
    }

    private static readonly List<ModalDialog> dialogList = new List<ModalDialog>();
    ISubscription subscription;

    public static bool handleBack() {
      // Entries whose GameObject was destroyed compare as false through Unity's object check, so
      // they are pruned before the newest dialog is picked.
      dialogList.RemoveAll(d => !d.gameObject);
      // Returning false tells the caller that no dialog took the back press.
      if (dialogList.Count == 0) return false;
      var md = dialogList[dialogList.Count - 1];
      // Back acts as if the dialog's closeAction were clicked, so it goes through the same handler
      // as a button.
      md.onBack.push(md.closeAction);
      return true;
    }

    public IObservable<ButtonAction> onButton { get; private set; }
    readonly Subject<ButtonAction> onBack = new Subject<ButtonAction>();
    readonly ButtonAction closeAction;

    protected ModalDialog(
      GameObjectPool<DialogBinding> pool, Vector2 size,
      ButtonAction closeAction
    ) : base(pool, size) {
      this.closeAction = closeAction;
    }

    public static ModalDialog run(
      string text, These<ButtonData, ButtonData> buttons,
      GameObjectPool<DialogBinding> pool, ButtonAction closeAction, 
      bool showClose = false, Vector2 size = default(Vector2)
    ) {
      var md = new ModalDialog(pool, size, closeAction);
      setup(md, md.binding.setupForModalDialog(text, buttons, showClose, closeAction));
      return md;
    }

    protected static void
    setup(ModalDialog md, IObservable<ButtonAction> onButton) {
      md.onButton = onButton;

      // The subscription is kept so close can drop it, which stops a second click or back press
      // during the closing slide from running the handler again.
      md.subscription = onButton.join(md.onBack).subscribe(
        NoOpDisposableTracker.instance,
        a => {
          (a as BA_Code)?.onClick();
          md.close();
          dialogList.Remove(md);
        }
      );
      md.startAnimation();
      // Dialogs are appended only after setup, so the last entry is always the most recently
      // opened one.
      dialogList.Add(md);
    }

    void startAnimation() {
      // From makes the window start 1000 units up and settle at its current place; SetUpdate(true)
      // lets the tween run on unscaled time, even while the game is paused.
      gameObject.transform.DOLocalMoveY(1000, binding.animationDuration)
        .SetUpdate(true).From();
    }

    void close() {
      subscription.unsubscribe();
      binding.overlay.gameObject.SetActive(false);
      // Dispose runs only when the slide-out finishes, so the binding returns to the pool after it
      // has left the screen.
      gameObject.transform.DOLocalMoveY(-1000, binding.animationDuration)
        .SetUpdate(true).OnComplete(Dispose);
    }
  }
}
