using System;
using Falcon.Damage;
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Buildings
{
    /// <summary>
    /// A structure whose life is the Damageable on the same object (one is added at Start when
    /// missing). When it is destroyed, its Target is marked destroyed and OnDestroyed fires.
    /// </summary>
    public class Building : MonoBehaviour
    {
        /// <summary>
        /// Raised once each time the building is destroyed.
        /// </summary>
        public event Action<Building> OnDestroyed;

        private Damageable damage;

        /// <summary>
        /// True from destruction until RepairBuilding.
        /// </summary>
        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// Remaining hit points, 0..1.
        /// </summary>
        public float GetNormalizedHP()
        {
            return IsDestroyed ? 0f : FindDamageable(true).HitPointsNormalized;
        }

        /// <summary>
        /// Destroys the building as if by damage.
        /// </summary>
        public void DestroyBuilding()
        {
            if (!IsDestroyed)
            {
                FindDamageable(true).InstantlyDestroy();
            }
        }

        /// <summary>
        /// Restores full hit points and makes the building (and its Target) intact again.
        /// </summary>
        public void RepairBuilding()
        {
            FindDamageable(true).Revive();
            IsDestroyed = false;
            Target target = GetComponent<Target>();
            if (target != null)
            {
                target.IsDestroyed = false;
            }
        }

        private void Awake()
        {
            FindDamageable(false);
        }

        private void Start()
        {
            FindDamageable(true);
        }

        private void OnDestroy()
        {
            if (damage != null)
            {
                damage.OnDestroyedAction -= HandleDestroyed;
            }
        }

        /// <summary>
        /// Finds (or with addIfMissing adds) the Damageable and listens to its destruction.
        /// </summary>
        private Damageable FindDamageable(bool addIfMissing)
        {
            if (damage == null)
            {
                damage = GetComponent<Damageable>();
                if (damage == null && addIfMissing)
                {
                    damage = gameObject.AddComponent<Damageable>();
                }
                if (damage != null)
                {
                    damage.OnDestroyedAction += HandleDestroyed;
                }
            }
            return damage;
        }

        private void HandleDestroyed(DestroyedEvent destroyedEvent)
        {
            IsDestroyed = true;
            Target target = GetComponent<Target>();
            if (target != null)
            {
                target.IsDestroyed = true;
            }
            OnDestroyed?.Invoke(this);
        }
    }
}
