// Stand-in for the engine's 2D physics simulation: plain axis-aligned bounds, run by Engine.step once per fixed step.
using System.Collections.Generic;

namespace UnityEngine {
  // Per fixed step: forces, torques and gravity change velocities; joint motors push their grounded
  // wheels; bodies joined by joints move as one group (same velocity, anchors held); bodies move;
  // static or kinematic solid colliders stop them (penetration resolved on the shallower axis, the
  // velocity into the surface zeroed); then trigger and collision messages are sent. No rotation
  // from contacts, no bounce, no friction, no dynamic-dynamic push (those only get messages).
  static class Physics2DSim {
    const float SKIN = 0.02f;
    static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>(),
      triggers = new HashSet<(Collider2D, Collider2D)>();
    // Velocities before this step's contacts stopped them: collisions report these.
    static readonly Dictionary<Rigidbody2D, Vector2> impact = new Dictionary<Rigidbody2D, Vector2>();

    static bool live(Behaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;
    static bool dynamic(Rigidbody2D b) => b && b.bodyType == RigidbodyType2D.Dynamic;

    internal static void step() {
      var dt = Time.fixedDeltaTime;
      var colliders = new List<Collider2D>();
      foreach (var c in Object.FindObjectsOfType<Collider2D>()) if (live(c)) colliders.Add(c);
      var bodies = Object.FindObjectsOfType<Rigidbody2D>();
      var joints = new List<AnchoredJoint2D>();
      foreach (var j in Object.FindObjectsOfType<AnchoredJoint2D>()) if (live(j) && dynamic(j.attachedRigidbody) && dynamic(j.connectedBody)) joints.Add(j);

      foreach (var b in bodies) {
        if (b.bodyType != RigidbodyType2D.Dynamic) continue;
        b.m_velocity += (Physics2D.gravity * b.gravityScale + b.m_force) * dt;
        // Unity's default angular drag, 0.05
        b.m_angularVelocity = b.freezeRotation ? 0 : (b.m_angularVelocity + b.m_torque * Mathf.Rad2Deg * dt) / (1 + 0.05f * dt);
        b.m_force = Vector2.zero;
        b.m_torque = 0;
      }
      foreach (var j in joints) motor(j, dt);

      // Joined bodies share their mean velocity.
      var groups = new Dictionary<Rigidbody2D, List<Rigidbody2D>>();
      foreach (var b in bodies) if (dynamic(b)) groups[b] = new List<Rigidbody2D> { b };
      foreach (var j in joints) {
        List<Rigidbody2D> ga = groups[j.attachedRigidbody], gb = groups[j.connectedBody];
        if (ga == gb) continue;
        ga.AddRange(gb);
        foreach (var b in gb) groups[b] = ga;
      }
      foreach (var g in new HashSet<List<Rigidbody2D>>(groups.Values)) {
        if (g.Count < 2) continue;
        var p = Vector2.zero;
        foreach (var b in g) p += b.m_velocity;
        foreach (var b in g) b.m_velocity = p / g.Count;
      }

      // New poses are set parents first, so a body under another ends where its own motion takes it.
      var moves = new List<(int depth, Rigidbody2D b, Vector2 pos, float rot)>();
      foreach (var b in bodies) {
        if (b.bodyType == RigidbodyType2D.Static) continue;
        var depth = 0;
        for (var t = b.transform.parent; t != null; t = t.parent) depth++;
        moves.Add((depth, b, b.position + b.m_velocity * dt, b.rotation + b.m_angularVelocity * dt));
      }
      moves.Sort((x, y) => x.depth.CompareTo(y.depth));
      foreach (var (_, b, pos, rot) in moves) {
        b.position = pos;
        if (b.rotation != rot) b.rotation = rot;
      }
      foreach (var j in joints) hold(j);
      impact.Clear();
      foreach (var b in bodies) impact[b] = b.m_velocity;

      // Contacts: solid pairs with at least one dynamic body; a dynamic one against a static or
      // kinematic one is pushed out, with its group.
      var nowContacts = new HashSet<(Collider2D, Collider2D)>();
      var nowTriggers = new HashSet<(Collider2D, Collider2D)>();
      for (var i = 0; i < colliders.Count; i++)
        for (var k = i + 1; k < colliders.Count; k++) {
          Collider2D a = colliders[i], c = colliders[k];
          Rigidbody2D ba = a.attachedRigidbody, bc = c.attachedRigidbody;
          if (!ba && !bc || ba == bc) continue;
          if (a.isTrigger || c.isTrigger) {
            if (overlap(a, c, 0)) nowTriggers.Add((a, c));
            continue;
          }
          if (!dynamic(ba) && !dynamic(bc)) continue;
          if (dynamic(ba) && dynamic(bc)) {
            if (groups[ba] != groups[bc] && overlap(a, c, SKIN)) nowContacts.Add((a, c));
            continue;
          }
          if (dynamic(ba)) (a, c, bc) = (c, a, ba);
          if (!overlap(a, c, SKIN)) continue;
          nowContacts.Add((a, c));
          pushOut(a, c, groups[bc]);
        }

      notify(triggers, nowTriggers, "OnTriggerEnter2D", "OnTriggerStay2D", "OnTriggerExit2D", (self, other) => other);
      notify(contacts, nowContacts, "OnCollisionEnter2D", "OnCollisionStay2D", "OnCollisionExit2D", collision);
    }

    // A wheel joint's motor (the wheel turning one way or the other, up to maxMotorTorque) pushes
    // its wheel along the body while the wheel touches ground, until the wheel's speed is the
    // motor's speed on its rim; a hinge joint's motor only turns its wheel.
    static void motor(AnchoredJoint2D j, float dt) {
      Rigidbody2D a = j.attachedRigidbody, w = j.connectedBody;
      JointMotor2D m;
      if (j is WheelJoint2D wj && wj.useMotor) m = wj.motor;
      else if (j is HingeJoint2D hj && hj.useMotor) m = hj.motor;
      else return;
      var target = a.m_angularVelocity + m.motorSpeed;
      w.m_angularVelocity = Mathf.MoveTowards(w.m_angularVelocity, target, m.maxMotorTorque * Mathf.Rad2Deg * dt);
      if (!(j is WheelJoint2D) || m.motorSpeed == 0 || !touching(w, -1)) return;
      var circle = w.GetComponentInChildren<CircleCollider2D>();
      var r = circle ? circle.radius * Mathf.Abs(circle.transform.lossyScale.x) : 0.5f;
      Vector2 dir = a.transform.right * -Mathf.Sign(m.motorSpeed);
      if (Vector2.Dot(w.m_velocity, dir) < Mathf.Abs(m.motorSpeed) * Mathf.Deg2Rad * r)
        w.m_velocity += dir * (m.maxMotorTorque / r * dt);
    }

    // Keeps the connected anchor (set where it was at the first step) on the body's anchor, each
    // side moving half the gap, and updates the joint speeds.
    static void hold(AnchoredJoint2D j) {
      Rigidbody2D a = j.attachedRigidbody, b = j.connectedBody;
      j.m_connectedAnchor ??= b.transform.InverseTransformPoint(a.transform.TransformPoint(j.anchor));
      Vector2 d = a.transform.TransformPoint(j.anchor) - b.transform.TransformPoint(j.m_connectedAnchor.Value);
      a.position -= d * 0.5f;
      b.position += b.transform.IsChildOf(a.transform) ? d : d * 0.5f;
      var speed = b.m_angularVelocity - a.m_angularVelocity;
      if (j is WheelJoint2D w) w.m_jointSpeed = speed;
      else if (j is HingeJoint2D h) h.m_jointSpeed = speed;
    }

    static bool overlap(Collider2D a, Collider2D b, float skin) {
      Bounds x = a.bounds, y = b.bounds;
      return x.min.x <= y.max.x + skin && x.max.x >= y.min.x - skin && x.min.y <= y.max.y + skin && x.max.y >= y.min.y - skin;
    }

    // When c is inside the solid s, moves c's body with its group out along the shallower axis
    // and stops their motion into s.
    static void pushOut(Collider2D s, Collider2D c, List<Rigidbody2D> group) {
      if (!overlap(s, c, -1e-4f)) return;
      Bounds sb = s.bounds, cb = c.bounds;
      float dx = cb.center.x < sb.center.x ? sb.min.x - cb.max.x : sb.max.x - cb.min.x;
      float dy = cb.center.y < sb.center.y ? sb.min.y - cb.max.y : sb.max.y - cb.min.y;
      var push = Mathf.Abs(dx) < Mathf.Abs(dy) ? new Vector2(dx, 0) : new Vector2(0, dy);
      foreach (var b in group) {
        var carried = false;
        foreach (var o in group) carried |= o != b && b.transform.IsChildOf(o.transform);
        if (!carried) b.position += push;
        if (push.x * b.m_velocity.x < 0) b.m_velocity.x = 0;
        if (push.y * b.m_velocity.y < 0) b.m_velocity.y = 0;
      }
    }

    static Vector2 velocity(Rigidbody2D b) => !b ? Vector2.zero : impact.TryGetValue(b, out var v) ? v : b.m_velocity;

    static Collision2D collision(Collider2D self, Collider2D other) =>
      new Collision2D { collider = other, relativeVelocity = velocity(other.attachedRigidbody) - velocity(self.attachedRigidbody) };

    // Enter for new pairs, Stay for kept ones, Exit for ended ones (also when one side was disabled,
    // not when one was destroyed), sent to both sides: to each collider's object and its body's.
    static void notify(HashSet<(Collider2D, Collider2D)> last, HashSet<(Collider2D, Collider2D)> now, string enter, string stay, string exit, System.Func<Collider2D, Collider2D, object> arg) {
      foreach (var p in last) if (!now.Contains(p)) send(p, exit, arg);
      foreach (var p in now) send(p, last.Contains(p) ? stay : enter, arg);
      last.Clear();
      last.UnionWith(now);
    }

    static void send((Collider2D, Collider2D) p, string msg, System.Func<Collider2D, Collider2D, object> arg) {
      var (a, b) = p;
      if (!a || !b) return;
      sendTo(a, msg, arg(a, b));
      sendTo(b, msg, arg(b, a));
    }

    static void sendTo(Collider2D c, string msg, object value) {
      if (!c.gameObject.activeInHierarchy) return;
      Engine.sendMessage(c.gameObject, msg, value);
      var b = c.attachedRigidbody;
      if (b && b.gameObject != c.gameObject) Engine.sendMessage(b.gameObject, msg, value);
    }

    // Touching = one of the body's colliders in solid contact at the last step.
    internal static bool touching(Rigidbody2D o, int layerMask) {
      bool mine(Collider2D c) => c && c.attachedRigidbody == o;
      bool theirs(Collider2D c) => c && (layerMask & (1 << c.gameObject.layer)) != 0;
      foreach (var (a, b) in contacts) if (mine(a) && theirs(b) || mine(b) && theirs(a)) return true;
      return false;
    }

    // Nearest collider whose bounds the ray meets within distance.
    internal static RaycastHit2D raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) {
      var hit = default(RaycastHit2D);
      var dir = direction.normalized;
      var best = distance;
      foreach (var c in Object.FindObjectsOfType<Collider2D>()) {
        if (!live(c) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
        var b = c.bounds;
        float tmin = 0, tmax = best;
        var normal = Vector2.zero;
        var missed = false;
        for (var axis = 0; axis < 2 && !missed; axis++) {
          float o = origin[axis], d = dir[axis], lo = b.min[axis], hi = b.max[axis];
          if (Mathf.Abs(d) < 1e-6f) { missed = o < lo || o > hi; continue; }
          float t1 = (lo - o) / d, t2 = (hi - o) / d;
          if (t1 > t2) (t1, t2) = (t2, t1);
          if (t1 > tmin) { tmin = t1; normal = Vector2.zero; normal[axis] = -Mathf.Sign(d); }
          tmax = Mathf.Min(tmax, t2);
          missed = tmin > tmax;
        }
        if (missed || hit.collider != null && tmin >= best) continue;
        best = tmin;
        hit = new RaycastHit2D { collider = c, point = origin + dir * tmin, normal = normal, distance = tmin };
      }
      return hit;
    }
  }
}
