// Stand-in for UnityEngine's 2D physics types as state: Rigidbody2D, colliders, joints, Physics2D queries; the simulation runs through Engine.physicsStep (Physics2DSim.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine {
  public enum ForceMode2D { Force, Impulse }
  public enum RigidbodyType2D { Dynamic, Kinematic, Static }
  public enum CollisionDetectionMode2D { None = 0, Discrete = 0, Continuous = 1 }
  public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
  [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

  public sealed class PhysicsMaterial2D : Object {
    public float bounciness { get; set; }
  }

  public sealed class Rigidbody2D : Component {
    internal Vector2 m_velocity, m_force, m_centerOfMass;
    internal float m_angularVelocity, m_torque, m_mass = 1f;
    public RigidbodyType2D bodyType { get; set; }
    public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
    public bool simulated { get; set; } = true;
    public Vector2 velocity { get => m_velocity; set => m_velocity = value; }
    public float angularVelocity { get => m_angularVelocity; set => m_angularVelocity = value; }
    public float mass { get => m_mass; set => m_mass = Mathf.Max(value, 0.0001f); }
    public float gravityScale { get; set; } = 1f;
    public float drag { get; set; }
    public float angularDrag { get; set; } = 0.05f;
    public float inertia { get; set; } = 1f;
    public RigidbodyConstraints2D constraints { get; set; }
    public bool freezeRotation {
      get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
      set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
    }
    public RigidbodyInterpolation2D interpolation { get; set; }
    public CollisionDetectionMode2D collisionDetectionMode { get; set; }
    public Vector2 centerOfMass { get => m_centerOfMass; set => m_centerOfMass = value; }
    public Vector2 worldCenterOfMass => transform.TransformPoint(m_centerOfMass);
    public Vector2 position { get => transform.position; set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); } }
    public float rotation { get => transform.eulerAngles.z; set { var e = transform.eulerAngles; transform.rotation = Quaternion.Euler(e.x, e.y, value); } }
    public void MovePosition(Vector2 p) => position = p;
    public void MoveRotation(float angle) => rotation = angle;
    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
      if (bodyType != RigidbodyType2D.Dynamic) return;
      if (mode == ForceMode2D.Impulse) m_velocity += force / m_mass; else m_force += force;
    }
    public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) => AddForce(transform.TransformDirection(relativeForce), mode);
    public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) {
      if (bodyType != RigidbodyType2D.Dynamic || freezeRotation) return;
      if (mode == ForceMode2D.Impulse) m_angularVelocity += torque / inertia * Mathf.Rad2Deg; else m_torque += torque;
    }
    public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) {
      AddForce(force, mode);
      var r = position - worldCenterOfMass;
      AddTorque(r.x * force.y - r.y * force.x, mode);
    }
    public bool IsTouching(Collider2D collider) => Physics2D.touching != null && Physics2D.touching(this, collider, -1);
    public bool IsTouchingLayers(int layerMask = -1) => Physics2D.touching != null && Physics2D.touching(this, null, layerMask);
  }

  public abstract class Collider2D : Behaviour {
    public bool isTrigger { get; set; }
    public Vector2 offset { get; set; }
    public PhysicsMaterial2D sharedMaterial { get; set; }
    public Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>(true);
    // the local outline of the shape (before offset), in the owner's space
    internal abstract Vector2[] localPoints();
    public virtual Bounds bounds {
      get {
        var pts = localPoints();
        if (pts.Length == 0) return new Bounds(transform.TransformPoint(offset), Vector3.zero);
        var b = new Bounds(transform.TransformPoint(pts[0] + offset), Vector3.zero);
        foreach (var p in pts) b.Encapsulate(transform.TransformPoint(p + offset));
        var c = b.center; c.z = transform.position.z; b.center = c;
        return b;
      }
    }
    public virtual bool OverlapPoint(Vector2 point) { var b = bounds; return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y; }
    public bool IsTouching(Collider2D collider) => Physics2D.touching != null && Physics2D.touching(this, collider, -1);
    public bool IsTouchingLayers(int layerMask = -1) => Physics2D.touching != null && Physics2D.touching(this, null, layerMask);
  }
  public sealed class BoxCollider2D : Collider2D {
    public Vector2 size { get; set; } = Vector2.one;
    internal override Vector2[] localPoints() { var h = size / 2f; return new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) }; }
  }
  public sealed class CircleCollider2D : Collider2D {
    public float radius { get; set; } = 0.5f;
    internal override Vector2[] localPoints() => new[] { new Vector2(-radius, -radius), new Vector2(radius, -radius), new Vector2(radius, radius), new Vector2(-radius, radius) };
    public override bool OverlapPoint(Vector2 point) {
      var s = transform.lossyScale;
      return (point - (Vector2) transform.TransformPoint(offset)).magnitude <= radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
    }
  }
  public sealed class PolygonCollider2D : Collider2D {
    public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
    internal override Vector2[] localPoints() => points;
  }
  public sealed class EdgeCollider2D : Collider2D {
    public Vector2[] points { get; set; } = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
    internal override Vector2[] localPoints() => points;
  }

  public struct JointMotor2D { public float motorSpeed { get; set; } public float maxMotorTorque { get; set; } }
  public abstract class Joint2D : Behaviour {
    public Rigidbody2D connectedBody { get; set; }
    public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
  }
  public abstract class AnchoredJoint2D : Joint2D {
    public Vector2 anchor { get; set; }
    public Vector2 connectedAnchor { get; set; }
    public bool autoConfigureConnectedAnchor { get; set; } = true;
  }
  // joint readouts (speed, translation, angle) are set by the simulation each fixed step
  public sealed class HingeJoint2D : AnchoredJoint2D {
    internal float m_jointSpeed, m_jointAngle;
    public JointMotor2D motor { get; set; }
    public bool useMotor { get; set; }
    public float jointSpeed => m_jointSpeed;
    public float jointAngle => m_jointAngle;
  }
  public sealed class WheelJoint2D : AnchoredJoint2D {
    internal float m_jointSpeed, m_jointTranslation;
    public JointMotor2D motor { get; set; }
    public bool useMotor { get; set; }
    public float jointSpeed => m_jointSpeed;
    public float jointTranslation => m_jointTranslation;
  }
  public sealed class SliderJoint2D : AnchoredJoint2D {
    internal float m_jointSpeed, m_jointTranslation;
    public JointMotor2D motor { get; set; }
    public bool useMotor { get; set; }
    public float jointSpeed => m_jointSpeed;
    public float jointTranslation => m_jointTranslation;
  }

  public struct RaycastHit2D {
    public Collider2D collider { get; set; }
    public Vector2 point { get; set; }
    public Vector2 normal { get; set; }
    public float distance { get; set; }
    public float fraction { get; set; }
    public Rigidbody2D rigidbody => collider ? collider.attachedRigidbody : null;
    public Transform transform => collider ? collider.transform : null;
    public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
  }
  public struct ContactPoint2D {
    public Vector2 point { get; set; }
    public Vector2 normal { get; set; }
    public Vector2 relativeVelocity { get; set; }
    public Collider2D collider { get; set; }
    public Collider2D otherCollider { get; set; }
  }
  public class Collision2D {
    public Collider2D collider { get; set; }
    public Collider2D otherCollider { get; set; }
    public Vector2 relativeVelocity { get; set; }
    public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
    public Rigidbody2D rigidbody => collider ? collider.attachedRigidbody : null;
    public Rigidbody2D otherRigidbody => otherCollider ? otherCollider.attachedRigidbody : null;
    public GameObject gameObject => rigidbody ? rigidbody.gameObject : collider ? collider.gameObject : null;
    public Transform transform => gameObject ? gameObject.transform : null;
  }

  public static class Physics2D {
    public const int DefaultRaycastLayers = -5;
    public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
    public static bool queriesHitTriggers { get; set; } = true;
    // seams filled by the simulation (Physics2DSim.cs); without it queries find nothing
    internal static Func<Vector2, Vector2, float, int, RaycastHit2D> raycast;
    internal static Func<Object, Collider2D, int, bool> touching;
    internal static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
    internal static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
      raycast != null ? raycast(origin, direction, distance, layerMask) : default;
    public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true) {
      if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
      else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
    }
    public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
      if (ignore) { ignoredLayers.Add((layer1, layer2)); ignoredLayers.Add((layer2, layer1)); }
      else { ignoredLayers.Remove((layer1, layer2)); ignoredLayers.Remove((layer2, layer1)); }
    }
  }
}
