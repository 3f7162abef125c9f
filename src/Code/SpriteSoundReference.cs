using UnityEngine;

namespace Assets.Code {
  /// <summary>On a collider without a sprite renderer: the sprite whose hit sound it plays.</summary>
  public class SpriteSoundReference : MonoBehaviour {
    public Sprite sprite;
  }
}
