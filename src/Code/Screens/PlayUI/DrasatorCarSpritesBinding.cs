/*
 * Holds an inspector-set position transform and a choice between the car and motorcycle drive
 * animations. It has no logic.
 */
using Assets.Code;
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  public class DrasatorCarSpritesBinding
  : MonoBehaviour
  {
    public Transform drasatorPosition;
    public DriveAnimation driveAnimation;

    public enum DriveAnimation { CAR, MOTORCYCLE }
  }
}
