using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Damage
{
    /// <summary>
    /// One hit: how much damage, how much armour it pierces, who caused it, where it landed and
    /// with which weapon.
    /// </summary>
    public class DamageSource
    {
        /// <summary>
        /// Hit points taken before armour and difficulty.
        /// </summary>
        public int Damage;

        /// <summary>
        /// Armour the hit pierces in full; thicker armour scales the damage down.
        /// </summary>
        public int Penetration;

        /// <summary>
        /// Who caused the hit; null for the world (crashes, collisions).
        /// </summary>
        public Target SourceTarget;

        /// <summary>
        /// The collider that was hit, or null when unknown.
        /// </summary>
        public Collider HitCollider;

        /// <summary>
        /// Where the hit landed, in Unity space.
        /// </summary>
        public Vector3 HitPosition;

        /// <summary>
        /// True for hits coming in roughly level rather than from above or below.
        /// </summary>
        public bool IsHorizontalAttack;

        /// <summary>
        /// Weapon name shown in the kill log.
        /// </summary>
        public string Weapon;

        /// <summary>
        /// The two unnamed values after penetration are accepted for the callers' sake and not
        /// used.
        /// </summary>
        public DamageSource(int damage, int penetration, int reserved1, int reserved2, Target sourceTarget, Collider hitCollider, Vector3 hitPosition, bool isHorizontalAttack, string weapon)
        {
            Damage = damage;
            Penetration = penetration;
            SourceTarget = sourceTarget;
            HitCollider = hitCollider;
            HitPosition = hitPosition;
            IsHorizontalAttack = isHorizontalAttack;
            Weapon = weapon;
        }

        /// <summary>
        /// Copies another source, e.g. to give each explosion hit its own position and damage.
        /// </summary>
        public DamageSource(DamageSource other)
        {
            Damage = other.Damage;
            Penetration = other.Penetration;
            SourceTarget = other.SourceTarget;
            HitCollider = other.HitCollider;
            HitPosition = other.HitPosition;
            IsHorizontalAttack = other.IsHorizontalAttack;
            Weapon = other.Weapon;
        }
    }
}
