// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider and PhysicMaterial (headless physics).

namespace UnityEngine
{
    /// <summary>Friction and bounce of a surface; a pair uses the average of its two materials.</summary>
    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
        public float bounciness;
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    /// <summary>World-space shape of a collider: a box (oriented), or a capsule (a sphere when P0 == P1).</summary>
    internal struct PhysShape
    {
        public bool IsBox;
        public Vector3 Center;
        public Quaternion Rotation;
        public Vector3 Half;
        public Vector3 P0, P1;
        public float Radius;
    }

    public abstract class Collider : Component
    {
        bool colliderEnabled = true;
        public bool enabled { get => colliderEnabled; set => colliderEnabled = value; }
        public bool isTrigger;
        public float contactOffset = 0.01f;
        public PhysicMaterial sharedMaterial;
        /// <summary>
        /// With sharedMaterial set, this returns that shared instance itself, so edits reach every
        /// collider using it, whereas Unity's material duplicates a shared material and gives this
        /// collider the copy.
        /// </summary>
        public PhysicMaterial material { get => sharedMaterial ?? (sharedMaterial = new PhysicMaterial()); set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// Computed from the shape even when the collider is disabled or its object inactive,
        /// whereas Unity gives an empty box then.
        /// </summary>
        public Bounds bounds => PhysMath.ShapeBounds(GetShape());

        internal int serial;
        internal Rigidbody stepBody;
        internal PhysShape stepShape;
        internal Bounds stepBounds;

        internal abstract PhysShape GetShape();
        internal bool IsLive => this != null && colliderEnabled && gameObject.activeInHierarchy;

        protected internal override void OnComponentCreated() { PhysicsWorld.Add(this); }
        protected internal override void OnComponentDestroyed() { PhysicsWorld.Remove(this); }

        public Vector3 ClosestPoint(Vector3 position) => PhysMath.Closest(GetShape(), position);
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!PhysMath.RayShape(GetShape(), ray.origin, ray.direction.normalized, 0f, out float t, out Vector3 n) || t > maxDistance) return false;
            hitInfo = PhysMath.MakeHit(this, ray.origin, ray.direction.normalized, t, n, 0f);
            return true;
        }

        // Local box (center, size) placed by the transform: used by box and mesh colliders.
        internal PhysShape LocalBox(Vector3 c, Vector3 size)
        {
            Vector3 s = transform.lossyScale;
            return new PhysShape
            {
                IsBox = true, Center = transform.TransformPoint(c), Rotation = transform.rotation,
                Half = PhysMath.Abs(Vector3.Scale(size * 0.5f, s))
            };
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override PhysShape GetShape() => LocalBox(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override PhysShape GetShape()
        {
            Vector3 s = PhysMath.Abs(transform.lossyScale);
            Vector3 c = transform.TransformPoint(center);
            return new PhysShape { Center = c, P0 = c, P1 = c, Rotation = transform.rotation, Radius = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)) };
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>Axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction = 1;
        internal override PhysShape GetShape()
        {
            Vector3 s = PhysMath.Abs(transform.lossyScale);
            int a = Mathf.Clamp(direction, 0, 2);
            float r = radius * Mathf.Max(s[(a + 1) % 3], s[(a + 2) % 3]);
            float half = Mathf.Max(height * s[a] * 0.5f, r);
            Vector3 axis = Vector3.zero;
            axis[a] = 1f;
            axis = transform.rotation * axis;
            Vector3 c = transform.TransformPoint(center);
            return new PhysShape { Center = c, Rotation = transform.rotation, Radius = r, P0 = c - axis * (half - r), P1 = c + axis * (half - r) };
        }
    }

    /// <summary>A mesh collider acts as the box of its mesh's bounds.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Never read here: either way the shape is the bounds box, whereas Unity collides against
        /// the mesh triangles, or their convex hull when convex is set.
        /// </summary>
        public bool convex;
        internal override PhysShape GetShape()
        {
            Bounds b = sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            return LocalBox(b.center, b.size);
        }
    }
}
