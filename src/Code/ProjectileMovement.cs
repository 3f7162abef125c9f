using UnityEngine;

namespace Assets.Code {
  /// <summary>A shell: it flies on its body and goes when it hits something or after lifeTime seconds.</summary>
  public class ProjectileMovement : MonoBehaviour {
    public Rigidbody2D body;
    public Transform image;
    public float lifeTime = 5;

    public void changeImageRotation(Quaternion rotation) {
      if (image) image.rotation = rotation;
    }

    void Start() => Destroy(gameObject, lifeTime);

    void OnCollisionEnter2D(Collision2D collision) => Destroy(gameObject);
  }
}
