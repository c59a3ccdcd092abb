// Stand-in for the Unity engine's physics, plain: non-kinematic rigidbodies integrate forces,
// gravity, drag and angular velocity each fixed step; a moving sphere is pushed out of the solid
// colliders it meets; box and sphere colliders report trigger and collision messages when overlaps
// begin or end; Physics.Raycast meets box and sphere colliders of a layer mask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Simulates a simplified physics step. Non-kinematic bodies on active objects integrate force,
    /// gravity, drag and spin. Each solid sphere collider on such a body is then pushed out of the
    /// solid colliders it overlaps, and its velocity into them is removed. Trigger overlaps are
    /// rebuilt last. Contact and trigger pair sets persist in Physics between steps, so enter and
    /// exit messages fire only when a pair changes.
    /// </summary>
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16,
        FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        bool kinematic;
        /// <summary>Taking the body out of physics stops it, as in Unity: its velocities are cleared.</summary>
        public bool isKinematic { get => kinematic; set { kinematic = value; if (value) velocity = angularVelocity = Vector3.zero; } }
        public float maxAngularVelocity = 7f;
        public RigidbodyConstraints constraints;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Vector3 centerOfMass;
        public Quaternion inertiaTensorRotation = Quaternion.identity;
        internal Vector3 force, torque;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: force += f * mass; break;
                case ForceMode.Impulse: velocity += f / mass; break;
                case ForceMode.VelocityChange: velocity += f; break;
            }
        }

        /// <summary>The body's inertia is taken as its mass about every axis.</summary>
        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: torque += t; break;
                case ForceMode.Acceleration: torque += t * mass; break;
                case ForceMode.Impulse: angularVelocity += t / mass; break;
                case ForceMode.VelocityChange: angularVelocity += t; break;
            }
            ClampSpin();
        }

        internal void ClampSpin()
        {
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
        }

        internal void Integrate(float dt)
        {
            var c = constraints;
            velocity += (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            velocity *= Mathf.Max(0, 1 - drag * dt);
            angularVelocity += torque / mass * dt;
            angularVelocity *= Mathf.Max(0, 1 - angularDrag * dt);
            ClampSpin();
            force = torque = Vector3.zero;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0;
            transform.position += velocity * dt;
            float speed = angularVelocity.magnitude;
            if (speed > 0) transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>() ?? gameObject.GetComponent<Rigidbody>();
        internal bool Live => enabled && gameObject.activeInHierarchy;
        internal Vector3 Center(Vector3 local) => transform.TransformPoint(local);
        internal virtual Vector3 WorldCenter => transform.position;
        internal virtual Bounds WorldBounds => new Bounds(WorldCenter, Vector3.zero);
        internal virtual Vector3 ClosestPoint(Vector3 p) => WorldCenter;
        internal virtual bool Raycast(Ray ray, float max, out float distance, out Vector3 normal, out Vector2 uv)
        { distance = 0; normal = Vector3.up; uv = Vector2.zero; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 Half
        {
            get { var s = Vector3.Scale(transform.lossyScale, size) * 0.5f; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); }
        }
        internal override Vector3 WorldCenter => Center(center);
        Vector3 ToLocal(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - WorldCenter);

        internal override Bounds WorldBounds
        {
            get
            {
                var h = Half; var ext = Vector3.zero;
                for (int i = 0; i < 8; i++)
                {
                    var corner = transform.rotation * new Vector3((i & 1) == 0 ? h.x : -h.x, (i & 2) == 0 ? h.y : -h.y, (i & 4) == 0 ? h.z : -h.z);
                    ext = new Vector3(Mathf.Max(ext.x, Mathf.Abs(corner.x)), Mathf.Max(ext.y, Mathf.Abs(corner.y)), Mathf.Max(ext.z, Mathf.Abs(corner.z)));
                }
                return new Bounds(WorldCenter, ext * 2);
            }
        }

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            var l = ToLocal(p); var h = Half;
            var q = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            if (q == l)
            {
                // Inside: the nearest face.
                int axis = 0; float best = float.MaxValue;
                for (int i = 0; i < 3; i++) { float d = h[i] - Mathf.Abs(l[i]); if (d < best) { best = d; axis = i; } }
                q[axis] = l[axis] >= 0 ? h[axis] : -h[axis];
            }
            return WorldCenter + transform.rotation * q;
        }

        internal bool Contains(Vector3 p)
        {
            var l = ToLocal(p); var h = Half;
            return Mathf.Abs(l.x) <= h.x && Mathf.Abs(l.y) <= h.y && Mathf.Abs(l.z) <= h.z;
        }

        internal override bool Raycast(Ray ray, float max, out float distance, out Vector3 normal, out Vector2 uv)
        {
            var inv = Quaternion.Inverse(transform.rotation);
            var o = ToLocal(ray.origin); var d = inv * ray.direction; var h = Half;
            float tMin = 0, tMax = max; int axis = -1;
            distance = 0; normal = Vector3.zero; uv = Vector2.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f) { if (Mathf.Abs(o[i]) > h[i]) return false; continue; }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            // As in Unity, a ray that starts inside the collider does not hit it.
            if (axis < 0) return false;
            distance = tMin;
            var p = o + d * tMin;
            var n = Vector3.zero; n[axis] = o[axis] < 0 ? -1 : 1;
            normal = transform.rotation * n;
            int u = axis == 0 ? 2 : 0, v = axis == 1 ? 2 : 1;
            // Unity returns Vector2.zero as textureCoord for any collider that is not a
            // MeshCollider. This stub returns the crossing point on the entered face, each axis
            // from 0 to 1; a ray entering at the face centre gives (0.5, 0.5).
            uv = new Vector2((p[u] / h[u] + 1) / 2, (p[v] / h[v] + 1) / 2);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        internal override Vector3 WorldCenter => Center(center);
        internal override Bounds WorldBounds => new Bounds(WorldCenter, Vector3.one * WorldRadius * 2);
        internal override Vector3 ClosestPoint(Vector3 p) => WorldCenter + (p - WorldCenter).normalized * WorldRadius;

        internal override bool Raycast(Ray ray, float max, out float distance, out Vector3 normal, out Vector2 uv)
        {
            var oc = ray.origin - WorldCenter; float r = WorldRadius;
            float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r, disc = b * b - c;
            distance = -b - Mathf.Sqrt(Mathf.Max(0, disc));
            normal = Vector3.zero; uv = Vector2.zero;
            if (c <= 0 || disc < 0 || distance < 0 || distance > max) return false;
            normal = (ray.origin + ray.direction * distance - WorldCenter) / r;
            // Unity would give Vector2.zero here as well; this stub maps the normal to longitude
            // and latitude, so the top of the sphere gives v = 1.
            uv = new Vector2(0.5f + Mathf.Atan2(normal.z, normal.x) / (2 * Mathf.PI), 0.5f + Mathf.Asin(normal.y) / Mathf.PI);
            return true;
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;
        public bool Intersects(Bounds o) =>
            min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public struct Ray
    {
        /// <summary>
        /// Unity's Ray.direction is a property that normalizes any value assigned to it; here only
        /// the constructor normalizes, so a direction written to the field later stays as given for
        /// the raycast tests.
        /// </summary>
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>Where the ray meets the collider's box, across the face it enters, 0 to 1.</summary>
        public Vector2 textureCoord { get; internal set; }
        public Transform transform => collider.transform;
    }

    public struct LayerMask
    {
        // The built-in layers and the project's own, as its tag manager lists them.
        static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "LowRing", "WheelTexture" };
        public static int NameToLayer(string name) => Array.IndexOf(layerNames, name);
    }

    public static class Physics
    {
        public static bool autoSimulation = true;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> contactPairs = new HashSet<(Collider, Collider)>();

        internal static void Reset()
        {
            autoSimulation = true;
            triggerPairs.Clear(); contactPairs.Clear();
        }

        internal static void Forget(Component c)
        {
            if (!(c is Collider col)) return;
            triggerPairs.RemoveWhere(p => p.Item1 == col || p.Item2 == col);
            contactPairs.RemoveWhere(p => p.Item1 == col || p.Item2 == col);
        }

        static List<Collider> Colliders() =>
            Engine.AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled).ToList();

        /// <summary>One step of the whole scene, with its trigger and collision messages.</summary>
        internal static void Step(float dt)
        {
            var bodies = Engine.AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>())
                .Where(b => !b.isKinematic).ToList();
            foreach (var b in bodies) b.Integrate(dt);
            var colliders = Colliders();
            var contacts = new HashSet<(Collider, Collider)>();
            // Only sphere colliders on non-kinematic bodies are resolved and reported here. Box
            // against box, or a body without a sphere, passes through silently, whereas Unity
            // resolves every solid pair. Unity also sends OnCollisionStay and OnCollisionExit;
            // this stub sends only OnCollisionEnter.
            foreach (var b in bodies)
                foreach (var s in b.gameObject.GetComponents<SphereCollider>().Where(x => x.Live && !x.isTrigger))
                    foreach (var other in colliders)
                    {
                        if (other.isTrigger || other.attachedRigidbody == b || other == s) continue;
                        var p = other.ClosestPoint(s.WorldCenter);
                        var offset = s.WorldCenter - p;
                        bool inside = other is BoxCollider box && box.Contains(s.WorldCenter);
                        float dist = offset.magnitude;
                        if (!inside && dist >= s.WorldRadius) continue;
                        var n = inside ? -offset.normalized : offset.normalized;
                        if (other is SphereCollider) n = (s.WorldCenter - other.WorldCenter).normalized;
                        b.transform.position += n * (inside ? dist + s.WorldRadius : s.WorldRadius - dist);
                        var otherBody = other.attachedRigidbody;
                        var relative = b.velocity - (otherBody != null ? otherBody.velocity : Vector3.zero);
                        float into = Vector3.Dot(b.velocity, n);
                        if (into < 0) b.velocity -= n * into;
                        var key = (s, other);
                        contacts.Add(key);
                        if (!contactPairs.Contains(key))
                        {
                            Engine.SendToAll(s.gameObject, "OnCollisionEnter", new Collision { collider = other, relativeVelocity = relative });
                            Engine.SendToAll(other.gameObject, "OnCollisionEnter", new Collision { collider = s, relativeVelocity = -relative });
                        }
                    }
            contactPairs = contacts;
            UpdateTriggers(colliders);
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa) return (b.ClosestPoint(sa.WorldCenter) - sa.WorldCenter).magnitude <= sa.WorldRadius || (b is BoxCollider bb && bb.Contains(sa.WorldCenter));
            if (b is SphereCollider) return Overlap(b, a);
            // Two boxes are compared by their world-aligned bounds, so rotated boxes can report
            // overlap when only those bounds meet; Unity tests the exact shapes.
            return a.WorldBounds.Intersects(b.WorldBounds);
        }

        static void UpdateTriggers(List<Collider> colliders)
        {
            var now = new HashSet<(Collider, Collider)>();
            // Each collider's body and bounds once per step; pairs whose bounds miss cannot overlap.
            var body = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            var bounds = colliders.ToDictionary(c => c, c => c.WorldBounds);
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (body[a] == null && body[b] == null) continue;
                    if (body[a] != null && body[a] == body[b]) continue;
                    if (bounds[a].Intersects(bounds[b]) && Overlap(a, b)) now.Add((a, b));
                }
            // Unity also sends OnTriggerStay each step while a pair keeps overlapping; this stub
            // sends only enter and exit.
            foreach (var (a, b) in now.Where(p => !triggerPairs.Contains(p)).ToList())
            {
                Engine.SendToAll(a.gameObject, "OnTriggerEnter", b);
                Engine.SendToAll(b.gameObject, "OnTriggerEnter", a);
            }
            foreach (var (a, b) in triggerPairs.Where(p => !now.Contains(p)).ToList())
            {
                if (a.destroyed || b.destroyed) continue;
                Engine.SendToAll(a.gameObject, "OnTriggerExit", b);
                Engine.SendToAll(b.gameObject, "OnTriggerExit", a);
            }
            triggerPairs = now;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = float.MaxValue;
            foreach (var c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Raycast(ray, maxDistance, out var d, out var n, out var uv) && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = c, distance = d, normal = n, point = ray.origin + ray.direction * d, textureCoord = uv };
                }
            }
            return best < float.MaxValue;
        }
    }

    public struct PhysicsScene
    {
        /// <summary>Steps the physics by hand, messages included.</summary>
        public bool Simulate(float step) { Physics.Step(step); return true; }
    }
}
