namespace Assets.Code.Screens {
  /// <summary>Why a screen is opened, handed to the screen's enable.</summary>
  public interface IScreenChangeIntent { }
}
