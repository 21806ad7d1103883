// Stand-in for Unity's UnityEngine.Collider: a shape for headless ray and overlap queries and the trigger step.
namespace UnityEngine
{
    public class Collider : Component
    {
        static Collider() => EngineLoop.afterFixedUpdate += Physics.TriggerStep;
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // World-space axis-aligned bounds of the shape (empty at the object's position for the base class).
        public virtual Bounds bounds => new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        // Hits only when the ray enters the shape from outside within maxDistance.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!RaycastShape(ray, out float dist, out Vector3 normal) || dist > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(dist), normal = normal, distance = dist, collider = this };
            return true;
        }
        internal virtual bool RaycastShape(Ray ray, out float distance, out Vector3 normal) { distance = 0f; normal = Vector3.zero; return false; }

        internal bool Queryable(int layerMask)
            => enabled && gameObject != null && gameObject.activeInHierarchy && (layerMask & (1 << gameObject.layer)) != 0
               && (!isTrigger || Physics.queriesHitTriggers);

        // Local-to-world normal (inverse-transpose of rotation and scale).
        internal Vector3 WorldNormal(Vector3 localNormal)
        {
            Vector3 s = transform.lossyScale;
            var n = new Vector3(s.x != 0f ? localNormal.x / s.x : 0f, s.y != 0f ? localNormal.y / s.y : 0f, s.z != 0f ? localNormal.z / s.z : 0f);
            return (transform.rotation * n).normalized;
        }
    }
}
