// Stand-in for the Unity engine: 2D colliders (boxes and circles, axis-aligned in world space) and
// the Physics2D overlap queries over the enabled colliders of active objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only these built-in names resolve, and any other name gives -1, while Unity also
        /// resolves the layers a project defines in its settings.
        /// </summary>
        public static int NameToLayer(string layerName) { return System.Array.IndexOf(names, layerName); }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal abstract bool Overlaps(Vector2 point, float radius);

        // Distance from a point to a world box, zero inside.
        internal static float Distance(Rect r, Vector2 p)
        {
            float dx = Mathf.Max(Mathf.Max(r.xMin - p.x, 0), p.x - r.xMax), dy = Mathf.Max(Mathf.Max(r.yMin - p.y, 0), p.y - r.yMax);
            return Mathf.Sqrt(dx * dx + dy * dy);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override bool Overlaps(Vector2 point, float radius)
        {
            Vector3 a = transform.TransformPoint(offset - size / 2), b = transform.TransformPoint(offset + size / 2);
            var r = new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
            return Distance(r, point) <= radius;
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override bool Overlaps(Vector2 point, float r)
        {
            Vector3 s = transform.lossyScale;
            return Vector2.Distance(transform.TransformPoint(offset), point) <= radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)) + r;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;

        internal static IEnumerable<Collider2D> All(int layerMask)
        {
            return Engine.SceneComponents().OfType<Collider2D>().Where(c => c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return All(layerMask).Where(c => c.Overlaps(point, 0)).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return All(layerMask).Where(c => c.Overlaps(point, radius)).ToArray();
        }
    }
}
