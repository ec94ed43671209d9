// Stand-in for UnityEngine's physics value types: RaycastHit, Collision, ContactPoint and the physics enums.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                Rigidbody rb = rigidbody;
                return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal, m_Impulse;
        internal Collider m_This, m_Other;
        internal float m_Separation;
        public Vector3 point => m_Point;
        /// <summary>Points from the other collider towards this one.</summary>
        public Vector3 normal => m_Normal;
        public Vector3 impulse => m_Impulse;
        public Collider thisCollider => m_This;
        public Collider otherCollider => m_Other;
        public float separation => m_Separation;
    }

    /// <summary>What one side of a touching pair is told: the other collider, its body and the contacts.</summary>
    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity, m_Impulse;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : m_Collider != null ? m_Collider.transform : null;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : m_Collider != null ? m_Collider.gameObject : null;
        /// <summary>Velocity of the other body relative to this one.</summary>
        public Vector3 relativeVelocity => m_RelativeVelocity;
        /// <summary>Total impulse that separated this body from the other in the step (N·s), on this body.</summary>
        public Vector3 impulse => m_Impulse;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
        public int contactCount => m_Contacts.Length;
        public ContactPoint GetContact(int index) => m_Contacts[index];
        public int GetContacts(ContactPoint[] contacts)
        {
            int n = System.Math.Min(contacts.Length, m_Contacts.Length);
            System.Array.Copy(m_Contacts, contacts, n);
            return n;
        }
        public int GetContacts(List<ContactPoint> contacts)
        {
            contacts.Clear();
            contacts.AddRange(m_Contacts);
            return m_Contacts.Length;
        }
    }
}
