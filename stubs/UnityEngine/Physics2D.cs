// Stand-in for UnityEngine's 2D physics types as state: Rigidbody2D, colliders, joints, Physics2D queries; the simulation is Physics2DSim.cs.
namespace UnityEngine {
  public enum ForceMode2D { Force, Impulse }
  public enum RigidbodyType2D { Dynamic, Kinematic, Static }
  public enum CollisionDetectionMode2D { None = 0, Discrete = 0, Continuous = 1 }
  public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }

  public sealed class PhysicsMaterial2D : Object {
    public float bounciness { get; set; }
  }

  public sealed class Rigidbody2D : Component {
    // mass and inertia are 1
    internal Vector2 m_velocity, m_force, m_centerOfMass;
    internal float m_angularVelocity, m_torque;
    public RigidbodyType2D bodyType { get; set; }
    public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
    public Vector2 velocity { get => m_velocity; set => m_velocity = value; }
    public float angularVelocity { get => m_angularVelocity; set => m_angularVelocity = value; }
    public float gravityScale { get; set; } = 1f;
    public bool freezeRotation { get; set; }
    public RigidbodyInterpolation2D interpolation { get; set; }
    public CollisionDetectionMode2D collisionDetectionMode { get; set; }
    public Vector2 centerOfMass { get => m_centerOfMass; set => m_centerOfMass = value; }
    public Vector2 worldCenterOfMass => transform.TransformPoint(m_centerOfMass);
    /// <summary>
    /// In this stub the setter writes the transform at once, whereas Unity moves the body and
    /// updates the transform only after the next physics step.
    /// </summary>
    public Vector2 position { get => transform.position; set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); } }
    public float rotation { get => transform.eulerAngles.z; set { var e = transform.eulerAngles; transform.rotation = Quaternion.Euler(e.x, e.y, value); } }
    /// <summary>
    /// In this stub both moves take effect at once, whereas Unity applies MovePosition and
    /// MoveRotation during the next physics update.
    /// </summary>
    public void MovePosition(Vector2 p) => position = p;
    public void MoveRotation(float angle) => rotation = angle;
    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
      if (bodyType != RigidbodyType2D.Dynamic) return;
      if (mode == ForceMode2D.Impulse) m_velocity += force; else m_force += force;
    }
    public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) => AddForce(transform.TransformDirection(relativeForce), mode);
    public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) {
      if (bodyType != RigidbodyType2D.Dynamic || freezeRotation) return;
      if (mode == ForceMode2D.Impulse) m_angularVelocity += torque * Mathf.Rad2Deg; else m_torque += torque;
    }
    public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) {
      AddForce(force, mode);
      var r = position - worldCenterOfMass;
      AddTorque(r.x * force.y - r.y * force.x, mode);
    }
    public bool IsTouchingLayers(int layerMask = -1) => Physics2DSim.touching(this, layerMask);
  }

  public abstract class Collider2D : Behaviour {
    public bool isTrigger { get; set; }
    public Vector2 offset { get; set; }
    public PhysicsMaterial2D sharedMaterial { get; set; }
    public Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>(true);
    public abstract Bounds bounds { get; }
  }
  public sealed class BoxCollider2D : Collider2D {
    public Vector2 size { get; set; } = Vector2.one;
    // the box around the turned corners
    public override Bounds bounds {
      get {
        var h = size / 2f;
        var b = new Bounds(transform.TransformPoint(offset - h), Vector3.zero);
        foreach (var p in new[] { new Vector2(h.x, -h.y), h, new Vector2(-h.x, h.y) }) b.Encapsulate(transform.TransformPoint(p + offset));
        var c = b.center; c.z = transform.position.z; b.center = c;
        return b;
      }
    }
  }
  public sealed class CircleCollider2D : Collider2D {
    public float radius { get; set; } = 0.5f;
    // a circle's bounds do not turn with it
    public override Bounds bounds {
      get { var s = transform.lossyScale; var r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); return new Bounds(transform.TransformPoint(offset), new Vector3(2 * r, 2 * r)); }
    }
  }

  public struct JointMotor2D { public float motorSpeed { get; set; } public float maxMotorTorque { get; set; } }
  public abstract class Joint2D : Behaviour {
    public Rigidbody2D connectedBody { get; set; }
    public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
  }
  public abstract class AnchoredJoint2D : Joint2D {
    public Vector2 anchor { get; set; }
    [System.NonSerialized] internal Vector2? m_connectedAnchor;
  }
  // joint speeds are set by the simulation each fixed step
  public sealed class HingeJoint2D : AnchoredJoint2D {
    internal float m_jointSpeed;
    public JointMotor2D motor { get; set; }
    public bool useMotor { get; set; }
    public float jointSpeed => m_jointSpeed;
  }
  public sealed class WheelJoint2D : AnchoredJoint2D {
    internal float m_jointSpeed;
    public JointMotor2D motor { get; set; }
    public bool useMotor { get; set; }
    public float jointSpeed => m_jointSpeed;
  }
  /// <summary>
  /// In Unity, jointTranslation reports the bodies' current offset along the slide axis, unlike the
  /// fixed value this stub returns.
  /// </summary>
  public sealed class SliderJoint2D : AnchoredJoint2D {
    public JointMotor2D motor { get; set; }
    public bool useMotor { get; set; }
    // the simulation holds the anchors together: no slide
    public float jointTranslation => 0f;
  }

  public struct RaycastHit2D {
    public Collider2D collider { get; set; }
    public Vector2 point { get; set; }
    public Vector2 normal { get; set; }
    public float distance { get; set; }
  }
  public class Collision2D {
    public Collider2D collider { get; set; }
    public Vector2 relativeVelocity { get; set; }
    public Rigidbody2D rigidbody => collider ? collider.attachedRigidbody : null;
    public GameObject gameObject => rigidbody ? rigidbody.gameObject : collider ? collider.gameObject : null;
  }

  public static class Physics2D {
    public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => Physics2DSim.raycast(origin, direction, distance, layerMask);
  }
}
