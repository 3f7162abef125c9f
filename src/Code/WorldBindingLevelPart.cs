using System;
using Assets.modules.module_sounds;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code {
  /// <summary>A world's sounds and effects for its level scenes.</summary>
  public class WorldBindingLevelPart : ScriptableObject {
    [Serializable] public class HitSound { public Sprite sprite; public SoundInfo sound; }
    [Serializable] public class DriveSound { public Sprite sprite; public ContinuousSoundInfo sound; }

    public SoundInfo carShakeSound, customCoinSound, finishSound;
    public AudioMixerGroup carAudioGroup;
    public GameObject splashParticles;
    // Sound of a hit on, or of driving over, a collider showing the sprite.
    public HitSound[] hitSoundData = new HitSound[0];
    public DriveSound[] driveSoundData = new DriveSound[0];
    public bool useSoundEffectPlayerDistance;
    // Volume by distance from the listener, as a share of soundMaxDistance.
    public AnimationCurve soundDistanceCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
    public float soundMaxDistance = 50;
  }
}
