// Build parts: the services built in; openiab is the Android billing init data.
namespace Assets.Code.Init {
  public static class Parts {
    public static readonly bool greedygame = true, tlpgame_ads = true, nazara = true, openiab = false;
  }
}
