/*
 * Screen change intent that carries the world to buy; its string form names that world.
 */
using Assets.Code.Models;

namespace Assets.Code.Screens {
  public class BuyWorldIntent : IScreenChangeIntent {
    public readonly WorldModel world;

    public BuyWorldIntent(WorldModel world) {
      this.world = world;
    }

    public override string ToString() => $"{nameof(BuyWorldIntent)}[{world}]";
  }
}
