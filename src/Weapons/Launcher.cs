/*
 * Models a launcher store that holds a queue of munitions of one type and mounts attached stores
 * on named children of its model. SpawnModel and InitializeWithModel collect every child whose
 * name starts with "Mount". AttachStore puts each new store on the next mount, wrapping around, or
 * on the parent when there are no mounts. Munitions leave in the order they were added. The most
 * recently added name selects the guidance type from the loaded stores table.
 * GetPredictedImpactPoint steps the next munition's unguided flight forward to find where it would
 * hit.
 */
using System.Collections.Generic;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.Utilities;
using UnityEngine;

namespace Falcon.Weapons
{
    public class Launcher : IAttachable
    {
        /// <summary>
        /// Overwritten by each AddWeapon, so it names the most recently added munition.
        /// </summary>
        public string LoadedWeaponName { get; private set; } = "";
        public int LoadedWeaponCount => Weapons.Count;
        public int NumberOfMounts => mountPoints.Count;
        public bool HasFreeMounts => NumberOfMounts > LoadedWeaponCount;

        public bool HasHardpointAttach => false;
        /// <summary>
        /// Readonly, but the constructor sets it, so the 1 here applies only if no constructor
        /// assigns it.
        /// </summary>
        public readonly int FireOrder = 1;

        public GameObject Model;
        
        // List of all loaded weapons of the same type
        private Queue<Munition> Weapons = new Queue<Munition>();
        private Transform attachPoint;
        private Transform parent;
        private Rigidbody rigidbody;
        private List<Transform> mountPoints = new List<Transform>();
        /// <summary>
        /// Only grows, once per AttachStore call, and picks the mount for the next store.
        /// </summary>
        private int attachedCount;

        public Launcher(int fireOrder)
        {
            FireOrder = fireOrder;
        }

        public void AttachToParent(Transform parent)
        {
            this.parent = parent;
            rigidbody = parent.GetComponentInParent<Rigidbody>();
            
            if (Model != null)
            {
                Model.transform.SetParent(parent, false);
                if (attachPoint != null)
                {
                    // Moves the model by minus the Attach child's local position, so the Attach
                    // point, not the model origin, sits at the parent.
                    Model.transform.localPosition = -attachPoint.localPosition;
                }
            }
        }

        public void AttachToHardpointParent(Transform parent)
        {
            AttachToParent(parent);
        }

        public void Jettison(Vector3 inheritedVelocity)
        {
            Debris.SeparateAndPhysicalize(Model, rigidbody, Debris.Effect.None, 0.1f);
        }

        public void AttachStore(IAttachable store, bool isHardpoint)
        {
            // Example: with two mounts, the first, second and third stores go to mounts 0, 1 and
            // 0.
            Transform attachPoint = GetMountPoint(attachedCount);
            // The hardpoint path is used only when the caller asks for it and the store supports
            // it.
            if (isHardpoint && store.HasHardpointAttach)
            {
                store.AttachToHardpointParent(attachPoint);
            }
            else
            {
                store.AttachToParent(attachPoint);
            }
            
            attachedCount++;
        }

        public void Clear()
        {
            if (Model != null)
            {
                GameObject.Destroy(Model.gameObject);
            }
            
            foreach (Munition weapon in Weapons)
            {
                // Munitions are removed at once with DestroyImmediate, while the model goes with
                // Destroy at the end of the frame.
                GameObject.DestroyImmediate(weapon.gameObject);
            }
            Weapons.Clear();
        }

        public void AddWeapon(Munition weapon)
        {
            LoadedWeaponName = weapon.Name;
            Weapons.Enqueue(weapon);
        }

        public Munition PeekNextWeapon()
        {
            if (Weapons.Count > 0)
            {
                return Weapons.Peek();
            }

            return null;
        }

        public Munition ReleaseNextWeapon()
        {
            if (Weapons.Count > 0)
            {
                return Weapons.Dequeue();
            }
            return null;
        }

        public GuidanceType GetSignatureType()
        {
            // An unknown name, including the initial empty one, yields GuidanceType.None.
            if (!StoresLoader.Stores.ContainsKey(LoadedWeaponName))
            {
                return GuidanceType.None;
            }
            
            return StoresLoader.Stores[LoadedWeaponName].GuidanceType;
        }

        public void InitializeWithModel(GameObject launcherModel)
        {
            if (launcherModel == null)
            {
                return;
            }
            
            // Searches every depth and includes the model's root; by default inactive children are
            // skipped.
            Transform[] childTransforms = launcherModel.GetComponentsInChildren<Transform>();
            foreach (Transform child in childTransforms)
            {
                if (child.name.StartsWith("Mount"))
                {
                    // Added to the current list without clearing it first, in hierarchy order, and
                    // that order sets which store goes where.
                    mountPoints.Add(child);
                }
            }
        }

        public void MirrorMounts()
        {
            foreach (Transform mount in mountPoints)
            {
                // Negates x in each mount's parent space, then mirrors its facing across the
                // model's right axis; Model must already be set.
                var localPos = mount.localPosition;
                localPos.x *= -1f;
                mount.localPosition = localPos;
                
                Vector3 mirroredForward = Vector3.Reflect(mount.forward, Model.transform.right);
                Vector3 mirroredUp = Vector3.Reflect(mount.up, Model.transform.right);
                mount.rotation = Quaternion.LookRotation(mirroredForward, mirroredUp);
            }
        }

        public void SpawnModel(string modelPath)
        {
            if (modelPath.Length == 0)
                return;
            if (Resources.Load(modelPath) != null)
            {
                Model = Object.Instantiate(Resources.Load(modelPath)) as GameObject;
                // Cleared so only mounts of the new model are used.
                mountPoints.Clear();
                if (Model != null)
                {
                    attachPoint = Model.transform.Find("Attach");
                    Transform[] childTransforms = Model.GetComponentsInChildren<Transform>();

                    foreach (Transform child in childTransforms)
                    {
                        if (child.name.StartsWith("Mount"))
                        {
                            mountPoints.Add(child);
                        }
                    }
                    
                    // Attaches right away when AttachToParent was called before any model existed.
                    if (parent != null)
                    {
                        AttachToParent(parent);
                    }
                }
            }
            else
            {
                Debug.LogError($"Could not load launcher from path {modelPath}");
            }
        }

        public (bool, RaycastHit) GetPredictedImpactPoint(Vector3 inheritedVelocity, float maxTime)
        {
            bool hitSomething = false;
            Munition weapon = PeekNextWeapon();
            Transform firePoint = weapon.transform;

            const int divisor = 10;
            // Example: fixedDeltaTime 0.02 gives 0.2 s steps, so maxTime 10 takes at most 50
            // steps.
            float step = Time.fixedDeltaTime * divisor;
            
            RaycastHit hit = new RaycastHit();
            Vector3 position = firePoint.position;
            Vector3 previousPosition = position;
            // Starts from the munition's current position, with only the velocity passed in.
            Vector3 velocity = inheritedVelocity;
            float currentTime = 0;
            while (currentTime < maxTime && !hitSomething)
            {
                (position, velocity) = weapon.CalculatedUnguidedMovement(position, velocity, step, 1f);
                (hitSomething, hit) = weapon.RunHitDetectionLine(previousPosition, position);
                previousPosition = position;
                if (!hitSomething)
                {
                    // With no hit, the point follows the latest position, so a false result still
                    // carries where the flight ended at maxTime.
                    hit.point = position;
                    currentTime += step;
                }
            }
            
            return (hitSomething, hit);
        }

        public void SetOwnshipForAllMunitions(Target ownship)
        {
            foreach (Munition munition in Weapons)
            {
                munition.Ownship = ownship;
            }
        }

        private Transform GetMountPoint(int index)
        {
            if (mountPoints.Count <= 0)
            {
                return parent;
            }

            // The modulo wraps the index, so more stores than mounts reuse mounts from the start.
            return mountPoints[index % mountPoints.Count];
        }
    }
}
