// Stand-in for the Unity engine: colliders, Rigidbody and Physics queries against the enabled colliders of active objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        [SerializeField]
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        /// <summary>Distance along a unit ray to where it enters the shape (0 when it starts inside).</summary>
        internal abstract bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance);

        internal abstract bool OverlapsSphere(Vector3 center, float radius);
    }

    /// <summary>A sphere around center (in local space), its radius scaled by the largest world scale axis.</summary>
    public sealed class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 WorldCenter => transform.position + transform.rotation * Vector3.Scale(center, WorldScale());

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = WorldScale();
                return radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            }
        }

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            Vector3 offset = origin - WorldCenter;
            float r = WorldRadius;
            float c = Vector3.Dot(offset, offset) - r * r;
            distance = 0.0f;
            if (c <= 0.0f)
            {
                return true;
            }
            float b = Vector3.Dot(offset, direction);
            float discriminant = b * b - c;
            if (b > 0.0f || discriminant < 0.0f)
            {
                return false;
            }
            distance = -b - MathF.Sqrt(discriminant);
            return distance <= maxDistance;
        }

        internal override bool OverlapsSphere(Vector3 point, float sphereRadius)
        {
            float reach = WorldRadius + sphereRadius;
            return (WorldCenter - point).sqrMagnitude <= reach * reach;
        }

        private Vector3 WorldScale()
        {
            Vector3 scale = Vector3.one;
            for (Transform t = transform; t != null; t = t.parent)
            {
                scale = Vector3.Scale(scale, t.localScale);
            }
            return scale;
        }
    }

    public sealed class Rigidbody : Component
    {
        /// <summary>Moving the body moves its object.</summary>
        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        private const int IgnoreRaycastLayer = 2;

        /// <summary>
        /// Fills results with the colliders the ray meets within maxDistance, nearest first (a ray
        /// starting inside a shape meets it at distance 0); returns how many were written.
        /// </summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity)
        {
            float length = direction.magnitude;
            if (!(length > 0.0f) || float.IsInfinity(length))
            {
                return 0;
            }
            Vector3 unit = direction / length;
            var hits = new List<RaycastHit>();
            foreach (Collider collider in Enabled())
            {
                if (collider.gameObject.layer == IgnoreRaycastLayer)
                {
                    continue;
                }
                if (collider.Raycast(origin, unit, maxDistance, out float distance))
                {
                    hits.Add(new RaycastHit { collider = collider, point = origin + unit * distance, distance = distance });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        /// <summary>Fills results with the colliders touching the sphere; returns how many were written.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results)
        {
            int count = 0;
            foreach (Collider collider in Enabled())
            {
                if (count == results.Length)
                {
                    break;
                }
                if (collider.OverlapsSphere(position, radius))
                {
                    results[count++] = collider;
                }
            }
            return count;
        }

        private static IEnumerable<Collider> Enabled()
        {
            foreach (Collider collider in Object.LiveComponents<Collider>())
            {
                if (collider.enabled)
                {
                    yield return collider;
                }
            }
        }
    }
}
