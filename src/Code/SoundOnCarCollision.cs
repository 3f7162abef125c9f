using Assets.modules.module_sounds;
using UnityEngine;

namespace Assets.Code {
  /// <summary>On a body: the sound of the car hitting it, instead of the sound of its sprite.</summary>
  public class SoundOnCarCollision : MonoBehaviour {
    public SoundInfo sound;
  }
}
