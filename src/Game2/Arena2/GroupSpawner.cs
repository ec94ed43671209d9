/*
 * Builds and tracks ground vehicle groups for one strategic target from one StrategicGroupSpawn
 * entry. StrategicTarget2 calls Update each frame. Once a second the spawner checks supply, the
 * group cap and the target's state, then takes the cost and starts a build whose speed follows
 * critical-building health. A finished build places a leader and its members on a ring around the
 * target, and destruction events prune them from SpawnedVehicles, which is where the group count
 * is read from.
 */
using Falcon.Vehicles;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Game2.Arena2
{
    public class GroupSpawner
    {
        public float TimeInProduction = 0;
        public float ProductionRate = 1;

        public bool IsProductionAllowed = true;

        public List<JVehicle2> SpawnedVehicles = new List<JVehicle2>();

        public StrategicTarget2 Target;
        public StrategicGroupSpawn Data;

        /// <summary>
        /// Cached by UpdateFactionState; the owning target must call that again after its faction
        /// changes, or the spawner keeps its old on/off state.
        /// </summary>
        private bool IsCorrectFaction;
        private bool IsProductionActive;
        /// <summary>
        /// Supply taken when the current build started, refunded by CancelProduction.
        /// </summary>
        private int SupplyInUse;

        private float TickDelay = 1.0f;
        /// <summary>
        /// Starts at zero, so the first Update already runs a production check.
        /// </summary>
        private float TickCooldown;

        public GroupSpawner(StrategicTarget2 target, StrategicGroupSpawn data)
        {
            Target = target;
            Data = data;
            IsProductionAllowed = data.IsProductionAllowed;

            UpdateFactionState();
        }

        public void UpdateFactionState()
        {
            IsCorrectFaction = Target.Faction != null && Target.Faction.Name == Data.Faction;
        }

        public bool GetIsCorrectFaction()
        {
            return IsCorrectFaction;
        }

        public bool GetIsProductionActive()
        {
            return IsProductionActive;
        }

        /// <summary>
        /// Example: with GroupCount 3, Cost 2 and two leaders alive, a target holding 2 supply can
        /// start another build; a build that is already running blocks a second one.
        /// </summary>
        public bool CanProduceNewGroup()
        {
            var hasEnoughSupply = Target.Supply >= Data.Cost;
            var isBelowMaxGroupCount = GetActiveGroupCount() < Data.GroupCount;
            var isNotDestroyed = !Target.IsTargetDestroyed;

            return IsProductionAllowed && !IsProductionActive && hasEnoughSupply && isBelowMaxGroupCount && isNotDestroyed;
        }

        public float GetProductionProgress()
        {
            return TimeInProduction / Data.BuildTime;
        }

        public void CancelProduction()
        {
            Target.AddSupply(SupplyInUse);
            IsProductionActive = false;
            TimeInProduction = 0;
            SupplyInUse = 0;
        }

        public void Update(float deltaTime)
        {
            if (!IsCorrectFaction)
                return;

            TickCooldown -= Time.deltaTime;
            if (TickCooldown <= 0)
            {
                if (CanProduceNewGroup())
                {
                    BeginProduction();
                }

                TickCooldown = TickDelay;
            }

            if (IsProductionActive)
            {
                // The health floor of 0.1 keeps a badly damaged target building slowly: with
                // BuildTime 5 and rate 1, a build takes 5 seconds at full health, 10 at half
                // health and 50 at zero health.
                var hpProductionRate = ProductionRate * Mathf.Max(Target.GetCriticalTargetHPNormalized(), 0.1f);
                TimeInProduction += deltaTime * hpProductionRate;
            }

            // Supply taken at the start is kept on completion; only CancelProduction returns it.
            if (TimeInProduction >= Data.BuildTime)
            {
                SpawnGroup();

                IsProductionActive = false;
                SupplyInUse = 0;
                TimeInProduction = 0;
            }
        }

        public int GetActiveGroupCount()
        {
            // SpawnedVehicles holds leaders and members alike, so counting the vehicles whose
            // IsGroupLeader is true gives the number of groups.
            int countOfLeaders = 0;
            foreach (var vehicle in SpawnedVehicles)
            {
                if (vehicle.IsGroupLeader())
                    countOfLeaders++;
            }
            return countOfLeaders;
        }

        public void DespawnAllUnits()
        {
            // Handlers come off before the destroy so the destroy callbacks do not reach
            // RemoveVehicle for a list that is being cleared.
            foreach (var spawnedVehicle in SpawnedVehicles)
            {
                spawnedVehicle.OnThisVehicleDestroyed -= RemoveVehicle;
                spawnedVehicle.OnThisVehicleGameObjectDestroyed -= RemoveVehicle;
                GameObject.Destroy(spawnedVehicle.gameObject);
            }
            SpawnedVehicles.Clear();
        }

        private void BeginProduction()
        {
            IsProductionActive = true;
            TimeInProduction = 0;
            SupplyInUse = Data.Cost;
            Target.TakeSupply(SupplyInUse);
        }

        private void SpawnGroup()
        {
            // Flattening a random direction and scaling it by 1.2 times the radius puts the group
            // on a ring just outside the target; radius 500 gives 600 units from its centre.
            var spawnPosition = Random.onUnitSphere;
            spawnPosition.y = 0;
            spawnPosition.Normalize();
            spawnPosition *= Target.Radius * 1.2f;
            spawnPosition += Target.transform.position;

            var group = JVehicle2.SpawnGroup(spawnPosition, Target.transform.rotation, Data.Name, Data.VehicleType, Data.GroupSize, Target.Faction, Data.Mission);
            // No navmesh at the spot: no group, and the build's supply is spent.
            if (group == null)
                return;
            SpawnedVehicles.Add(group);
            // Both events are subscribed so either destruction path drops the vehicle from the
            // list.
            group.OnThisVehicleDestroyed += RemoveVehicle;
            group.OnThisVehicleGameObjectDestroyed += RemoveVehicle;

            foreach (var member in group.Members)
            {
                SpawnedVehicles.Add(member);
                member.OnThisVehicleDestroyed += RemoveVehicle;
                member.OnThisVehicleGameObjectDestroyed += RemoveVehicle;
            }
        }

        private void RemoveVehicle(JVehicle2 vehicle)
        {
            // Both handlers come off, so a second event for the same vehicle does not run this
            // again.
            vehicle.OnThisVehicleDestroyed -= RemoveVehicle;
            vehicle.OnThisVehicleGameObjectDestroyed -= RemoveVehicle;
            SpawnedVehicles.Remove(vehicle);
        }
    }
}
