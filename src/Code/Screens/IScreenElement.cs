using Assets.Code.Models;

namespace Assets.Code.Screens {
  /// <summary>A part of a forwarded screen that is set up with the screen's world.</summary>
  public interface IScreenElement {
    void init(WorldModel world);
  }
}
