using System;
using Falcon.Targeting;
using UnityEngine;
using UnityEngine.Events;

namespace Falcon.Damage
{
    /// <summary>
    /// Hit points of an object. Hits are reduced by armour and the difficulty multiplier; when the
    /// hit points reach zero the object counts as destroyed and the destroyed events fire. Only a
    /// death by damage (or InstantlyDestroy) fires them, never Object.Destroy.
    /// </summary>
    public class Damageable : MonoBehaviour
    {
        /// <summary>
        /// Raised for every object destroyed by damage, after its own events.
        /// </summary>
        public static event Action<DestroyedEvent> OnAnythingDestroyed;

        /// <summary>
        /// Raised after each hit that took hit points, with the hit.
        /// </summary>
        public UnityEvent<DamageSource> OnDamaged = new UnityEvent<DamageSource>();

        /// <summary>
        /// Raised when the hit points reach zero.
        /// </summary>
        public UnityEvent OnDestroyed = new UnityEvent();

        /// <summary>
        /// Raised by Revive.
        /// </summary>
        public UnityEvent OnRevived = new UnityEvent();

        /// <summary>
        /// Raised with OnDestroyed, with the hit that destroyed the object.
        /// </summary>
        public event Action<DestroyedEvent> OnDestroyedAction;

        /// <summary>
        /// When set, this object's destruction is left out of the kill messages unless its Target
        /// is important.
        /// </summary>
        public bool SuppressGlobalMessages;

        /// <summary>
        /// An invincible object takes no damage.
        /// </summary>
        public bool IsInvincible;

        /// <summary>
        /// Scales all damage taken; 0 makes the object take none.
        /// </summary>
        public float DifficultyMultiplier = 1f;

        [SerializeField]
        private int maxHitpoints = 100;

        [SerializeField]
        private int armor;

        /// <summary>
        /// Type reported when the object has no Target.
        /// </summary>
        [SerializeField]
        private TargetType targetType = TargetType.Structure;

        private int hitPoints = 100;
        private Target target;

        /// <summary>
        /// Full hit points. Setting it also refills the hit points of an object not destroyed.
        /// </summary>
        public int MaxHitpoints
        {
            get => maxHitpoints;
            set
            {
                maxHitpoints = Mathf.Max(1, value);
                if (!IsDestroyed)
                {
                    hitPoints = maxHitpoints;
                }
            }
        }

        /// <summary>
        /// Hit points left, 0 when destroyed.
        /// </summary>
        public int HitPoints => hitPoints;

        /// <summary>
        /// HitPoints / MaxHitpoints, 0..1.
        /// </summary>
        public float HitPointsNormalized => Mathf.Clamp01((float)hitPoints / maxHitpoints);

        /// <summary>
        /// Hits with lower penetration are scaled down by penetration / Armor.
        /// </summary>
        public int Armor
        {
            get => armor;
            set => armor = Mathf.Max(0, value);
        }

        /// <summary>
        /// Damage beyond zero hit points taken by the destroying hit.
        /// </summary>
        public int Overkill { get; private set; }

        /// <summary>
        /// True from the destroying hit until Revive.
        /// </summary>
        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// The last hit taken. Before any hit it is an empty source with no attacker.
        /// </summary>
        public DamageSource MostRecentDamage { get; private set; } = new DamageSource(0, 0, 0, 0, null, null, Vector3.zero, false, "");

        /// <summary>
        /// The Target on this object or a parent, or null.
        /// </summary>
        public Target Target
        {
            get
            {
                if (target == null)
                {
                    target = GetComponentInParent<Target>();
                }
                return target;
            }
        }

        /// <summary>
        /// The Target's type, or the type set here when there is no Target.
        /// </summary>
        public TargetType TargetType => Target != null ? Target.TargetType : targetType;

        private void Awake()
        {
            maxHitpoints = Mathf.Max(1, maxHitpoints);
            hitPoints = maxHitpoints;
        }

        /// <summary>
        /// Applies a direct hit (bullet, impact, collision).
        /// </summary>
        public void ApplyDamageFromImpact(DamageSource source)
        {
            ApplyDamage(source);
        }

        /// <summary>
        /// Applies the share of a blast that reached this object.
        /// </summary>
        public void ApplyDamageFromExplosion(DamageSource source)
        {
            ApplyDamage(source);
        }

        /// <summary>
        /// Destroys the object at once as if by damage, keeping MostRecentDamage as the cause.
        /// Does nothing when already destroyed.
        /// </summary>
        public void InstantlyDestroy()
        {
            if (IsDestroyed)
            {
                return;
            }
            Overkill = 0;
            hitPoints = 0;
            Die(MostRecentDamage);
        }

        /// <summary>
        /// Restores full hit points and clears the destroyed state.
        /// </summary>
        public void Revive()
        {
            IsDestroyed = false;
            Overkill = 0;
            hitPoints = maxHitpoints;
            OnRevived.Invoke();
        }

        private void ApplyDamage(DamageSource source)
        {
            if (source == null || IsDestroyed || IsInvincible)
            {
                return;
            }

            float amount = source.Damage * DifficultyMultiplier;
            if (armor > 0 && source.Penetration < armor)
            {
                amount *= Mathf.Max(0, source.Penetration) / (float)armor;
            }
            int damage = Mathf.CeilToInt(amount);
            if (damage <= 0)
            {
                return;
            }

            MostRecentDamage = source;
            hitPoints -= damage;
            bool isKilled = hitPoints <= 0;
            if (isKilled)
            {
                Overkill = -hitPoints;
                hitPoints = 0;
            }
            OnDamaged.Invoke(source);
            if (isKilled)
            {
                Die(source);
            }
        }

        private void Die(DamageSource source)
        {
            IsDestroyed = true;
            var destroyedEvent = new DestroyedEvent { Destroyed = this, DamageSource = source };
            OnDestroyed.Invoke();
            OnDestroyedAction?.Invoke(destroyedEvent);
            OnAnythingDestroyed?.Invoke(destroyedEvent);
        }
    }
}
