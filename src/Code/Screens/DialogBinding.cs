/*
 * Fills one pooled dialog object as a floating window, a modal dialog or a modal input dialog. All
 * three entry points go through setup, which sets the text, overlay, input field and close button,
 * then calls fill for each of the two buttons. setup merges both button click streams and the
 * close click into one observable of ButtonAction, so the caller learns which action was picked. A
 * button given as None is hidden and adds an empty observable. Each call clears the input text and
 * renames the objects, so a reused instance keeps nothing from its last use.
 */
using System;
using Assets.Code.Screens.Dialog;
using UnityEngine;
using UnityEngine.UI;
using ButtonAction = Assets.Code.Screens.Dialog.ModalDialog.ButtonAction;
using BCommon = Assets.Code.Screens.Dialog.ModalDialog.ButtonCommonData;

namespace Assets.Code.Screens {
  /// <summary>
  /// The dialog prefab, pooled: its text, up to two buttons, a close button and an input field.
  /// A shown button's object is named after its label, so it can be found by what it says.
  /// </summary>
  [RequireComponent(typeof(RectTransform))]
  public class DialogBinding : MonoBehaviour {
    [Serializable]
    public class ButtonBinding {
      public UIClickForwarder click;
      public Text label;
    }

    public Text text;
    public ButtonBinding button1, button2;
    public UIClickForwarder close;
    public InputField input;
    public Image overlay;
    public float animationDuration = 0.25f;

    /// <summary>
    /// A floating window has no buttons, no close and no input, so the stream that setup returns is
    /// discarded.
    /// </summary>
    public void setupForFloatingWindow(string text) =>
      setup(text, Option<string>.None, Option<BCommon>.None, null, Option<BCommon>.None, null, false, null);

    public IObservable<ButtonAction> setupForModalDialog(
      string text, These<ModalDialog.ButtonData, ModalDialog.ButtonData> buttons, bool showClose, ButtonAction closeAction
    ) => setup(
      text, Option<string>.None, buttons.thisValue.map(b => b.common), _ => buttons.thisValue.get.action,
      buttons.thatValue.map(b => b.common), _ => buttons.thatValue.get.action, showClose, closeAction
    );

    public IObservable<ButtonAction> setupForModalInputDialog(
      string text, string placeholderText, These<ModalInputDialog.ButtonData, ModalInputDialog.ButtonData> buttons,
      bool showClose, ButtonAction closeAction
    ) => setup(
      text, placeholderText.some(), buttons.thisValue.map(b => b.common), s => buttons.thisValue.get.action(s),
      buttons.thatValue.map(b => b.common), s => buttons.thatValue.get.action(s), showClose, closeAction
    );

    // The actions are built when a button is pressed, from the text entered by then.
    IObservable<ButtonAction> setup(
      string text, Option<string> placeholder, Option<BCommon> c1, Fn<string, ButtonAction> a1,
      Option<BCommon> c2, Fn<string, ButtonAction> a2, bool showClose, ButtonAction closeAction
    ) {
      this.text.text = text;
      overlay.gameObject.SetActive(true);
      input.gameObject.SetActive(placeholder.isSome);
      // Fixed names let the input and the close button be found by name, like the labelled
      // buttons.
      input.name = "Input";
      input.text = "";
      foreach (var p in placeholder) if (input.placeholder is Text t) t.text = p;
      close.gameObject.SetActive(showClose);
      close.name = "X";
      return new[] {
        fill(button1, c1, a1), fill(button2, c2, a2), close.onClick.map(_ => closeAction)
      }.joinAll();
    }

    IObservable<ButtonAction> fill(ButtonBinding b, Option<BCommon> common, Fn<string, ButtonAction> action) {
      b.click.gameObject.SetActive(common.isSome);
      // The object name and the label both take the button text, so a button labelled Yes is also
      // named Yes.
      foreach (var c in common) b.click.name = b.label.text = c.text;
      return common.isSome ? b.click.onClick.map(_ => action(input.text)) : new Observable<ButtonAction>();
    }
  }
}
