/*
 * Base for anything hung on a carrier. InitializeStore loads the named StoreData, instantiates its
 * model, finds the attach points, tints the visibility dot, adds scaling and then hands over to
 * the subclass's InitializeSubStore. The attach methods put the chosen attach point on the
 * parent's origin. Subclasses use PhysicalizeStore for free fall, GetChildTransform for named
 * model parts, and the visibility methods when the store is released or hidden.
 */
using Falcon.Effects.Visibility;
using System;
using System.Linq;
using UnityEngine;

namespace Falcon.Stores
{
    public abstract class Store : MonoBehaviour, IAttachable
    {
        [Header("Store")]
        [SerializeField] protected ParticleSystem VisibleDot;
        private Transform attachPoint;
        private Transform hardpointAttachPoint;
        /// <summary>
        /// Holds defaults until InitializeStore replaces it with the loaded entry.
        /// </summary>
        public StoreData StoreData { get; private set; } = new StoreData();
        public abstract void Jettison(Vector3 inheritedVelocity);
        protected abstract void InitializeSubStore(StoreData storeData);
        public bool HasHardpointAttach => hardpointAttachPoint != null;
        protected SmartScaling Scaling { get; private set; }
        protected GameObject Model { get; private set; }
        /// <summary>
        /// Stays empty until a model loads, so GetChildTransform returns null before then.
        /// </summary>
        protected Transform[] childTransforms = Array.Empty<Transform>();

        public void InitializeStore(string storeName)
        {
            StoresLoader.LoadAllStoresSafe();
            // The loader runs before the lookup, so the stores table is filled before it is
            // indexed.
            StoreData = StoresLoader.Stores[storeName];
            ApplyStoreData(StoreData.Store);
            InitializeSubStore(StoreData);
        }

        public void AttachToParent(Transform parent)
        {

            // Parenting without keeping world values means the local position and rotation below
            // are taken directly in the parent's frame.
            transform.SetParent(parent, false);

            if (attachPoint != null)
            {
                // This places the store so that its attach point sits on the parent's origin, with
                // the parent's orientation. For example, an attach point at local (0, 0.3, 0) with no
                // rotation puts the store at (0, -0.3, 0).
                Matrix4x4 inverse = Matrix4x4.TRS(attachPoint.localPosition, attachPoint.localRotation, Vector3.one)
                    .inverse;
                transform.localPosition = inverse.MultiplyPoint(Vector3.zero);
                transform.localRotation = Quaternion.Inverse(attachPoint.localRotation);
            }
        }

        public void AttachToHardpointParent(Transform parent)
        {

            transform.SetParent(parent, false);

            if (hardpointAttachPoint != null)
            {
                // The same inverse-attach placement as AttachToParent, using the hardpoint attach
                // point.
                Matrix4x4 inverse = Matrix4x4.TRS(hardpointAttachPoint.localPosition,
                    hardpointAttachPoint.localRotation, Vector3.one).inverse;
                transform.localPosition = inverse.MultiplyPoint(Vector3.zero);
                transform.localRotation = Quaternion.Inverse(hardpointAttachPoint.localRotation);
            }
        }

        protected void EnableVisibilityEnhancement()
        {
            Scaling.enabled = true;
            VisibleDot.Play();
        }

        protected void DisableVisibilityEnhancement()
        {
            Scaling.enabled = false;
            VisibleDot.Stop();
            VisibleDot.Clear();
        }

        protected Rigidbody PhysicalizeStore(Vector3 inheritedVelocity)
        {
            // Gravity, drag 0.5 and the store mass give the free fall; the velocity starts from
            // the carrier's.
            Rigidbody rigidbody = gameObject.AddComponent<Rigidbody>();
            rigidbody.mass = StoreData.Store.Mass;
            rigidbody.velocity = inheritedVelocity;
            rigidbody.useGravity = true;
            rigidbody.drag = 0.5f;

            CapsuleCollider collider = gameObject.AddComponent<CapsuleCollider>();
            // Direction 2 aligns the capsule with the local z axis, so Length runs nose to tail.
            collider.direction = 2;
            collider.radius = StoreData.Store.Diameter * 0.5f;
            collider.height = StoreData.Store.Length;

            // Recomputed after the collider is added, so the inertia matches the capsule.
            rigidbody.ResetInertiaTensor();

            return rigidbody;
        }

        protected Transform GetChildTransform(string childName)
        {
            // Linear scan returning the first match by name. The list also holds the store's own
            // transform, because GetComponentsInChildren includes the root.
            foreach (Transform child in childTransforms)
            {
                if (child.name == childName)
                {
                    return child;
                }
            }

            return null;
        }

        private void ApplyStoreData(StoreProperties props)
        {
            UnityEngine.Object prefab = Resources.Load(props.ModelPath);

            // A missing prefab logs an error and leaves Model, Scaling and the attach points
            // unset.
            if (prefab != null)
            {
                name = props.Name;

                Model = Instantiate(prefab, transform, false) as GameObject;

                childTransforms = GetComponentsInChildren<Transform>();
                attachPoint = GetChildTransform(props.AttachName);
                hardpointAttachPoint = GetChildTransform(props.HardpointAttachName);

                ParticleSystem.MainModule dotMain = VisibleDot.main;
                dotMain.startColor = props.Color;

                Scaling = Model.AddComponent<SmartScaling>();
                Scaling.enabled = false;
                Scaling.ActiveMethod = SmartScaling.Method.Chihirobelmo;
                Scaling.SetScalingTransform(Model.transform);
                // Example: length 2.25 and diameter 0.275 give a minimum view distance of 3.75.
                GetComponent<Viewable>().MinimumDistance = Mathf.Max(props.Length, props.Diameter) + 1.5f;
            }
            else
            {
                Debug.LogError("Could not find model at path " + props.ModelPath);
            }
        }
    }
}
