using UnityEngine;

namespace Assets.Code {
  /// <summary>Counts a racer's place: 1 plus the other cars in the level that are ahead of it.</summary>
  public class FinishPlaceCounter : MonoBehaviour {
    public FinishPlace place(BaseCar racer) {
      uint ahead = 0;
      foreach (var car in FindObjectsOfType<BaseCar>())
        if (car != racer && car.body && car.body.position.x > racer.body.position.x) ahead++;
      return new FinishPlace(ahead + 1);
    }
  }
}
