// Adapter of the GreedyGame runtime agent: starts it, hears whether a campaign is ready and hands out its ad units' textures.
using GreedyGame.Runtime;
using UnityEngine;

namespace Assets.Code.Ads.GreedyGame {
  public class RealGreedyGameAgent : IAgentListener {
    readonly GreedyGameAgent agent;
    // The campaign's id once one is ready.
    public readonly Future<string> campaign = Future.unfulfilled<string>();

    public RealGreedyGameAgent(GreedyGameAgent agent) { this.agent = agent; }

    public void start() => agent.init(this);

    public void onUnavailable() { if (Log.d.isInfo()) Log.d.info("GreedyGame: no campaign"); }

    public Option<Texture2D> texture(string unitId) => F.opt(agent.getNativeUnitTexture(unitId));
  }
}
