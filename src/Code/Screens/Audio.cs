using System;
using UnityEngine;

namespace Assets.Code.Screens {
  /// <summary>A sound to play through AudioPlayer: its clip and volume.</summary>
  [Serializable]
  public class Audio {
    public AudioClip clip;
    public float volume = 1;
  }
}
