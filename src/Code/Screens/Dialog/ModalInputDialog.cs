/*
 * A modal dialog with a text input. runInput creates the window like run, but has the binding set
 * up placeholder text as well as buttons, then reuses setup for the merged stream, entry animation
 * and back handling. Its ButtonData holds a function from the entered string to the action to
 * fire.
 */
using Assets.Code.Utils;
using com.tinylabproductions.TLPLib.Extensions;
using com.tinylabproductions.TLPLib.Functional;
using UnityEngine;

namespace Assets.Code.Screens.Dialog {
  public class ModalInputDialog : ModalDialog {
    protected ModalInputDialog(GameObjectPool<DialogBinding> pool, Vector2 size, ButtonAction closeAction)
    : base(pool, size, closeAction) {}

    public static ModalInputDialog runInput(
      string text, string placeholderText,
      These<ButtonData, ButtonData> buttons,
      GameObjectPool<DialogBinding> pool,
      ButtonAction closeAction, bool showClose = false, Vector2 size = default(Vector2)
    ) {
      var md = new ModalInputDialog(pool, size, closeAction);
      setup(
        md,
        md.binding.setupForModalInputDialog(
          text, placeholderText, buttons, showClose, closeAction
        )
      );
      return md;
    }

    public struct ButtonData {
      public readonly ModalDialog.ButtonCommonData common;
      public readonly System.Fn<string, ButtonAction> action;
      public ButtonData(ButtonCommonData common, System.Fn<string, ButtonAction> action=null) {
        this.common = common;
        // A null function becomes one that ignores the typed text and returns the shared BA_NoOp.
        this.action = action ?? (_ => ModalDialog.BA_NoOp.instance);
      }
      public ButtonData(string text, ButtonColor color, System.Fn<string, ButtonAction> action=null)
      : this(new ButtonCommonData(text, color), action) { }
    }
  }
}
