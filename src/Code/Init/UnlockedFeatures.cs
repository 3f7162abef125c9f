// Features unlocked for the player; none are.
namespace Assets.Code.Init {
  public class UnlockedFeatures {
    public readonly IRxVal<bool> infiniteFuel = RxVal.cached(false);
  }
}
