// The game's own build facts, as the build writes them: an Android build for the Google Play store.
namespace Assets.Code.Init {
  public static class GeneratedBuildInfo {
    public static readonly Option<IAP.Store> iapStore = new IAP.Store(StoreKind.Store, "GOOGLE_PLAY_PUBLIC_KEY").some();
    public static readonly Option<string> customCrunchyUrl = Option<string>.None;
    public static readonly bool buildTargetAndroid = true;
    public static readonly string bundleIdentifier = "com.beltelor.drasator";
  }
}
