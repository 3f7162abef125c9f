// Stand-in for the GreedyGame runtime agent (native ad campaigns): there is never a campaign, so the listener hears "unavailable" and no unit has a texture.
using UnityEngine;

namespace GreedyGame.Runtime {
  public interface IAgentListener {
    void onUnavailable();
  }

  public class GreedyGameAgent {
    public static readonly GreedyGameAgent Instance = new GreedyGameAgent();
    public void init(IAgentListener listener) => listener.onUnavailable();
    public Texture2D getNativeUnitTexture(string unitId) => null;
  }
}
