using UnityEngine;

namespace Assets.Code.Screens {
  /// <summary>The main scene's source that AudioPlayer plays the menus' sounds on.</summary>
  public class AudioBinding : MonoBehaviour {
    public AudioSource source;
  }
}
