// Stand-in for Unity's UnityEngine.Collider2D and BoxCollider2D: shape data only (offset, size, world bounds); no 2D physics.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds
        {
            get
            {
                Vector2 e = size * 0.5f;
                var b = new Bounds(transform.TransformPoint(offset - e), Vector3.zero);
                b.Encapsulate(transform.TransformPoint(offset + e));
                b.Encapsulate(transform.TransformPoint(offset + new Vector2(e.x, -e.y)));
                b.Encapsulate(transform.TransformPoint(offset + new Vector2(-e.x, e.y)));
                return b;
            }
        }
    }
}
