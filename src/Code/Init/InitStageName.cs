// Loading stages, in the order they run; the loader shows one progress step and a text for each.
namespace Assets.Code.Init {
  public enum InitStageName {
    StartFetchConfigs, MiscInit, WaitingForConfigs, ParsingGameConfig, InitLORVARELGame, ModelsInit, BatchInit,
    LORVARELAdsInit, MainInitAds, MainInitScreens, MainInitPurchases, MainInitRest, GC
  }
}
