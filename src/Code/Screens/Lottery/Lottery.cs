using System;

namespace Assets.Code.Screens.Lottery {
  /// <summary>Prices of the lottery: the surprise box, and each extra car revealed in it.</summary>
  [Serializable]
  public class Lottery {
    public int boxPrice = 100;
    public int additionalCarPrice = 200;
  }
}
