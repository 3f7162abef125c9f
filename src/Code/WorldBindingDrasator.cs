using UnityEngine;

namespace Assets.Code {
  /// <summary>A Drasator world: its picture on the world select button, scaled and moved.</summary>
  public class WorldBindingDrasator : WorldBinding {
    public GameObject worldImage;
    public float worldImageScale = 1;
    public Vector3 worldImageOffset;
  }
}
