using UnityEngine;

namespace Assets.Code {
  /// <summary>A car's wheel picture: it follows its physics wheel after each physics step.</summary>
  public class WheelSprite : MonoBehaviour {
    Rigidbody2D wheel;
    Vector3 restLocalPosition;

    public void init(Rigidbody2D wheel, BaseCar car) {
      this.wheel = wheel;
      restLocalPosition = transform.localPosition;
    }

    // In menus there is no physics: the wheel only turns, by amount degrees clockwise.
    public void rotateWheelsInMenu(float amount) => transform.Rotate(0, 0, -amount);

    // Locked wheels keep their rest place on the body (no suspension travel) but still turn.
    public void onLateUpdate(bool wheelPositionsLocked) {
      if (!wheel) return;
      var wt = wheel.transform;
      if (wheelPositionsLocked) transform.localPosition = restLocalPosition;
      else transform.position = new Vector3(wt.position.x, wt.position.y, transform.position.z);
      transform.rotation = wt.rotation;
    }
  }
}
