// Stand-in for Unity's physics: a raycast hits the colliders' boxes (their bounds, axis-aligned); the other casts hit nothing.
using System;

namespace UnityEngine
{
    public static class Physics
    {
        /// <summary>The nearest hit of the ray on an enabled collider of the active objects in the layers of the mask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = ~0)
        {
            hitInfo = default;
            bool found = false;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                // The default mask ~0 includes layer 2, "Ignore Raycast", unlike Unity, whose
                // default DefaultRaycastLayers excludes it.
                if ((layerMask & (1 << collider.gameObject.layer)) != 0 && collider.Raycast(ray, out RaycastHit hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = ~0)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        /// <summary>
        /// These casts always report no hit, and CheckBox always gives false, whatever colliders
        /// are present, unlike Unity, which tests the colliders.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = ~0) => Array.Empty<RaycastHit>();

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = ~0) => Array.Empty<RaycastHit>();

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = ~0)
        {
            hitInfo = default;
            return false;
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = ~0) => false;
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }

        public Transform transform => collider == null ? null : collider.transform;

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>Unity's built-in layer names; user layers are not named here.</summary>
        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" }, layerName);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>
        /// A box at the transform's position, aligned to the world axes, with no rotation and no
        /// BoxCollider.center offset, unlike Unity's bounds, which enclose the rotated, offset
        /// shape.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Size());

        internal virtual Vector3 Size() => Vector3.zero;

        /// <summary>Where the ray enters the collider's box (from outside it), with the normal of the face it enters by.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Bounds box = bounds;
            if (!enabled || box.size == Vector3.zero)
            {
                return false;
            }
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z }, direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { box.min.x, box.min.y, box.min.z }, max = { box.max.x, box.max.y, box.max.z };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i], d = direction[i], lo = min[i], hi = max[i];
                if (d == 0f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t0 = (lo - o) / d, t1 = (hi - o) / d;
                if (Mathf.Min(t0, t1) > enter)
                {
                    enter = Mathf.Min(t0, t1);
                    axis = i;
                }
                exit = Mathf.Min(exit, Mathf.Max(t0, t1));
            }
            if (enter > exit || enter < 0f || enter > maxDistance)
            {
                return false;
            }
            float side = -Mathf.Sign(direction[axis]);
            var normal = new Vector3(axis == 0 ? side : 0f, axis == 1 ? side : 0f, axis == 2 ? side : 0f);
            hitInfo = new RaycastHit { collider = this, point = ray.GetPoint(enter), normal = normal, distance = enter };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        public Vector3 center { get; set; }

        internal override Vector3 Size() => Vector3.Scale(size, transform.lossyScale);
    }

    public class MeshCollider : Collider
    {
        public bool convex { get; set; }

        public Mesh sharedMesh { get; set; }

        /// <summary>The size of its mesh, or of the object's mesh as Unity assigns it, scaled.</summary>
        internal override Vector3 Size() => Vector3.Scale((sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh)?.bounds.size ?? Vector3.zero, transform.lossyScale);
    }
}
