namespace Assets.Code.Screens.Dialog {
  public partial class ModalDialog {
    /// <summary>What a dialog button does when pressed: BA_NoOp nothing, BA_Code runs its code.</summary>
    public abstract class ButtonAction { }
  }
}
