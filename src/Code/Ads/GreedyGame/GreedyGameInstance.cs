// GreedyGame session: its agent, started once when the session is made.
namespace Assets.Code.Ads.GreedyGame {
  public class GreedyGameInstance {
    public readonly RealGreedyGameAgent agent;

    public GreedyGameInstance(RealGreedyGameAgent agent) {
      this.agent = agent;
      agent.start();
    }
  }
}
