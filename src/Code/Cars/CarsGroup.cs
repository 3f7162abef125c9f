using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Cars {
  /// <summary>The cars a game offers, in shop order.</summary>
  public class CarsGroup : ScriptableObject {
    public CarSprites[] cars = new CarSprites[0];
    public IEnumerable<CarSprites> carList => cars;
  }
}
