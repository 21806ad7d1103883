// Stand-in for Unity's UnityEngine.Physics: ray and sphere queries against the enabled colliders of active objects,
// by their plain shapes; no simulation beyond a trigger step (after each FixedUpdate) that sends OnTriggerEnter when
// a collider comes to overlap a trigger collider.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;
        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray, out _, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default; bool found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.Queryable(layerMask) && c.Raycast(ray, out var h, maxDistance) && (!found || h.distance < hitInfo.distance)) { hitInfo = h; found = true; }
            return found;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.Queryable(layerMask) && c.Raycast(ray, out var h, maxDistance)) hits.Add(h);
            // Hits come back sorted nearest first. Unity leaves the order of RaycastAll results
            // undefined, so calling code should not rely on this order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // Pairs (by instance id) that overlapped at the last step.
        static HashSet<(int, int)> s_touching = new HashSet<(int, int)>();

        /// <summary>
        /// Pairs here need no Rigidbody, while Unity sends trigger messages only when one of the
        /// two has one. No OnTriggerStay or OnTriggerExit is ever sent.
        /// </summary>
        internal static void TriggerStep()
        {
            var all = Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToArray();
            var touching = new HashSet<(int, int)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || !Overlap(a, b)) continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    touching.Add(key);
                    if (!s_touching.Contains(key)) entered.Add((a, b));
                }
            s_touching = touching;
            foreach (var (a, b) in entered)
            {
                if (!a.m_destroyed && !b.m_destroyed) EngineLoop.Deliver(a.gameObject, "OnTriggerEnter", b);
                if (!a.m_destroyed && !b.m_destroyed) EngineLoop.Deliver(b.gameObject, "OnTriggerEnter", a);
            }
        }

        // A sphere against any shape by the shape's closest point to its centre; other pairs by their world bounds.
        static bool Overlap(Collider a, Collider b)
        {
            if (b is SphereCollider) (a, b) = (b, a);
            // Two non-sphere shapes count as overlapping when their world axis-aligned boxes meet,
            // so rotated boxes can report contact here before Unity's exact shape test would.
            if (!(a is SphereCollider)) return a.bounds.Intersects(b.bounds);
            Bounds s = a.bounds;
            return (b.ClosestPoint(s.center) - s.center).sqrMagnitude <= s.extents.x * s.extents.x;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var found = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.Queryable(layerMask) && (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) found.Add(c);
            return found.ToArray();
        }
    }
}
