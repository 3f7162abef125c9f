// GreedyGame settings: the native ad unit that brands the main logo.
using System;

namespace Assets.Code.Ads.GreedyGame {
  [Serializable]
  public class GreedyGameValues {
    public string mainLogoUnitId;
  }
}
