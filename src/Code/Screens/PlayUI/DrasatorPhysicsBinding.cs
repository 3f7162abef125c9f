using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  /// <summary>
  /// On a Drasator car's physics: its effects, the colliders the rocket boost swaps (car ones off,
  /// rocket ones on), and the object that lifts the car clear of the ground after a rewind.
  /// </summary>
  public class DrasatorPhysicsBinding : MonoBehaviour {
    public DrasatorCarParticles drasatorParticles;
    public Collider2D[] carColliders = new Collider2D[0], rocketColliders = new Collider2D[0];
    public GameObject timeShiftFixer;
  }
}
