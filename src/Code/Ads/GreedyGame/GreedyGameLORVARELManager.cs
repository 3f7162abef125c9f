// Use of GreedyGame: once a campaign is ready, its texture for the logo unit replaces the main logo.
using UnityEngine;

namespace Assets.Code.Ads.GreedyGame {
  public class GreedyGameLORVARELManager {
    readonly GreedyGameInstance instance;
    // Never completes without a campaign or without a texture for the unit.
    public readonly Future<Texture2D> mainLogoF;

    public GreedyGameLORVARELManager(GreedyGameInstance instance, GreedyGameValues values) {
      this.instance = instance;
      mainLogoF = instance.agent.campaign.flatMap(_ =>
        instance.agent.texture(values.mainLogoUnitId).fold(() => Future.unfulfilled<Texture2D>(), Future.successful)
      );
    }

    public bool nativeAdsAvailable => instance.agent.campaign.isCompleted;
  }
}
