using UnityEngine;

namespace Assets.Code {
  /// <summary>A tank car's gun: each shot is a burst of projectileCount shells from shotPosition.</summary>
  public class CarProjectileBinding : MonoBehaviour {
    public int projectileCount = 1;
    public float projectileShootingRate = 0.1f, pushBackForce = 5, fireForce = 20, fireCooldown = 2;
    public Transform shotPosition;
    public ProjectileMovement projectilePrefab;
    public ParticleSystem particles;
  }
}
