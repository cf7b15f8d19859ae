// Stand-in for UnityEngine's physics: box colliders and a raycast that hits them, rigidbodies
// holding their values (nothing is simulated).
using System;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        internal abstract bool Hit(Vector3 origin, Vector3 dir, out float dist);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // The ray in the box's own space keeps the same distance along it: a slab test there.
        internal override bool Hit(Vector3 origin, Vector3 dir, out float dist)
        {
            Vector3 o = transform.InverseTransformPoint(origin) - center, d = transform.InverseTransformVector(dir);
            float near = 0f, far = float.MaxValue;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { size.x / 2, size.y / 2, size.z / 2 };
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(ds[i]) < 1e-9f)
                {
                    if (MathF.Abs(os[i]) > hs[i]) { dist = 0; return false; }
                    continue;
                }
                float a = (-hs[i] - os[i]) / ds[i], b = (hs[i] - os[i]) / ds[i];
                near = MathF.Max(near, MathF.Min(a, b));
                far = MathF.Min(far, MathF.Max(a, b));
            }
            // A ray that starts inside the box hits at distance 0 here, whereas Unity's raycasts
            // do not detect colliders the ray starts inside.
            dist = near;
            return near <= far;
        }
    }

    public sealed class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 velocity, angularVelocity;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance,
            int layerMask = DefaultRaycastLayers)
        {
            Vector3 dir = direction.normalized;
            // Hits come sorted nearest first here, whereas Unity returns RaycastAll results in no
            // set order.
            return Object.FindObjectsOfType<Collider>()
                .Where(c => (layerMask & (1 << c.gameObject.layer)) != 0)
                .Select(c => c.Hit(origin, dir, out float d) && d <= maxDistance
                    ? new RaycastHit { point = origin + dir * d, distance = d, collider = c }
                    : new RaycastHit())
                .Where(h => h.collider != null).OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance,
            int layerMask, QueryTriggerInteraction q)
        {
            hit = RaycastAll(origin, direction, maxDistance, layerMask).FirstOrDefault();
            return hit.collider != null;
        }
    }
}
