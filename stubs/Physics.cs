// Stand-in for Unity's physics (Collider, Physics.Raycast, Physics.OverlapSphere), not the engine:
// every collider is a sphere around its object, radius half its largest world scale.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        internal Vector3 center => transform.position;

        internal float radius
        {
            get
            {
                var s = transform.lossyScale;
                return 0.5f * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Live() => Object.FindObjectsOfType<Collider>().Where(c => c.enabled);

        /// <summary>
        /// Layers play no part in these raycasts, whereas Unity's overloads without a mask skip
        /// colliders on the Ignore Raycast layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray.origin, ray.direction, out hit, float.PositiveInfinity);

        // The nearest collider that the ray enters within maxDistance; one it starts inside is passed by.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            var d = direction.normalized;
            bool found = false;
            foreach (var c in Live())
            {
                var toCenter = c.center - origin;
                float r = c.radius, along = Vector3.Dot(toCenter, d);
                float gap = Vector3.Dot(toCenter, toCenter) - along * along;
                if (toCenter.magnitude <= r || gap > r * r) continue;
                float t = along - MathF.Sqrt(r * r - gap);
                if (t < 0 || t > maxDistance || (found && t >= hit.distance)) continue;
                hit = new RaycastHit { point = origin + d * t, distance = t, collider = c };
                found = true;
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Live().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Vector3.Distance(c.center, position) <= radius + c.radius).ToArray();
    }
}
