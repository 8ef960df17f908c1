// Stand-in for Unity's physics (PhysX inside the engine): layers and LayerMask, Rigidbody,
// the Sphere, Capsule, Box and Mesh colliders, CharacterJoint (kept, not simulated),
// PhysicMaterial (kept, not used by the solver), raycasts, and a plain fixed-step solver:
// gravity, forces and drag move the bodies; a body's sphere and capsule colliders are pushed
// out of static colliders (no friction, no bounce, no rotation); OnCollisionEnter/Stay/Exit
// and OnTriggerEnter go to the scripts as Unity sends them. Own code, written from what the
// scripts call.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5,
    }

    public struct LayerMask
    {
        // Unity's built-in layers, and the game's own "Platform" in the first user slot.
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Platform", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", "",
        };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            // The layer names are a fixed table in this stub, whereas Unity reads them from the
            // project's layer settings; in both, a name that is not defined gives -1.
            return Array.IndexOf(names, layerName);
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_Drag;
        [SerializeField] bool m_UseGravity = true;
        [SerializeField] bool m_IsKinematic;

        Vector3 linear_velocity;
        Vector3 angular_velocity;
        Vector3 pending_force;
        Vector3 pending_acceleration;

        // Per step, filled by the solver.
        internal readonly List<Collider> own_colliders = new List<Collider>();
        internal Vector3 start_position;
        internal Vector3 end_position;
        internal Vector3 velocity_before_contacts;

        public Rigidbody() { Physics.bodies.Add(this); }

        public float mass
        {
            get { return m_Mass; }
            set { m_Mass = Mathf.Max(value, 1e-7f); }
        }

        public float drag
        {
            get { return m_Drag; }
            set { m_Drag = Mathf.Max(value, 0f); }
        }

        public bool useGravity
        {
            get { return m_UseGravity; }
            set { m_UseGravity = value; }
        }

        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }

        public Vector3 velocity
        {
            get { return linear_velocity; }
            set { linear_velocity = value; }
        }

        // Kept for the scripts; the stand-in has no rotation dynamics.
        public Vector3 angularVelocity
        {
            get { return angular_velocity; }
            set { angular_velocity = value; }
        }

        /// <summary>
        /// Writes the Transform at once in this stub. In Unity, setting Rigidbody.position moves
        /// the body in the physics scene, and the Transform follows only after the next physics
        /// step. The rotation setter below does the same here.
        /// </summary>
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        // Force and Acceleration act over the next step; Impulse and VelocityChange change the
        // velocity at once. A kinematic body ignores forces, as in Unity.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: pending_force += force; break;
                case ForceMode.Acceleration: pending_acceleration += force; break;
                case ForceMode.Impulse: linear_velocity += force / m_Mass; break;
                case ForceMode.VelocityChange: linear_velocity += force; break;
            }
        }

        // One step of motion: gravity and the forces added since the last step, then drag
        // (PhysX's v *= 1 - drag * dt, not below zero), then the position moves by v * dt.
        internal void Integrate(float dt)
        {
            start_position = transform.position;
            if (m_IsKinematic)
            {
                pending_force = pending_acceleration = Vector3.zero;
                end_position = start_position;
                return;
            }
            var v = linear_velocity;
            if (m_UseGravity) v += Physics.gravity * dt;
            v += (pending_force / m_Mass + pending_acceleration) * dt;
            pending_force = pending_acceleration = Vector3.zero;
            v *= Mathf.Max(0f, 1f - m_Drag * dt);
            linear_velocity = v;
            end_position = start_position + v * dt;
        }

        internal int Depth()
        {
            int d = 0;
            for (var t = transform.parent; t != null; t = t.parent) d++;
            return d;
        }
    }

    // What the solver and the raycasts see of a collider, in world space: a segment with a
    // radius (sphere, capsule), an oriented box, or a mesh's triangles.
    internal sealed class Shape
    {
        internal const int None = 0, Segment = 1, Box = 2, Mesh = 3;
        internal int kind;
        internal Vector3 a, b;
        internal float radius;
        internal Vector3 center;
        internal Quaternion rotation = Quaternion.identity;
        internal Vector3 half;
        internal MeshCollider mesh;
        internal Bounds bounds;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        [SerializeField] PhysicMaterial m_Material;

        internal readonly Shape shape = new Shape();
        internal Rigidbody body;          // attachedRigidbody, as found at the current step
        internal Vector3 start_center;    // where the collider's centre was at the step's start

        public Collider() { Physics.colliders.Add(this); }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        public PhysicMaterial sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        // The Rigidbody on this object or the nearest ancestor.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = (Rigidbody)t.gameObject.GetComponent(typeof(Rigidbody));
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal virtual void UpdateShape() { shape.kind = Shape.None; shape.bounds = new Bounds(transform.position, Vector3.zero); }

        internal static float MaxAbs(Vector3 v) { return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z))); }

        internal void SetSegment(Vector3 a, Vector3 b, float r)
        {
            shape.kind = Shape.Segment;
            shape.a = a;
            shape.b = b;
            shape.radius = r;
            shape.center = (a + b) * 0.5f;
            var e = new Vector3(r, r, r);
            var bb = new Bounds();
            bb.SetMinMax(Vector3.Min(a, b) - e, Vector3.Max(a, b) + e);
            shape.bounds = bb;
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override void UpdateShape()
        {
            var c = transform.TransformPoint(m_Center);
            SetSegment(c, c, Mathf.Abs(m_Radius) * MaxAbs(transform.lossyScale));
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }

        internal override void UpdateShape()
        {
            var t = transform;
            var s = t.lossyScale;
            float sx = Mathf.Abs(s.x), sy = Mathf.Abs(s.y), sz = Mathf.Abs(s.z);
            Vector3 axis;
            float along, across;
            switch (m_Direction)
            {
                case 0: axis = Vector3.right; along = sx; across = Mathf.Max(sy, sz); break;
                case 2: axis = Vector3.forward; along = sz; across = Mathf.Max(sx, sy); break;
                default: axis = Vector3.up; along = sy; across = Mathf.Max(sx, sz); break;
            }
            float r = Mathf.Abs(m_Radius) * across;
            float half = Mathf.Max(0f, Mathf.Abs(m_Height) * along * 0.5f - r);
            var c = t.TransformPoint(m_Center);
            var d = t.rotation * axis * half;
            SetSegment(c - d, c + d, r);
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override void UpdateShape()
        {
            var t = transform;
            var s = t.lossyScale;
            shape.kind = Shape.Box;
            shape.center = t.TransformPoint(m_Center);
            shape.rotation = t.rotation;
            shape.half = new Vector3(Mathf.Abs(m_Size.x * s.x), Mathf.Abs(m_Size.y * s.y), Mathf.Abs(m_Size.z * s.z)) * 0.5f;
            var r = shape.rotation;
            var ax = r * new Vector3(shape.half.x, 0f, 0f);
            var ay = r * new Vector3(0f, shape.half.y, 0f);
            var az = r * new Vector3(0f, 0f, shape.half.z);
            var e = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            shape.bounds = new Bounds(shape.center, e * 2f);
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] Mesh m_Mesh;

        // World-space triangles, rebuilt when the mesh or the transform changes.
        internal Vector3[] tri_v0 = new Vector3[0], tri_v1 = new Vector3[0], tri_v2 = new Vector3[0], tri_n = new Vector3[0];
        internal Vector3[] tri_min = new Vector3[0], tri_max = new Vector3[0];
        internal int tri_count;
        Mesh cached_mesh;
        int cached_version = -1;
        Vector3 cached_position, cached_scale;
        Quaternion cached_rotation;

        // When never set, the mesh of the object's MeshFilter, as Unity fills it in on AddComponent.
        public Mesh sharedMesh
        {
            // This stub reads the MeshFilter's mesh on every get, so a later change to the
            // filter's mesh shows up here, and assigning null falls back to the filter again. In
            // Unity, the filter's mesh is put into the collider once, when the collider is added.
            // Later changes to the filter do not reach it, and assigning null leaves the collider
            // with no mesh.
            get
            {
                if (m_Mesh == null)
                {
                    var filter = GetComponent<MeshFilter>();
                    if (filter != null) return filter.sharedMesh;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }

        internal override void UpdateShape()
        {
            var t = transform;
            var mesh = sharedMesh;
            var pos = t.position;
            var rot = t.rotation;
            var scale = t.lossyScale;
            if (mesh == null)
            {
                tri_count = 0;
                cached_mesh = null;
                shape.kind = Shape.None;
                shape.bounds = new Bounds(pos, Vector3.zero);
                return;
            }
            shape.kind = Shape.Mesh;
            shape.mesh = this;
            if (ReferenceEquals(mesh, cached_mesh) && mesh.version == cached_version
                && pos.Equals(cached_position) && rot.Equals(cached_rotation) && scale.Equals(cached_scale))
                return;
            cached_mesh = mesh;
            cached_version = mesh.version;
            cached_position = pos;
            cached_rotation = rot;
            cached_scale = scale;

            var verts = mesh.raw_vertices;
            var world = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++) world[i] = t.TransformPoint(verts[i]);
            var idx = mesh.raw_triangles;
            int n = idx.Length / 3;
            if (tri_v0.Length < n)
            {
                tri_v0 = new Vector3[n]; tri_v1 = new Vector3[n]; tri_v2 = new Vector3[n];
                tri_n = new Vector3[n]; tri_min = new Vector3[n]; tri_max = new Vector3[n];
            }
            tri_count = 0;
            Vector3 min = pos, max = pos;
            bool any = false;
            for (int i = 0; i < n; i++)
            {
                Vector3 v0 = world[idx[3 * i]], v1 = world[idx[3 * i + 1]], v2 = world[idx[3 * i + 2]];
                var cross = Vector3.Cross(v1 - v0, v2 - v0);
                float len = cross.magnitude;
                if (len < 1e-12f) continue;
                int k = tri_count++;
                tri_v0[k] = v0; tri_v1[k] = v1; tri_v2[k] = v2;
                tri_n[k] = cross / len;
                tri_min[k] = Vector3.Min(v0, Vector3.Min(v1, v2));
                tri_max[k] = Vector3.Max(v0, Vector3.Max(v1, v2));
                if (!any) { min = tri_min[k]; max = tri_max[k]; any = true; }
                else { min = Vector3.Min(min, tri_min[k]); max = Vector3.Max(max, tri_max[k]); }
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            shape.bounds = b;
        }
    }

    // Compiled for GameplayRagdoll; the stand-in does not simulate joints.
    public class CharacterJoint : Component
    {
        [SerializeField] bool m_EnableProjection;
        [SerializeField] bool m_EnableCollision;
        [SerializeField] float m_ProjectionDistance = 0.1f;

        public bool enableProjection { get { return m_EnableProjection; } set { m_EnableProjection = value; } }
        public bool enableCollision { get { return m_EnableCollision; } set { m_EnableCollision = value; } }
        public float projectionDistance { get { return m_ProjectionDistance; } set { m_ProjectionDistance = value; } }
    }

    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public Collider collider { get { return m_Collider; } }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        internal Collider m_ThisCollider, m_OtherCollider;
        internal float m_Separation;

        // Points out of the other collider, toward this one.
        public Vector3 normal { get { return m_Normal; } }
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];
        internal Vector3 m_RelativeVelocity;

        // The other collider, as seen from the script receiving the message.
        public Collider collider { get { return m_Collider; } }

        public ContactPoint[] contacts { get { return m_Contacts; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static readonly Vector3 default_gravity = new Vector3(0f, -9.81f, 0f);

        public static Vector3 gravity { get; set; } = default_gravity;

        // Colliders closer than this count as touching (Unity's two default contact offsets).
        internal const float contact_offset = 0.02f;
        // Rounding room for rays that start on a surface or end just at one.
        internal const float ray_slack = 1e-4f;
        const int solver_iterations = 8;

        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();

        // ---- contact memory ----
        sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) x, (Collider, Collider) y)
            {
                return ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2);
            }

            public int GetHashCode((Collider, Collider) p)
            {
                return RuntimeHelpers.GetHashCode(p.Item1) * 31 + RuntimeHelpers.GetHashCode(p.Item2);
            }
        }

        sealed class Touch
        {
            internal Rigidbody body;
            internal Collider mine, other;
            internal Vector3 point, normal;
            internal float separation;
            internal Vector3 relative_velocity;
        }

        static Dictionary<(Collider, Collider), Touch> touching = new Dictionary<(Collider, Collider), Touch>(new PairComparer());
        static Dictionary<(Collider, Collider), Touch> touching_next = new Dictionary<(Collider, Collider), Touch>(new PairComparer());
        static HashSet<(Collider, Collider)> overlapping = new HashSet<(Collider, Collider)>(new PairComparer());
        static HashSet<(Collider, Collider)> overlapping_next = new HashSet<(Collider, Collider)>(new PairComparer());

        static readonly List<Collider> live = new List<Collider>();
        static readonly List<Collider> solids = new List<Collider>();
        static readonly List<Collider> triggers = new List<Collider>();
        static readonly List<Rigidbody> moving = new List<Rigidbody>();
        static readonly List<Collider> candidates = new List<Collider>();

        struct Message
        {
            internal GameObject target;
            internal string name;
            internal object arg;
        }

        static readonly List<Message> messages = new List<Message>();

        // A fresh world: default gravity, no remembered contacts.
        internal static void Reset()
        {
            gravity = default_gravity;
            touching.Clear();
            touching_next.Clear();
            overlapping.Clear();
            overlapping_next.Clear();
            messages.Clear();
            Prune();
        }

        internal static bool IsLive(Collider c)
        {
            var go = c.gameObject;
            return !c.destroyed && !ReferenceEquals(go, null) && c.enabled && go.activeInHierarchy;
        }

        static bool IsLive(Rigidbody rb)
        {
            var go = rb.gameObject;
            return !rb.destroyed && !ReferenceEquals(go, null) && go.activeInHierarchy;
        }

        static void Prune()
        {
            colliders.RemoveAll(c => c.destroyed || (!ReferenceEquals(c.gameObject, null) && c.gameObject.destroyed));
            bodies.RemoveAll(b => b.destroyed || (!ReferenceEquals(b.gameObject, null) && b.gameObject.destroyed));
        }

        // ---- raycasts ----
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            float len = direction.magnitude;
            if (len < 1e-12f || !(maxDistance >= 0f)) return false;
            var dir = direction / len;
            for (int i = 0; i < colliders.Count; i++)
            {
                var c = colliders[i];
                RaycastHit h;
                if (!Hittable(c, layerMask) || !RayCollider(c, origin, dir, maxDistance, out h)) continue;
                if (!found || h.m_Distance < hitInfo.m_Distance) { hitInfo = h; found = true; }
            }
            return found;
        }

        // Every collider the ray passes into, one hit each, nearest first.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-12f || !(maxDistance >= 0f)) return hits.ToArray();
            var dir = direction / len;
            for (int i = 0; i < colliders.Count; i++)
            {
                var c = colliders[i];
                RaycastHit h;
                if (Hittable(c, layerMask) && RayCollider(c, origin, dir, maxDistance, out h)) hits.Add(h);
            }
            // The hits are sorted by distance in this stub; Unity documents no order for the
            // results of RaycastAll.
            hits.Sort((x, y) => x.m_Distance.CompareTo(y.m_Distance));
            return hits.ToArray();
        }

        static bool Hittable(Collider c, int layerMask)
        {
            if (c.destroyed || ReferenceEquals(c.gameObject, null) || !c.enabled) return false;
            int layer = c.gameObject.layer;
            if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0) return false;
            return c.gameObject.activeInHierarchy;
        }

        // A ray starting inside a sphere, capsule or box does not hit it, as in Unity; mesh
        // triangles are hit from either side, the normal facing the ray.
        static bool RayCollider(Collider c, Vector3 o, Vector3 d, float max, out RaycastHit hit)
        {
            hit = new RaycastHit();
            c.UpdateShape();
            var s = c.shape;
            if (s.kind == Shape.None) return false;
            float t0, t1;
            if (!RayBounds(o, d, max, s.bounds, out t0, out t1)) return false;
            float t;
            Vector3 n;
            bool ok;
            switch (s.kind)
            {
                case Shape.Segment: ok = Geo.RayCapsule(o, d, s.a, s.b, s.radius, out t, out n); break;
                case Shape.Box: ok = Geo.RayBox(o, d, s.center, s.rotation, s.half, out t, out n); break;
                default: ok = RayMesh(s.mesh, o, d, max, o + d * t0, o + d * t1, out t, out n); break;
            }
            if (!ok || t > max + ray_slack) return false;
            hit.m_Point = o + d * t;
            hit.m_Normal = n;
            hit.m_Distance = t;
            hit.m_Collider = c;
            return true;
        }

        // The part [t0, t1] of the ray inside the box (slightly grown), if any.
        static bool RayBounds(Vector3 o, Vector3 d, float max, Bounds b, out float t0, out float t1)
        {
            Vector3 lo = b.min, hi = b.max;
            t0 = 0f;
            t1 = max;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i];
                if (Mathf.Abs(di) < 1e-12f)
                {
                    if (oi < lo[i] - 1e-4f || oi > hi[i] + 1e-4f) return false;
                    continue;
                }
                float a = (lo[i] - 1e-4f - oi) / di, c = (hi[i] + 1e-4f - oi) / di;
                if (a > c) { float tmp = a; a = c; c = tmp; }
                if (a > t0) t0 = a;
                if (c < t1) t1 = c;
                if (t0 > t1) return false;
            }
            return true;
        }

        // p0 and p1: where the ray enters and leaves the mesh's bounds; triangles whose boxes miss
        // that stretch are skipped.
        static bool RayMesh(MeshCollider m, Vector3 o, Vector3 d, float max, Vector3 p0, Vector3 p1, out float best, out Vector3 normal)
        {
            best = max + ray_slack;
            normal = Vector3.zero;
            bool found = false;
            const float eps = 1e-3f;
            float lox = Mathf.Min(p0.x, p1.x) - eps, loy = Mathf.Min(p0.y, p1.y) - eps, loz = Mathf.Min(p0.z, p1.z) - eps;
            float hix = Mathf.Max(p0.x, p1.x) + eps, hiy = Mathf.Max(p0.y, p1.y) + eps, hiz = Mathf.Max(p0.z, p1.z) + eps;
            var tmin = m.tri_min;
            var tmax = m.tri_max;
            for (int i = 0; i < m.tri_count; i++)
            {
                if (tmin[i].x > hix || tmax[i].x < lox || tmin[i].y > hiy || tmax[i].y < loy || tmin[i].z > hiz || tmax[i].z < loz) continue;
                float t;
                if (!Geo.RayTriangle(o, d, m.tri_v0[i], m.tri_v1[i], m.tri_v2[i], out t) || t > best) continue;
                best = t;
                var n = m.tri_n[i];
                // A triangle facing away from the ray is hit too, and its normal is flipped toward
                // the ray. Unity, with Physics.queriesHitBackfaces at its default of false, skips
                // the back faces of mesh colliders.
                normal = Vector3.Dot(n, d) > 0f ? -n : n;
                found = true;
            }
            return found;
        }

        // ---- the step ----
        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            Prune();

            live.Clear();
            solids.Clear();
            triggers.Clear();
            moving.Clear();
            foreach (var rb in bodies) rb.own_colliders.Clear();
            foreach (var c in colliders)
            {
                if (!IsLive(c)) continue;
                c.UpdateShape();
                c.body = c.attachedRigidbody;
                c.start_center = c.shape.center;
                live.Add(c);
                if (c.isTrigger) triggers.Add(c);
                if (c.body != null) c.body.own_colliders.Add(c);
                else if (!c.isTrigger) solids.Add(c);
            }

            foreach (var rb in bodies)
                if (IsLive(rb))
                {
                    rb.Integrate(dt);
                    moving.Add(rb);
                }

            touching_next.Clear();
            foreach (var rb in moving)
                if (!rb.isKinematic) Collide(rb);

            // Bodies nearer the root first, so that a child body's world position is the last word.
            moving.Sort((x, y) => x.Depth().CompareTo(y.Depth()));
            foreach (var rb in moving)
            {
                if (rb.isKinematic || rb.end_position.Equals(rb.start_position)) continue;
                rb.transform.position = rb.end_position;
            }
            foreach (var rb in moving)
                if (!rb.isKinematic)
                    foreach (var c in rb.own_colliders) c.UpdateShape();

            FindTriggers();
            QueueCollisionMessages();
            Dispatch();
        }

        // Pushes a body's solid colliders out of the static solids it ends the step in, removing
        // the velocity into each surface; then records what it touches.
        static void Collide(Rigidbody rb)
        {
            var own = rb.own_colliders;
            bool has_solid = false;
            foreach (var c in own) if (!c.isTrigger && c.shape.kind != Shape.None) { has_solid = true; break; }
            if (!has_solid) return;

            var offset = rb.end_position - rb.start_position;
            var v = rb.velocity;
            rb.velocity_before_contacts = v;

            // Static solids near where the body's colliders sweep this step.
            float reach = contact_offset;
            var sweep = new Bounds();
            bool first = true;
            foreach (var c in own)
            {
                if (c.isTrigger || c.shape.kind == Shape.None) continue;
                reach = Mathf.Max(reach, c.shape.radius + contact_offset);
                var b0 = c.shape.bounds;
                var b1 = new Bounds(b0.center + offset, b0.size);
                if (first) { sweep = b0; first = false; } else sweep.Encapsulate(b0);
                sweep.Encapsulate(b1);
            }
            sweep.Expand(2f * reach);
            candidates.Clear();
            // Only colliders with no Rigidbody can be candidates. Two bodies in this stub pass
            // through each other and send no collision messages to each other, while Unity
            // resolves and reports contacts between bodies.
            foreach (var s in solids)
                if (s.shape.kind != Shape.None && s.shape.bounds.Intersects(sweep)) candidates.Add(s);
            if (candidates.Count == 0) return;

            for (int iter = 0; iter < solver_iterations; iter++)
            {
                Contact deepest = new Contact();
                deepest.depth = 1e-5f;
                bool found = false;
                foreach (var c in own)
                {
                    if (c.isTrigger || c.shape.kind == Shape.None) continue;
                    foreach (var s in candidates)
                    {
                        Contact k, combined;
                        if (!Touching(c, offset, s, out k, out combined)) continue;
                        if (k.depth > deepest.depth) { deepest = k; found = true; }
                    }
                }
                if (!found) break;
                offset += deepest.normal * deepest.depth;
                float vn = Vector3.Dot(v, deepest.normal);
                if (vn < 0f) v -= deepest.normal * vn;
            }

            foreach (var c in own)
            {
                if (c.isTrigger || c.shape.kind == Shape.None) continue;
                foreach (var s in candidates)
                {
                    Contact k, combined;
                    if (!Touching(c, offset, s, out k, out combined)) continue;
                    float vn = Vector3.Dot(v, combined.normal);
                    if (vn < 0f) v -= combined.normal * vn;
                    touching_next[(c, s)] = new Touch
                    {
                        body = rb,
                        mine = c,
                        other = s,
                        point = combined.point,
                        normal = combined.normal,
                        separation = -combined.depth,
                        relative_velocity = -rb.velocity_before_contacts,
                    };
                }
            }

            rb.velocity = v;
            rb.end_position = rb.start_position + offset;
        }

        internal struct Contact
        {
            internal float depth;      // penetration; negative while apart but within the contact offset
            internal Vector3 normal;   // out of the static collider, toward the body
            internal Vector3 point;    // on the static collider's surface
            internal bool face;
        }

        // The body collider c, moved by offset from where it was at the step's start, against the
        // static solid s. deepest: the single deepest contact (for a mesh, its deepest triangle);
        // combined: the one contact reported for the pair.
        static bool Touching(Collider c, Vector3 offset, Collider s, out Contact deepest, out Contact combined)
        {
            deepest = combined = new Contact();
            Vector3 a0, b0;
            float r;
            BodySegment(c, out a0, out b0, out r);
            Vector3 a = a0 + offset, b = b0 + offset;
            var ss = s.shape;
            bool ok;
            switch (ss.kind)
            {
                case Shape.Segment: ok = Geo.SegmentSegmentContact(a, b, r, ss.a, ss.b, ss.radius, a0, b0, out deepest); combined = deepest; break;
                case Shape.Box: ok = Geo.SegmentBoxContact(a, b, r, ss.center, ss.rotation, ss.half, a0, b0, out deepest); combined = deepest; break;
                case Shape.Mesh: ok = MeshContact(ss.mesh, a0, b0, a, b, r, out deepest, out combined); break;
                default: ok = false; break;
            }
            return ok && deepest.depth > -contact_offset;
        }

        // The body side as a segment with a radius: spheres and capsules as they are, a box as the
        // capsule along its longest axis (a plain approximation), a mesh as the sphere around its bounds.
        static void BodySegment(Collider c, out Vector3 a, out Vector3 b, out float r)
        {
            var s = c.shape;
            if (s.kind == Shape.Segment) { a = s.a; b = s.b; r = s.radius; return; }
            if (s.kind == Shape.Box)
            {
                var h = s.half;
                int axis = h.x >= h.y && h.x >= h.z ? 0 : (h.y >= h.z ? 1 : 2);
                Vector3 dir = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
                float len = h[axis];
                r = axis == 0 ? Mathf.Max(h.y, h.z) : axis == 1 ? Mathf.Max(h.x, h.z) : Mathf.Max(h.x, h.y);
                var d = s.rotation * dir * Mathf.Max(0f, len - r);
                a = s.center - d;
                b = s.center + d;
                return;
            }
            a = b = s.bounds.center;
            r = s.bounds.extents.magnitude;
        }

        // The triangles of one mesh collider against a moving segment: each triangle is solid on
        // the side the body came from, so a fast body cannot pass through thin ground. The pair's
        // contact is the deepest one; its normal is the weighted mean of the face contacts' normals,
        // or the deepest edge contact's normal when no face is touched.
        static bool MeshContact(MeshCollider m, Vector3 a0, Vector3 b0, Vector3 a, Vector3 b, float r, out Contact deepest, out Contact combined)
        {
            deepest = combined = new Contact();
            float reach = r + contact_offset;
            var e = new Vector3(reach, reach, reach);
            var lo = Vector3.Min(Vector3.Min(a, b), Vector3.Min(a0, b0)) - e;
            var hi = Vector3.Max(Vector3.Max(a, b), Vector3.Max(a0, b0)) + e;
            var mb = m.shape.bounds;
            Vector3 mlo = mb.min, mhi = mb.max;
            if (lo.x > mhi.x || hi.x < mlo.x || lo.y > mhi.y || hi.y < mlo.y || lo.z > mhi.z || hi.z < mlo.z) return false;

            bool found = false;
            Vector3 face_sum = Vector3.zero;
            bool any_face = false;
            for (int i = 0; i < m.tri_count; i++)
            {
                Vector3 tlo = m.tri_min[i], thi = m.tri_max[i];
                if (lo.x > thi.x || hi.x < tlo.x || lo.y > thi.y || hi.y < tlo.y || lo.z > thi.z || hi.z < tlo.z) continue;
                Contact k;
                if (!Geo.SegmentTriangleContact(a, b, r, a0, b0, m.tri_v0[i], m.tri_v1[i], m.tri_v2[i], m.tri_n[i], contact_offset, out k)) continue;
                if (!found || k.depth > deepest.depth) deepest = k;
                found = true;
                if (k.face)
                {
                    face_sum += k.normal * (k.depth + contact_offset + 1e-4f);
                    any_face = true;
                }
            }
            if (!found) return false;
            combined = deepest;
            if (any_face && face_sum.sqrMagnitude > 1e-20f) combined.normal = face_sum.normalized;
            return true;
        }

        // ---- triggers ----
        // A body's collider overlapping a trigger, or a body's trigger overlapping any collider
        // not on the same body: OnTriggerEnter once, when the overlap starts.
        static void FindTriggers()
        {
            overlapping_next.Clear();
            foreach (var rb in moving)
            {
                foreach (var c in rb.own_colliders)
                {
                    if (c.shape.kind == Shape.None) continue;
                    var list = c.isTrigger ? live : triggers;
                    foreach (var other in list)
                    {
                        if (ReferenceEquals(other, c) || ReferenceEquals(other.body, rb) || other.shape.kind == Shape.None) continue;
                        var key = Key(c, other);
                        if (overlapping_next.Contains(key)) continue;
                        if (!Overlap(c, other)) continue;
                        overlapping_next.Add(key);
                        if (!overlapping.Contains(key)) QueueTrigger(c, other);
                    }
                }
            }
            // An overlap that ends is dropped from the set without a message. This stub sends
            // neither OnTriggerStay nor OnTriggerExit, unlike Unity, which sends both.
            var swap = overlapping;
            overlapping = overlapping_next;
            overlapping_next = swap;
        }

        static (Collider, Collider) Key(Collider x, Collider y)
        {
            return x.GetInstanceID() < y.GetInstanceID() ? (x, y) : (y, x);
        }

        static bool Overlap(Collider c, Collider other)
        {
            var s = c.shape;
            var o = other.shape;
            // In this stub, a mesh or box collider on the body is tested only by its world
            // bounding box, except a box against a sphere or capsule. It can therefore report an
            // overlap before the shapes touch, where Unity tests the exact shapes.
            if (s.kind == Shape.Mesh) return s.bounds.Intersects(o.bounds);
            if (s.kind == Shape.Box)
            {
                if (o.kind == Shape.Segment) return Geo.SegmentBoxDistance(o.a, o.b, s.center, s.rotation, s.half) <= o.radius;
                return s.bounds.Intersects(o.bounds);
            }
            Vector3 a, b;
            float r;
            BodySegment(c, out a, out b, out r);
            var lo = Vector3.Min(Vector3.Min(a, b), c.start_center) - new Vector3(r, r, r);
            var hi = Vector3.Max(Vector3.Max(a, b), c.start_center) + new Vector3(r, r, r);
            var swept = new Bounds();
            swept.SetMinMax(lo, hi);
            if (!swept.Intersects(o.bounds)) return false;
            // The collider where it ends the step, and the path of its centre through the step.
            var mid = (a + b) * 0.5f;
            return SegmentOverlaps(a, b, r, other) || SegmentOverlaps(c.start_center, mid, r, other);
        }

        static bool SegmentOverlaps(Vector3 a, Vector3 b, float r, Collider other)
        {
            var o = other.shape;
            switch (o.kind)
            {
                case Shape.Segment:
                    {
                        Vector3 p, q;
                        float d = Geo.SegmentSegment(a, b, o.a, o.b, out p, out q);
                        return d <= r + o.radius;
                    }
                case Shape.Box:
                    return Geo.SegmentBoxDistance(a, b, o.center, o.rotation, o.half) <= r;
                case Shape.Mesh:
                    {
                        var m = o.mesh;
                        var e = new Vector3(r, r, r);
                        var lo = Vector3.Min(a, b) - e;
                        var hi = Vector3.Max(a, b) + e;
                        for (int i = 0; i < m.tri_count; i++)
                        {
                            Vector3 tlo = m.tri_min[i], thi = m.tri_max[i];
                            if (lo.x > thi.x || hi.x < tlo.x || lo.y > thi.y || hi.y < tlo.y || lo.z > thi.z || hi.z < tlo.z) continue;
                            Vector3 p, q;
                            bool face;
                            if (Geo.SegmentTriangle(a, b, m.tri_v0[i], m.tri_v1[i], m.tri_v2[i], m.tri_n[i], out p, out q, out face) <= r) return true;
                        }
                        return false;
                    }
            }
            return false;
        }

        // ---- messages ----
        static void QueueTrigger(Collider c, Collider other)
        {
            Queue(other.gameObject, "OnTriggerEnter", c);
            var orb = other.body;
            if (orb != null && !ReferenceEquals(orb.gameObject, other.gameObject)) Queue(orb.gameObject, "OnTriggerEnter", c);
            Queue(c.gameObject, "OnTriggerEnter", other);
            var rb = c.body;
            if (rb != null && !ReferenceEquals(rb.gameObject, c.gameObject)) Queue(rb.gameObject, "OnTriggerEnter", other);
        }

        static void QueueCollisionMessages()
        {
            foreach (var pair in touching)
                if (!touching_next.ContainsKey(pair.Key)) QueueCollision(pair.Value, "OnCollisionExit", false);
            foreach (var pair in touching_next)
                QueueCollision(pair.Value, touching.ContainsKey(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter", true);
            var swap = touching;
            touching = touching_next;
            touching_next = swap;
        }

        static void QueueCollision(Touch t, string name, bool with_contact)
        {
            var to_body = new Collision { m_Collider = t.other, m_RelativeVelocity = t.relative_velocity };
            var to_other = new Collision { m_Collider = t.mine, m_RelativeVelocity = -t.relative_velocity };
            if (with_contact)
            {
                // Each pair gets a single contact point in this stub, where Unity can report
                // several points for one collision.
                to_body.m_Contacts = new[] { new ContactPoint { m_Point = t.point, m_Normal = t.normal, m_ThisCollider = t.mine, m_OtherCollider = t.other, m_Separation = t.separation } };
                to_other.m_Contacts = new[] { new ContactPoint { m_Point = t.point, m_Normal = -t.normal, m_ThisCollider = t.other, m_OtherCollider = t.mine, m_Separation = t.separation } };
            }
            Queue(t.body.gameObject, name, to_body);
            Queue(t.other.gameObject, name, to_other);
        }

        static void Queue(GameObject target, string name, object arg)
        {
            if (ReferenceEquals(target, null)) return;
            messages.Add(new Message { target = target, name = name, arg = arg });
        }

        // Sent to every script on the object, disabled ones too (as Unity does), while it is alive.
        static void Dispatch()
        {
            if (messages.Count == 0) return;
            var list = messages.ToArray();
            messages.Clear();
            foreach (var m in list)
            {
                if (m.target.destroyed) continue;
                foreach (var comp in m.target.components.ToArray())
                    if (comp is MonoBehaviour mb && World.Live(mb)) World.Send(mb, m.name, m.arg);
            }
        }
    }

    // Closest points, contacts and ray tests for segments (spheres, capsules), boxes and triangles.
    internal static class Geo
    {
        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b, out float t)
        {
            var ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            t = len2 < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        // Closest points of segments p1q1 and p2q2; returns their distance.
        internal static float SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            float s, t;
            var d1 = q1 - p1;
            var d2 = q2 - p2;
            var r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            const float eps = 1e-12f;
            if (a <= eps && e <= eps)
            {
                c1 = p1;
                c2 = p2;
                return (c1 - c2).magnitude;
            }
            if (a <= eps)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > eps * a * e ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2).magnitude;
        }

        // Closest point of triangle abc to p; face tells whether it lies inside the triangle
        // (p projects into it) rather than on an edge or a corner.
        internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, out bool face)
        {
            face = false;
            var ab = b - a;
            var ac = c - a;
            var ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            var bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            var cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            face = true;
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        // Closest points of segment ab and triangle v0v1v2 (unit normal n); returns their distance.
        internal static float SegmentTriangle(Vector3 a, Vector3 b, Vector3 v0, Vector3 v1, Vector3 v2, Vector3 n, out Vector3 P, out Vector3 Q, out bool face)
        {
            P = a;
            Q = ClosestOnTriangle(a, v0, v1, v2, out face);
            float best = (a - Q).sqrMagnitude;
            if ((b - a).sqrMagnitude < 1e-12f) return Mathf.Sqrt(best);

            bool f;
            var q = ClosestOnTriangle(b, v0, v1, v2, out f);
            float d = (b - q).sqrMagnitude;
            if (d < best - 1e-6f || (d <= best + 1e-6f && f && !face)) { best = d; P = b; Q = q; face = f; }

            float sa = Vector3.Dot(a - v0, n), sb = Vector3.Dot(b - v0, n);
            if (sa * sb <= 0f && sa != sb)
            {
                var x = a + (b - a) * (sa / (sa - sb));
                var qx = ClosestOnTriangle(x, v0, v1, v2, out f);
                if ((x - qx).sqrMagnitude < 1e-10f) { P = Q = x; face = true; return 0f; }
            }

            Vector3 c1, c2;
            float e0 = SegmentSegment(a, b, v0, v1, out c1, out c2);
            if (e0 * e0 < best - 1e-6f) { best = e0 * e0; P = c1; Q = c2; face = false; }
            float e1 = SegmentSegment(a, b, v1, v2, out c1, out c2);
            if (e1 * e1 < best - 1e-6f) { best = e1 * e1; P = c1; Q = c2; face = false; }
            float e2 = SegmentSegment(a, b, v2, v0, out c1, out c2);
            if (e2 * e2 < best - 1e-6f) { best = e2 * e2; P = c1; Q = c2; face = false; }
            return Mathf.Sqrt(best);
        }

        // A moving segment with radius r (now ab, at the step's start a0b0) against one triangle.
        // The triangle is solid on the side the segment's centre started on; if the segment ends
        // the step past its plane, having crossed it on the triangle, it is pushed back out along
        // the normal however far it went.
        internal static bool SegmentTriangleContact(Vector3 a, Vector3 b, float r, Vector3 a0, Vector3 b0,
            Vector3 v0, Vector3 v1, Vector3 v2, Vector3 n, float margin, out Physics.Contact k)
        {
            k = new Physics.Contact();
            var c0 = (a0 + b0) * 0.5f;
            var N = Vector3.Dot(c0 - v0, n) >= 0f ? n : -n;
            float da = Vector3.Dot(a - v0, N), db = Vector3.Dot(b - v0, N);

            Vector3 P, Q;
            bool face;
            float dist = SegmentTriangle(a, b, v0, v1, v2, N, out P, out Q, out face);

            if (da >= 0f && db >= 0f)
            {
                if (dist >= r + margin) return false;
                k.depth = r - dist;
                k.point = Q;
                k.face = face;
                k.normal = face || dist < 1e-6f ? N : (P - Q) / dist;
                return true;
            }

            // Part of the segment is behind the plane.
            bool a_deeper = da <= db;
            var e = a_deeper ? a : b;
            var e0 = a_deeper ? a0 : b0;
            float de = Mathf.Min(da, db);
            float de0 = Vector3.Dot(e0 - v0, N);
            bool accept;
            if (de0 >= 0f)
            {
                // Crossed the plane during the step: through this triangle? (Crossing the plane
                // beside it, as past a lip where the next triangle's plane is, is no contact.)
                var x = e0 + (e - e0) * (de0 / (de0 - de));
                bool through;
                var qx = ClosestOnTriangle(x, v0, v1, v2, out through);
                accept = through || (x - qx).sqrMagnitude < 1e-6f;
            }
            else
            {
                // Already across at the start (a turned capsule): only if it goes through the triangle.
                accept = dist < 1e-6f;
            }
            if (accept)
            {
                k.depth = r - de;
                k.normal = N;
                k.point = e - N * de;
                k.face = true;
                return true;
            }
            if (dist >= r + margin) return false;
            k.depth = r - dist;
            k.point = Q;
            k.face = false;
            k.normal = dist < 1e-6f ? N : (P - Q) / dist;
            return true;
        }

        // A body segment against a static sphere or capsule (segment pq, radius R).
        internal static bool SegmentSegmentContact(Vector3 a, Vector3 b, float r, Vector3 p, Vector3 q, float R, Vector3 a0, Vector3 b0, out Physics.Contact k)
        {
            k = new Physics.Contact();
            Vector3 c1, c2;
            float d = SegmentSegment(a, b, p, q, out c1, out c2);
            if (d >= r + R + Physics.contact_offset) return false;
            Vector3 n;
            if (d > 1e-6f) n = (c1 - c2) / d;
            else
            {
                var from = (a0 + b0) * 0.5f - c2;
                n = from.sqrMagnitude > 1e-12f ? from.normalized : Vector3.up;
            }
            k.depth = r + R - d;
            k.normal = n;
            k.point = c2 + n * R;
            k.face = true;
            return true;
        }

        static Vector3 ClampBox(Vector3 p, Vector3 h)
        {
            return new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z));
        }

        // Closest points of a segment and a box, in the box's frame (alternating projections onto
        // the two convex sets; exact for a point).
        static float SegmentBoxLocal(Vector3 la, Vector3 lb, Vector3 h, out Vector3 P, out Vector3 Q, out float t)
        {
            bool point = (lb - la).sqrMagnitude < 1e-12f;
            t = 0.5f;
            P = point ? la : (la + lb) * 0.5f;
            Q = ClampBox(P, h);
            if (!point)
                for (int i = 0; i < 12; i++)
                {
                    var next = ClosestOnSegment(Q, la, lb, out t);
                    Q = ClampBox(next, h);
                    if ((next - P).sqrMagnitude < 1e-14f) { P = next; break; }
                    P = next;
                }
            else t = 0f;
            return (P - Q).magnitude;
        }

        internal static float SegmentBoxDistance(Vector3 a, Vector3 b, Vector3 center, Quaternion rot, Vector3 h)
        {
            var inv = Quaternion.Inverse(rot);
            Vector3 P, Q;
            float t;
            return SegmentBoxLocal(inv * (a - center), inv * (b - center), h, out P, out Q, out t);
        }

        // A body segment against a static box; a segment centre that went inside during the step
        // is pushed back out through the face it came in by.
        internal static bool SegmentBoxContact(Vector3 a, Vector3 b, float r, Vector3 center, Quaternion rot, Vector3 h, Vector3 a0, Vector3 b0, out Physics.Contact k)
        {
            k = new Physics.Contact();
            var inv = Quaternion.Inverse(rot);
            var la = inv * (a - center);
            var lb = inv * (b - center);
            Vector3 P, Q;
            float t;
            float d = SegmentBoxLocal(la, lb, h, out P, out Q, out t);
            if (d >= r + Physics.contact_offset) return false;
            Vector3 ln;
            float depth;
            if (d > 1e-6f)
            {
                ln = (P - Q) / d;
                depth = r - d;
            }
            else
            {
                var P0 = inv * (Vector3.LerpUnclamped(a0, b0, t) - center);
                int axis = -1;
                float entry = float.NegativeInfinity;
                for (int i = 0; i < 3; i++)
                {
                    if (Mathf.Abs(P0[i]) <= h[i]) continue;
                    float delta = P[i] - P0[i];
                    if (Mathf.Abs(delta) < 1e-12f) continue;
                    float s = (Mathf.Sign(P0[i]) * h[i] - P0[i]) / delta;
                    if (s > entry) { entry = s; axis = i; }
                }
                float sign;
                if (axis >= 0) sign = Mathf.Sign(P0[axis]);
                else
                {
                    axis = 0;
                    float least = float.PositiveInfinity;
                    for (int i = 0; i < 3; i++)
                    {
                        float room = h[i] - Mathf.Abs(P[i]);
                        if (room < least) { least = room; axis = i; }
                    }
                    sign = Mathf.Sign(P[axis]);
                }
                ln = Vector3.zero;
                ln[axis] = sign;
                depth = r + h[axis] - sign * P[axis];
                Q = P;
                Q[axis] = sign * h[axis];
            }
            k.depth = depth;
            k.normal = rot * ln;
            k.point = center + rot * Q;
            k.face = true;
            return true;
        }

        // ---- rays (d is unit length) ----
        internal static bool RayTriangle(Vector3 o, Vector3 d, Vector3 v0, Vector3 v1, Vector3 v2, out float t)
        {
            t = 0f;
            var e1 = v1 - v0;
            var e2 = v2 - v0;
            var p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            var s = o - v0;
            float u = Vector3.Dot(s, p) * inv;
            if (u < -1e-6f || u > 1f + 1e-6f) return false;
            var q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < -1e-6f || u + v > 1f + 1e-6f) return false;
            t = Vector3.Dot(e2, q) * inv;
            if (t < 0f && t > -Physics.ray_slack) t = 0f;
            return t >= 0f;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            var oc = o - c;
            float b = Vector3.Dot(oc, d);
            float cc = Vector3.Dot(oc, oc) - r * r;
            float h = b * b - cc;
            if (h < 0f) return false;
            t = -b - Mathf.Sqrt(h);
            return t >= 0f;
        }

        // Sphere when a == b. No hit from inside.
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity;
            n = Vector3.zero;
            float s;
            if ((o - ClosestOnSegment(o, a, b, out s)).sqrMagnitude <= r * r) return false;
            bool found = false;
            float ts;
            if (RaySphere(o, d, a, r, out ts) && ts < t) { t = ts; found = true; }
            if ((b - a).sqrMagnitude > 1e-12f)
            {
                if (RaySphere(o, d, b, r, out ts) && ts < t) { t = ts; found = true; }
                var ba = b - a;
                var oa = o - a;
                float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
                float rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
                float A = baba - bard * bard;
                if (A > 1e-12f)
                {
                    float B = baba * rdoa - baoa * bard;
                    float C = baba * oaoa - baoa * baoa - r * r * baba;
                    float h = B * B - A * C;
                    if (h >= 0f)
                    {
                        float tc = (-B - Mathf.Sqrt(h)) / A;
                        float y = baoa + tc * bard;
                        if (tc >= 0f && y > 0f && y < baba && tc < t) { t = tc; found = true; }
                    }
                }
            }
            if (!found) return false;
            var hit = o + d * t;
            var axis_point = ClosestOnSegment(hit, a, b, out s);
            var off = hit - axis_point;
            n = off.sqrMagnitude > 1e-12f ? off.normalized : -d;
            return true;
        }

        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 center, Quaternion rot, Vector3 h, out float t, out Vector3 n)
        {
            t = 0f;
            n = Vector3.zero;
            var inv = Quaternion.Inverse(rot);
            var lo = inv * (o - center);
            var ld = inv * d;
            if (Mathf.Abs(lo.x) <= h.x && Mathf.Abs(lo.y) <= h.y && Mathf.Abs(lo.z) <= h.z) return false;
            float tnear = float.NegativeInfinity, tfar = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ld[i]) < 1e-12f)
                {
                    if (Mathf.Abs(lo[i]) > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tnear) { tnear = t1; axis = i; }
                if (t2 < tfar) tfar = t2;
                if (tnear > tfar) return false;
            }
            if (axis < 0 || tnear < 0f) return false;
            t = tnear;
            var ln = Vector3.zero;
            ln[axis] = ld[axis] > 0f ? -1f : 1f;
            n = rot * ln;
            return true;
        }
    }
}
