/*
 * Base class for turret target search. Subclasses supply an active search and a passive search,
 * and Update runs each on its own cooldown. The active search runs only while no target is held.
 * The passive search runs periodically while a target is held and replaces it with its result,
 * which may be null. A static offset staggers the starting cooldowns of successive instances so
 * their searches spread over different frames. The constructor builds the allowed target types
 * from the data flags.
 */
using Falcon.Constants;
using Falcon.Factions;
using Falcon.Targeting;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Vehicles
{
    public abstract class Turret2Targeting
    {
        public float TickDelayActive = 1f;
        public float TickDelayPassive = 3f;

        /// <summary>
        /// Shared by all instances. Each constructor advances it by one fixed timestep modulo 1, so
        /// with fixedDeltaTime 0.02 successive instances start their cooldowns at 0, 0.02, 0.04 and
        /// so on.
        /// </summary>
        private static float AmortizationOffset = 0f;
        /// <summary>
        /// When false, Update returns at once and this class never changes the target.
        /// </summary>
        public bool IsSelfTargeting;
        public float MaxRange = 2000f;

        public VehicleTurretTargetingData Data;

        private float CooldownActive;
        private float CooldownPassive;

        protected Target Target;

        protected Target Ownship;

        /// <summary>
        /// Empty when no data flag is set, in which case IsTargetable rejects every target.
        /// </summary>
        protected HashSet<TargetType> TargetableTypes;

        public Turret2Targeting(Target ownship, VehicleTurretTargetingData data)
        {
            Ownship = ownship;
            Data = data;

            IsSelfTargeting = Data.SelfTargeting;
            TickDelayActive = Data.ResponseTime;
            TickDelayPassive = Data.PassiveResponseTime;
            MaxRange = Data.MaxRange;

            TargetableTypes = new HashSet<TargetType>();
            if (data.CanTargetAircraft)
            {
                TargetableTypes.Add(TargetType.Fighter);
                TargetableTypes.Add(TargetType.Attacker);
                TargetableTypes.Add(TargetType.Bomber);
            }

            if (data.CanTargetVehicles)
            {
                TargetableTypes.Add(TargetType.Armor);
                TargetableTypes.Add(TargetType.Vehicle);
                TargetableTypes.Add(TargetType.AAA);
                TargetableTypes.Add(TargetType.SAM);
            }

            if (data.CanTargetShips)
            {
                TargetableTypes.Add(TargetType.Ship);
            }

            if (data.CanTargetStructures)
            {
                TargetableTypes.Add(TargetType.Structure);
            }

            CooldownActive = AmortizationOffset;
            CooldownPassive = AmortizationOffset;

            AmortizationOffset = (AmortizationOffset + Time.fixedDeltaTime) % 1f;
        }

        protected abstract Target FindNewTargetActive();
        protected abstract Target FindNewTargetPassive();
        protected abstract void CleanUpReferences();

        public void Update(float deltaTime)
        {
            if (!IsSelfTargeting)
            {
                return;
            }

            // This cooldown keeps falling below zero while a target is held. When the passive
            // search drops the target, the active search runs on the next Update.
            CooldownActive -= deltaTime;
            if (Target == null && CooldownActive <= 0f)
            {
                Target = FindNewTargetActive();
                CooldownActive = TickDelayActive;
            }

            // The passive cooldown counts only while a target is held. With a start offset of 0, a
            // target found by the active search is passed to the passive search in the same call.
            if (Target != null)
            {
                CooldownPassive -= deltaTime;
            }

            if (CooldownPassive <= 0f)
            {
                Target = FindNewTargetPassive();
                CooldownPassive = TickDelayPassive;
            }
        }

        /// <summary>
        /// Zeroing both cooldowns and the target makes the next self-targeting Update run the
        /// active search at once.
        /// </summary>
        public void ResetTargeting()
        {
            CooldownActive = 0f;
            CooldownPassive = 0f;
            Target = null;
        }

        public bool CanTargetType(TargetType type) => TargetableTypes.Contains(type);

        public Target GetTarget() => Target;

        protected int GetAllCollidersInRange(ref Collider[] colliders)
        {
            // Fills the caller's buffer with hitbox and aircraft colliders within MaxRange of the
            // ownship and returns the count written. Hits beyond the buffer's length are not
            // returned.
            return Physics.OverlapSphereNonAlloc(Ownship.Position, MaxRange, colliders, LayerIDs.Hitbox.Mask | LayerIDs.Aircraft.Mask);
        }

        protected bool IsTargetable(Target target)
        {
            if (target == null)
            {
                Debug.LogWarning($"{Ownship.name}: IsTargetable - Target was null!");
                return false;
            }

            // Rejects disallowed types, the ownship's own Target, its own coalition and neutrals.
            return CanTargetType(target.TargetType) && !IsSelf(target) && target.Coalition != Ownship.Coalition && target.Coalition != Coalition.Neutral;
        }

        protected bool IsSelf(Target target) => target == Ownship;

        protected bool IsEnemyCoalition(Coalition coalition)
        {
            if (coalition == Coalition.Neutral)
            {
                return false;
            }

            return coalition != Ownship.Coalition;
        }

        public void CleanUp()
        {
            // The subclass releases its references before the base fields are cleared.
            CleanUpReferences();
            Data = null;
            Target = null;
            Ownship = null;
        }
    }
}
