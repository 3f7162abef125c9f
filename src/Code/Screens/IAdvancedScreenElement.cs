using Assets.Code.Models;

namespace Assets.Code.Screens {
  /// <summary>A part of a screen that shows the fuel model.</summary>
  public interface IAdvancedScreenElement {
    void initAdvanced(AdvancedGameModel model);
  }
}
