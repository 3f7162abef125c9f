using System;
using Assets.Code.Screens.Dialog;
using UnityEngine;
using BD = Assets.Code.Screens.Dialog.ModalDialog.ButtonData;

namespace Assets.Code.Screens.Factories {
  /// <summary>
  /// Opens the game's dialogs. They are borrowed from one pool of the dialog prefab, made under
  /// the given parent, and go back to it when closed.
  /// </summary>
  public class DialogFactory {
    public readonly GameObjectPool<DialogBinding> pool;

    public DialogFactory(Transform parent, DialogBinding prefab) {
      pool = new GameObjectPool<DialogBinding>("Dialog", prefab, parent);
    }

    /// <summary>Completes with true on Yes, false on No or when the dialog is closed with Back.</summary>
    public Future<bool> createQuestion(string text, string yes, string no, Vector2 size = default) {
      var f = Future<bool>.async(out var p);
      var onNo = new ModalDialog.BA_Code(() => p.complete(false));
      ModalDialog.run(
        text, F.these(new BD(yes, ModalDialog.ButtonColor.GREEN, new ModalDialog.BA_Code(() => p.complete(true))),
          new BD(no, ModalDialog.ButtonColor.ORANGE, onNo)),
        pool, onNo, size: size
      );
      return f;
    }

    /// <summary>A message with one button; height 0 keeps the default size.</summary>
    public ModalDialog createShortInfo(
      string text, string button = "Close", ModalDialog.ButtonColor color = ModalDialog.ButtonColor.ORANGE,
      float height = 0, Action onClose = null
    ) {
      var action = onClose == null ? (ModalDialog.ButtonAction) ModalDialog.BA_NoOp.instance : new ModalDialog.BA_Code(onClose);
      return ModalDialog.run(
        text, F.thiz<BD, BD>(new BD(button, color, action)), pool, action,
        size: height > 0 ? new Vector2(FloatingWindow.DEFAULT_SIZE.x, height) : default
      );
    }
  }
}
