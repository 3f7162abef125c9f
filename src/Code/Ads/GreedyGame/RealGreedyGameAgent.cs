// The game's own adapter of the GreedyGame runtime agent: starts it, hears whether a campaign is ready and hands out its ad units' textures.
using GreedyGame.Runtime;
using UnityEngine;

namespace Assets.Code.Ads.GreedyGame {
  public class RealGreedyGameAgent : IAgentListener {
    readonly GreedyGameAgent agent;
    readonly Promise<string> campaignP;
    // Completes with the campaign's id once one is ready; never while there is none.
    public readonly Future<string> campaign;

    public RealGreedyGameAgent(GreedyGameAgent agent) {
      this.agent = agent;
      campaign = Future<string>.async(out campaignP);
    }

    public void start() => agent.init(this);

    public void onAvailable(string campaignId) => campaignP.tryComplete(campaignId);
    public void onUnavailable() { if (Log.d.isInfo()) Log.d.info("GreedyGame: no campaign"); }
    public void onError(string error) => Log.d.warn($"GreedyGame: {error}");

    public Option<Texture2D> texture(string unitId) => F.opt(agent.getNativeUnitTexture(unitId));
  }
}
