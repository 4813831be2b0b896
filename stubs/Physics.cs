// A stand-in for the Unity engine, written for this project; not Unity's code.
// Plain physics: colliders are axis-aligned boxes in world space (rotation ignored), the ground is
// the plane y = 0, rays hit colliders only. Also the NavMesh stand-in (straight paths).

using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, no body is simulated here: a Rigidbody carries nothing, gravity is stored but
    /// applied to nothing, and a CharacterController stops only at the ground plane. Casts and the
    /// trigger pass all scan one list of registered colliders.
    /// </summary>
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4,
    }

    public class Collider : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger { get; set; }

        // The world-space box: center and half extents.
        internal virtual void GetBox(out Vector3 center, out Vector3 extents)
        {
            center = transform.position;
            extents = Vector3.zero;
        }

        internal bool IsQueryable()
        {
            return !m_Destroyed && m_Enabled && m_GameObject.activeInHierarchy;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public Vector3 size { get; set; } = Vector3.one;

        internal override void GetBox(out Vector3 worldCenter, out Vector3 extents)
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            worldCenter = t.position + Vector3.Scale(center, scale);
            Vector3 s = Vector3.Scale(size, scale) * 0.5f;
            extents = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        }
    }

    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;

        public float radius { get; set; } = 0.5f;

        public Vector3 center { get; set; } = Vector3.zero;

        // On the ground plane (y = 0).
        public bool isGrounded => transform.position.y <= 1e-4f;

        /// <summary>
        /// Only the ground plane stops the motion. Walls and other colliders are passed through,
        /// and Sides or Above are never returned. Unity instead slides the controller along
        /// colliders and sets isGrounded from the last Move, while here isGrounded reads the height
        /// alone.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !m_GameObject.activeInHierarchy)
            {
                Debug.LogWarning("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            Vector3 p = transform.position + motion;
            CollisionFlags flags = CollisionFlags.None;
            if (p.y <= 0f)
            {
                p.y = 0f;
                flags = CollisionFlags.Below;
            }
            transform.position = p;
            return flags;
        }

        internal override void GetBox(out Vector3 worldCenter, out Vector3 extents)
        {
            worldCenter = transform.position + center;
            extents = new Vector3(Math.Abs(radius), Math.Abs(height) * 0.5f, Math.Abs(radius));
        }
    }

    /// <summary>
    /// Empty in this stub, with no mass, velocity or forces, and nothing moves it. In Unity a
    /// non-kinematic Rigidbody falls under Physics.gravity. Here it only marks a body for trigger
    /// pairs.
    /// </summary>
    public class Rigidbody : Component
    {
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider => m_Collider;

        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly Vector3 s_DefaultGravity = new Vector3(0f, -9.81f, 0f);
        private static readonly List<Collider> s_Colliders = new List<Collider>();
        private static readonly HashSet<long> s_Overlapping = new HashSet<long>();
        private static readonly Dictionary<long, KeyValuePair<Collider, Collider>> s_OverlapPairs = new Dictionary<long, KeyValuePair<Collider, Collider>>();

        public static Vector3 gravity { get; set; } = s_DefaultGravity;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, 0f, out hitInfo, maxDistance, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, Math.Max(0f, radius), out hitInfo, maxDistance, layerMask);
        }

        // A ray (or a sphere swept along it, as a ray against boxes grown by the radius) against the
        // enabled colliders on active objects in the mask, triggers included. A collider that holds
        // the origin is skipped.
        private static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 1e-12f)
            {
                return false;
            }
            bool found = false;
            float best = float.PositiveInfinity;
            foreach (Collider collider in s_Colliders)
            {
                if (!collider.IsQueryable() || ((1 << (collider.m_GameObject.layer & 31)) & layerMask) == 0)
                {
                    continue;
                }
                collider.GetBox(out Vector3 center, out Vector3 extents);
                Vector3 grown = extents + new Vector3(radius, radius, radius);
                Vector3 min = center - grown;
                Vector3 max = center + grown;
                if (Inside(origin, min, max))
                {
                    continue;
                }
                if (IntersectRay(origin, dir, min, max, out float distance, out Vector3 normal)
                    && distance <= maxDistance && distance < best)
                {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit
                    {
                        m_Collider = collider,
                        distance = distance,
                        normal = normal,
                        point = origin + dir * distance - normal * radius,
                    };
                }
            }
            return found;
        }

        private static bool Inside(Vector3 p, Vector3 min, Vector3 max)
        {
            return p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
        }

        private static bool IntersectRay(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            double tNear = double.NegativeInfinity;
            double tFar = double.PositiveInfinity;
            int axisNear = -1;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { dir.x, dir.y, dir.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-12)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis])
                    {
                        return false;
                    }
                    continue;
                }
                double t1 = (lo[axis] - o[axis]) / (double)d[axis];
                double t2 = (hi[axis] - o[axis]) / (double)d[axis];
                if (t1 > t2)
                {
                    double tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    axisNear = axis;
                }
                if (t2 < tFar)
                {
                    tFar = t2;
                }
                if (tNear > tFar || tFar < 0)
                {
                    return false;
                }
            }
            if (axisNear < 0 || tNear < 0)
            {
                return false;
            }
            distance = (float)tNear;
            float[] n = { 0f, 0f, 0f };
            n[axisNear] = d[axisNear] > 0f ? -1f : 1f;
            normal = new Vector3(n[0], n[1], n[2]);
            return true;
        }

        // ---- triggers (stand-in internals, run by Host once a frame) ----

        internal static void Register(Collider collider)
        {
            s_Colliders.Add(collider);
        }

        internal static void Cleanup()
        {
            s_Colliders.RemoveAll(c => c.m_Destroyed);
        }

        internal static void ResetState()
        {
            s_Colliders.Clear();
            s_Overlapping.Clear();
            s_OverlapPairs.Clear();
            gravity = s_DefaultGravity;
        }

        private static Transform BodyOf(Collider collider)
        {
            for (Transform t = collider.transform; !ReferenceEquals(t, null); t = t.m_Parent)
            {
                foreach (Component c in t.m_GameObject.m_Components)
                {
                    if (!c.m_Destroyed && (c is Rigidbody || c is CharacterController))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        private static bool Overlaps(Collider a, Collider b)
        {
            a.GetBox(out Vector3 ca, out Vector3 ea);
            b.GetBox(out Vector3 cb, out Vector3 eb);
            return Math.Abs(ca.x - cb.x) < ea.x + eb.x
                && Math.Abs(ca.y - cb.y) < ea.y + eb.y
                && Math.Abs(ca.z - cb.z) < ea.z + eb.z;
        }

        private static long Key(Collider a, Collider b)
        {
            return ((long)a.m_Id << 32) | (uint)b.m_Id;
        }

        // Pairs where at least one collider is a trigger and one of the two has a Rigidbody or
        // CharacterController (on its object or a parent) send OnTriggerEnter when their boxes start
        // to overlap and OnTriggerExit when they stop; both objects get the other's collider.
        // A pair whose collider is destroyed, disabled or deactivated is dropped without a message.
        internal static void UpdateTriggers()
        {
            List<Collider> live = new List<Collider>();
            List<Transform> bodies = new List<Transform>();
            foreach (Collider c in s_Colliders)
            {
                if (c.IsQueryable())
                {
                    live.Add(c);
                    bodies.Add(BodyOf(c));
                }
            }
            List<KeyValuePair<Collider, Collider>> entered = new List<KeyValuePair<Collider, Collider>>();
            HashSet<long> stillOverlapping = new HashSet<long>();
            for (int i = 0; i < live.Count; i++)
            {
                Collider a = live[i];
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider b = live[j];
                    if (!a.isTrigger && !b.isTrigger)
                    {
                        continue;
                    }
                    if (ReferenceEquals(a.m_GameObject, b.m_GameObject))
                    {
                        continue;
                    }
                    Transform bodyA = bodies[i];
                    Transform bodyB = bodies[j];
                    if (ReferenceEquals(bodyA, null) && ReferenceEquals(bodyB, null))
                    {
                        continue;
                    }
                    if (!ReferenceEquals(bodyA, null) && ReferenceEquals(bodyA, bodyB))
                    {
                        continue;
                    }
                    if (!Overlaps(a, b))
                    {
                        continue;
                    }
                    long key = Key(a, b);
                    stillOverlapping.Add(key);
                    if (!s_Overlapping.Contains(key))
                    {
                        entered.Add(new KeyValuePair<Collider, Collider>(a, b));
                    }
                }
            }

            List<KeyValuePair<Collider, Collider>> exited = new List<KeyValuePair<Collider, Collider>>();
            foreach (long key in s_Overlapping)
            {
                if (stillOverlapping.Contains(key))
                {
                    continue;
                }
                KeyValuePair<Collider, Collider> pair = s_OverlapPairs[key];
                if (pair.Key.IsQueryable() && pair.Value.IsQueryable())
                {
                    exited.Add(pair);
                }
            }
            foreach (long key in new List<long>(s_Overlapping))
            {
                if (!stillOverlapping.Contains(key))
                {
                    s_Overlapping.Remove(key);
                    s_OverlapPairs.Remove(key);
                }
            }
            foreach (KeyValuePair<Collider, Collider> pair in entered)
            {
                long key = Key(pair.Key, pair.Value);
                s_Overlapping.Add(key);
                s_OverlapPairs[key] = pair;
            }

            foreach (KeyValuePair<Collider, Collider> pair in exited)
            {
                Send(pair.Key, pair.Value, false);
            }
            // No OnTriggerStay is sent for pairs that keep overlapping, unlike Unity, which sends
            // it on every physics update.
            foreach (KeyValuePair<Collider, Collider> pair in entered)
            {
                Send(pair.Key, pair.Value, true);
            }
        }

        private static void Send(Collider a, Collider b, bool enter)
        {
            Func<Messages.TypeMessages, System.Reflection.MethodInfo> pick = enter
                ? (Func<Messages.TypeMessages, System.Reflection.MethodInfo>)(m => m.OnTriggerEnter)
                : m => m.OnTriggerExit;
            if (!a.m_Destroyed && !b.m_Destroyed)
            {
                Host.SendToObject(a.m_GameObject, pick, b);
            }
            if (!a.m_Destroyed && !b.m_Destroyed)
            {
                Host.SendToObject(b.m_GameObject, pick, a);
            }
        }
    }
}

namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        // A straight path: the corners are [from, to].
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            // areaMask is ignored and the result is always true, unlike Unity, which returns false
            // when neither a complete nor a partial path is found on the baked mesh.
            path.m_Corners = new[] { sourcePosition, targetPosition };
            return true;
        }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];

        public NavMeshPath()
        {
        }

        public Vector3[] corners => (Vector3[])m_Corners.Clone();
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        /// <summary>
        /// Stored only: carving cuts nothing, since no navigation mesh exists here.
        /// </summary>
        public bool carving { get; set; }
    }
}
