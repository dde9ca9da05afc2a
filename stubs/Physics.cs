// Stand-in for Unity's physics: box colliders, rigid bodies, ray and sphere queries, contacts
// and triggers. A plain model, not PhysX: boxes are the only shape, a body's pose is its
// transform, integration is semi-implicit Euler without gyroscopic terms, contacts push the
// body out along the shallowest face axis and remove its velocity into the surface (no
// friction, no restitution, no contact torque).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only two modes exist in this stub, unlike Unity's ForceMode, which also has Impulse and
    /// VelocityChange.
    /// </summary>
    public enum ForceMode { Force, Acceleration }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public sealed class Collision
    {
        private readonly ContactPoint contact;
        internal Collision(Vector3 relativeVelocity, Vector3 impulse, ContactPoint contact)
        {
            this.relativeVelocity = relativeVelocity;
            this.impulse = impulse;
            this.contact = contact;
        }
        public Vector3 relativeVelocity { get; }
        public Vector3 impulse { get; }
        /// <summary>
        /// Every collision reports exactly one contact, and GetContact ignores its index. In Unity,
        /// contactCount is the real number of contact points and GetContact returns the point at
        /// that index.
        /// </summary>
        public int contactCount => 1;
        public ContactPoint GetContact(int index) => contact;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }
        public bool enabled { get; set; } = true;

        /// <summary>The body on this GameObject or its nearest parent.</summary>
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        internal bool Live => enabled && !isDestroyed && gameObject.activeInHierarchy;
        internal override void Registered() => Physics.colliders.Add(this);
        internal override void Unregistered() => Physics.colliders.Remove(this);
        internal abstract Box WorldBox();
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }

        internal override Box WorldBox()
        {
            Vector3 s = transform.lossyScale;
            Quaternion r = transform.rotation;
            return new Box
            {
                center = transform.TransformPoint(center),
                axes = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward },
                half = new Vector3(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f, Math.Abs(size.z * s.z) * 0.5f)
            };
        }
    }

    /// <summary>An oriented box in world space.</summary>
    internal struct Box
    {
        public Vector3 center;
        public Vector3[] axes;
        public Vector3 half;

        /// <summary>Slab test; entry distance and the entry face normal. An origin inside gives tEnter &lt; 0.</summary>
        public bool Ray(Vector3 origin, Vector3 dir, float grow, out float tEnter, out float tExit, out Vector3 normal)
        {
            tEnter = float.NegativeInfinity; tExit = float.PositiveInfinity; normal = Vector3.zero;
            Vector3 d = origin - center;
            for (int i = 0; i < 3; i++)
            {
                float e = half[i] + grow, p = Vector3.Dot(axes[i], d), q = Vector3.Dot(axes[i], dir);
                if (Math.Abs(q) < 1e-9f)
                {
                    if (p < -e || p > e) return false;
                    continue;
                }
                float t1 = (-e - p) / q, t2 = (e - p) / q;
                Vector3 n = -axes[i] * Math.Sign(q);
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tEnter) { tEnter = t1; normal = n; }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            return tExit >= 0f;
        }

        /// <summary>Separating-axis test on the six face axes; the axis of least overlap, pointing from other to this.</summary>
        public bool Overlap(Box other, float margin, out Vector3 normal, out float depth)
        {
            normal = Vector3.zero; depth = float.MaxValue;
            Vector3 d = center - other.center;
            for (int k = 0; k < 6; k++)
            {
                Vector3 axis = k < 3 ? axes[k] : other.axes[k - 3];
                float overlap = Project(axis) + other.Project(axis) + margin - Math.Abs(Vector3.Dot(d, axis));
                if (overlap < 0f) return false;
                if (overlap < depth) { depth = overlap; normal = Vector3.Dot(d, axis) >= 0f ? axis : -axis; }
            }
            depth -= margin;
            return true;
        }

        private float Project(Vector3 axis) =>
            half.x * Math.Abs(Vector3.Dot(axes[0], axis)) + half.y * Math.Abs(Vector3.Dot(axes[1], axis)) + half.z * Math.Abs(Vector3.Dot(axes[2], axis));
    }

    public sealed class Rigidbody : Component
    {
        private Vector3 force, torque, accel, angularAccel;
        private Vector3? moveTarget;
        private RigidbodyConstraints constraintsValue;

        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        /// <summary>
        /// Nothing in this stub reads this value; contacts are resolved in a single pass. In Unity
        /// it sets how many solver iterations the body's contacts and joints get.
        /// </summary>
        public int solverIterations { get; set; } = 6;
        public float maxAngularVelocity { get; set; } = 7f;
        /// <summary>
        /// This value is stored but never used. In Unity, interpolation smooths the rendered pose
        /// between physics steps.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get => constraintsValue; set => constraintsValue = value; }

        public bool freezeRotation
        {
            get => (constraintsValue & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraintsValue = value ? constraintsValue | RigidbodyConstraints.FreezeRotation : constraintsValue & ~RigidbodyConstraints.FreezeRotation;
        }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>Local centre of mass: the volume-weighted centre of the body's box colliders.</summary>
        public Vector3 centerOfMass
        {
            get
            {
                Vector3 sum = Vector3.zero; float total = 0f;
                foreach (BoxCollider b in OwnBoxes())
                {
                    Box w = b.WorldBox();
                    float v = Math.Max(w.half.x * w.half.y * w.half.z, 1e-6f);
                    sum += transform.InverseTransformPoint(w.center) * v;
                    total += v;
                }
                return total > 0f ? sum / total : Vector3.zero;
            }
        }

        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        internal override void Registered() => Physics.bodies.Add(this);
        internal override void Unregistered() => Physics.bodies.Remove(this);

        /// <summary>
        /// The target is applied only by a kinematic body at its next step, and a non-kinematic
        /// body discards it. In Unity, MovePosition also moves a non-kinematic body.
        /// </summary>
        public void MovePosition(Vector3 target) => moveTarget = target;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force) force += f;
            else accel += f;
        }

        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force) torque += t;
            else angularAccel += t;
        }

        public void AddForceAtPosition(Vector3 f, Vector3 at, ForceMode mode = ForceMode.Force)
        {
            AddForce(f, mode);
            AddTorque(Vector3.Cross(at - worldCenterOfMass, f), mode);
        }

        internal List<BoxCollider> OwnBoxes()
        {
            var list = new List<BoxCollider>();
            foreach (BoxCollider b in gameObject.GetComponentsInChildren<BoxCollider>(true))
                if (b.Live && !b.isTrigger && b.attachedRigidbody == this) list.Add(b);
            return list;
        }

        /// <summary>Solid-box inertia of the colliders (mass split by volume), a unit tensor without colliders.</summary>
        private Vector3 Inertia()
        {
            List<BoxCollider> boxes = OwnBoxes();
            if (boxes.Count == 0) return Vector3.one;
            Vector3 com = centerOfMass, inertia = Vector3.zero;
            float total = 0f;
            var parts = new List<(Vector3 size, Vector3 offset, float volume)>();
            foreach (BoxCollider b in boxes)
            {
                Box w = b.WorldBox();
                Vector3 size = w.half * 2f;
                float v = Math.Max(size.x * size.y * size.z, 1e-6f);
                parts.Add((size, transform.InverseTransformPoint(w.center) - com, v));
                total += v;
            }
            foreach (var (size, o, v) in parts)
            {
                float m = mass * v / total;
                inertia += new Vector3(
                    m / 12f * (size.y * size.y + size.z * size.z) + m * (o.y * o.y + o.z * o.z),
                    m / 12f * (size.x * size.x + size.z * size.z) + m * (o.x * o.x + o.z * o.z),
                    m / 12f * (size.x * size.x + size.y * size.y) + m * (o.x * o.x + o.y * o.y));
            }
            return new Vector3(Math.Max(inertia.x, 1e-4f), Math.Max(inertia.y, 1e-4f), Math.Max(inertia.z, 1e-4f));
        }

        private Vector3 ApplyInverseInertia(Vector3 worldTorque)
        {
            Quaternion r = transform.rotation;
            Vector3 local = Quaternion.Inverse(r) * worldTorque, i = Inertia();
            return r * new Vector3(local.x / i.x, local.y / i.y, local.z / i.z);
        }

        internal void Integrate(float dt)
        {
            if (isKinematic)
            {
                if (moveTarget.HasValue) transform.position = moveTarget.Value;
            }
            else
            {
                Vector3 v = linearVelocity + (accel + force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
                v *= Math.Max(0f, 1f - linearDamping * dt);
                Vector3 w = angularVelocity + (angularAccel + ApplyInverseInertia(torque)) * dt;
                w *= Math.Max(0f, 1f - angularDamping * dt);
                if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
                RigidbodyConstraints c = constraintsValue;
                if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
                if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
                if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
                linearVelocity = v;
                angularVelocity = w;
                transform.position += v * dt;
                float angle = w.magnitude * dt * Mathf.Rad2Deg;
                if (angle > 0f) transform.rotation = Quaternion.AngleAxis(angle, w) * transform.rotation;
            }
            force = torque = accel = angularAccel = Vector3.zero;
            moveTarget = null;
        }
    }

    public static class Physics
    {
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        private static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
        private static HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>();
        internal static int stepCount;
        private const float ContactMargin = 0.01f;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        internal static void ResetState()
        {
            colliders.Clear(); bodies.Clear(); contacts.Clear(); triggers.Clear();
            stepCount = 0;
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        /// <summary>Transforms are the poses here, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        private static bool Accepts(Collider c, int mask, QueryTriggerInteraction q) =>
            c.Live && ((1 << c.gameObject.layer) & mask) != 0 &&
            (!c.isTrigger || q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers));

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in colliders)
            {
                if (!Accepts(c, layerMask, queryTriggerInteraction)) continue;
                // A collider that holds the origin is not hit.
                if (!c.WorldBox().Ray(origin, dir, 0f, out float t, out _, out Vector3 n) || t < 0f || t > best) continue;
                best = t;
                found = true;
                hitInfo = new RaycastHit { collider = c, distance = t, point = origin + dir * t, normal = n };
            }
            return found;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool found = false;
            foreach (RaycastHit h in SweepAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction))
            {
                // Colliders that already overlap the sphere at the start are not reported here.
                if (h.distance <= 0f || (found && h.distance >= hitInfo.distance)) continue;
                hitInfo = h;
                found = true;
            }
            return found;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (RaycastHit h in SweepAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction))
                if (n < results.Length) results[n++] = h;
            return n;
        }

        // The sphere sweep is modelled as a ray against each box grown by the radius; a box that
        // already holds the sphere's start reports distance 0.
        private static List<RaycastHit> SweepAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (Collider c in colliders)
            {
                if (!Accepts(c, mask, q)) continue;
                if (!c.WorldBox().Ray(origin, dir, radius, out float t, out _, out Vector3 n) || t > maxDistance) continue;
                if (t <= 0f) hits.Add(new RaycastHit { collider = c, distance = 0f, point = Vector3.zero, normal = -dir });
                else hits.Add(new RaycastHit { collider = c, distance = t, point = origin + dir * t - n * radius, normal = n });
            }
            return hits;
        }

        /// <summary>One fixed step: integration, then contacts and triggers with their messages.</summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody b in bodies.ToArray())
                if (!b.isDestroyed && b.gameObject.activeInHierarchy) b.Integrate(dt);

            var nowContacts = new HashSet<(Collider, Collider)>();
            var enters = new List<(Collider self, Collider other, Collision collision)>();
            foreach (Rigidbody b in bodies.ToArray())
            {
                if (b.isDestroyed || b.isKinematic || !b.gameObject.activeInHierarchy) continue;
                foreach (BoxCollider mine in b.OwnBoxes())
                {
                    foreach (Collider other in colliders.ToArray())
                    {
                        // Layers are not checked here, so every layer pair can collide. Unity
                        // filters contacts through the layer collision matrix.
                        if (!other.Live || other.isTrigger || other.attachedRigidbody == b) continue;
                        Box a = mine.WorldBox(), o = other.WorldBox();
                        if (!a.Overlap(o, ContactMargin, out Vector3 n, out float depth)) continue;
                        nowContacts.Add((mine, other));
                        Rigidbody ob = other.attachedRigidbody;
                        Vector3 relative = b.linearVelocity - (ob != null ? ob.linearVelocity : Vector3.zero);
                        if (depth > 0f) b.transform.position += n * depth;
                        float vn = Vector3.Dot(b.linearVelocity, n);
                        Vector3 impulse = Vector3.zero;
                        if (vn < 0f)
                        {
                            b.linearVelocity -= n * vn;
                            impulse = n * (-vn * b.mass);
                        }
                        if (contacts.Contains((mine, other))) continue;
                        Box moved = mine.WorldBox();
                        var contact = new ContactPoint { point = moved.center - n * ProjectHalf(moved, n), normal = n };
                        enters.Add((mine, other, new Collision(relative, impulse, contact)));
                    }
                }
            }
            // Only entry is reported here: pairs kept from the previous step send nothing, and
            // pairs that separate send nothing. Unity also sends OnCollisionStay and
            // OnCollisionExit.
            contacts = nowContacts;
            foreach (var (self, other, collision) in enters)
            {
                GameObject bodyObject = self.attachedRigidbody.gameObject;
                Messages.SendToObject(bodyObject, "OnCollisionEnter", collision);
                Rigidbody ob = other.attachedRigidbody;
                GameObject otherObject = ob != null ? ob.gameObject : other.gameObject;
                if (otherObject != bodyObject) Messages.SendToObject(otherObject, "OnCollisionEnter", collision);
            }

            var nowTriggers = new HashSet<(Collider, Collider)>();
            foreach (Collider t in colliders.ToArray())
            {
                if (!t.Live || !t.isTrigger) continue;
                foreach (Collider c in colliders.ToArray())
                {
                    // A pair only counts when the non-trigger collider has a Rigidbody, so a
                    // trigger on a moving body passes static colliders without any message. In
                    // Unity, a Rigidbody on either collider is enough.
                    if (c == t || !c.Live || c.isTrigger || c.attachedRigidbody == null) continue;
                    if (t.WorldBox().Overlap(c.WorldBox(), 0f, out _, out _)) nowTriggers.Add((t, c));
                }
            }
            // Only enter and exit messages are sent. Unity also sends OnTriggerStay for every step
            // the overlap lasts.
            foreach (var pair in nowTriggers) if (!triggers.Contains(pair)) TriggerMessage("OnTriggerEnter", pair);
            foreach (var pair in triggers) if (!nowTriggers.Contains(pair) && pair.Item1 && pair.Item2) TriggerMessage("OnTriggerExit", pair);
            triggers = nowTriggers;
            stepCount++;
        }

        private static float ProjectHalf(Box b, Vector3 n) =>
            b.half.x * Math.Abs(Vector3.Dot(b.axes[0], n)) + b.half.y * Math.Abs(Vector3.Dot(b.axes[1], n)) + b.half.z * Math.Abs(Vector3.Dot(b.axes[2], n));

        private static void TriggerMessage(string message, (Collider trigger, Collider other) pair)
        {
            Messages.SendToObject(pair.trigger.gameObject, message, pair.other);
            Rigidbody body = pair.other.attachedRigidbody;
            if (body != null) Messages.SendToObject(body.gameObject, message, pair.trigger);
        }
    }
}
