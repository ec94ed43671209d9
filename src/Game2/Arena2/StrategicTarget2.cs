/*
 * Scene component for one capturable strategic target: it keeps strength, supply and faction,
 * listens to its critical buildings and runs a GroupSpawner per configured group while the arena
 * logic is running. Every enabled instance registers in static collections used for coalition
 * queries such as finding the closest or a random target. InitializeForArena loads an
 * ArenaStrategicTarget, resets the spawners and spawns defensive flights. Capture lowers strength
 * and hands the target over through the arena game, and losing every critical building disables
 * the target, cancels production and empties supply.
 */
using Falcon.Buildings;
using Falcon.Factions;
using Falcon.Game2;
using Falcon.Game2.UI;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Game2.Arena2
{
    public class StrategicTarget2 : MonoBehaviour
    {
        [Header("References")]
        public StrategicTarget2Visual VisualsPrefab;

        public bool IsTargetArenaActive = false;
        public bool IsBeingCaptured;

        [Header("Target")]
        public string DisplayName = string.Empty;

        public float Radius = 500.0f;

        public List<StrategicTarget2> Links = new List<StrategicTarget2>();

        // If all these buildings are destroyed, the target is disabled
        public List<Building> CriticalBuildings = new List<Building>();

        [Header("Attached Airfield")]
        public Airfield2 Airfield;
        public ArenaAirfield AirfieldData = new ArenaAirfield();

        [Header("Gameplay")]
        public float FormationSpawnTime = 90.0f;

        public float Strength = 100;
        public float StrengthMax = 100;
        /// <summary>
        /// Drives the capture arc in the visual: 100 of 100 gives 1, and 25 of 100 gives 0.25.
        /// </summary>
        public float StrengthNormalized => Strength / StrengthMax;

        public int Supply = 30;
        public int SupplyMax = 30;

        public ArenaStrategicTarget Data = new ArenaStrategicTarget();

        public List<GroupSpawner> Groups = new List<GroupSpawner>();

        [Header("DEBUG")]
        public string DebugFaction = "USA";

        /// <summary>
        /// Every enabled target, added in OnEnable and removed in OnDisable.
        /// </summary>
        public static List<StrategicTarget2> AllLoadedTarget = new List<StrategicTarget2>();
        /// <summary>
        /// Keyed by GameObject name; Dictionary.Add throws if a second enabled target has the same
        /// name.
        /// </summary>
        public static Dictionary<string, StrategicTarget2> AllLoadedTargetsByMapName = new Dictionary<string, StrategicTarget2>();

        /// <summary>
        /// Shared scratch list, cleared at the start of each static query that uses it.
        /// </summary>
        private static List<StrategicTarget2> workingList = new List<StrategicTarget2>();

        private List<JVehicle2> SpawnedVehicles = new List<JVehicle2>();

        /// <summary>
        /// Strength from the previous running frame, compared in Update to set IsBeingCaptured.
        /// </summary>
        private float lastStrength;

        /// <summary>
        /// Static switch set by StartArenaLogic and StopArenaLogic; Capture checks the arena game's
        /// own running flag instead.
        /// </summary>
        public static bool IsArenaRunning { get; private set; } = false;

        public Action<StrategicTarget2> OnAllCriticalBuildingsDestroyed;

        public JFaction Faction { get; private set; }
        /// <summary>
        /// Neutral while the target has no faction.
        /// </summary>
        public Coalition Coalition => Faction != null ? Faction.Coalition : Coalition.Neutral;

        public bool HasAirfield => Airfield != null;

        public bool IsTargetDestroyed { get; private set; }

        private void Awake()
        {
            // Runs before any arena data is loaded, so the inspector StrengthMax and DebugFaction
            // give the target a usable state on their own.
            Strength = StrengthMax;
            lastStrength = Strength;

            if (DebugFaction.Length > 0)
                SetFaction(DebugFaction);

            IsTargetArenaActive = false;

            // The visual is created as a child and takes the radius once in SetNewTarget, so later
            // Radius changes do not resize its discs.
            var visuals = Instantiate(VisualsPrefab, transform);
            visuals.SetNewTarget(this);

            SpawnedVehicles.Clear();
        }

        private void OnEnable()
        {
            AllLoadedTarget.Add(this);
            AllLoadedTargetsByMapName.Add(name, this);

            foreach (var critBuilding in CriticalBuildings)
            {
                // Subscribed here and removed in OnDisable so a disabled target stops reacting to
                // building loss.
                critBuilding.OnDestroyed += OnCriticalBuildingDestroyed;
            }
        }

        private void OnDisable()
        {
            AllLoadedTarget.Remove(this);
            AllLoadedTargetsByMapName.Remove(name);

            foreach (var critBuilding in CriticalBuildings)
            {
                critBuilding.OnDestroyed -= OnCriticalBuildingDestroyed;
            }
        }

        private void Update()
        {
            if (!IsArenaRunning)
                return;

            // A target with no faction neither tracks capture nor ticks its spawners.
            if (Faction == null)
                return;

            // True only on frames where strength dropped since the previous running frame; the
            // visual reads it for its capture line.
            IsBeingCaptured = Strength < lastStrength;
            lastStrength = Strength;

            foreach (var group in Groups)
            {
                group.Update(Time.deltaTime);
            }
        }

        private void RemoveVehicle(JVehicle2 toRemove)
        {
            toRemove.OnThisVehicleDestroyed -= RemoveVehicle;
            SpawnedVehicles.Remove(toRemove);
        }

        public static void StartArenaLogic()
        {
            IsArenaRunning = true;
        }

        public static void StopArenaLogic()
        {
            IsArenaRunning = false;
        }

        public static void DisableAllTargets()
        {
            // Marks each target inactive; IsTargetArenaActive gates coalition queries, the visuals
            // and the disable message.
            foreach (var strategicTarget in AllLoadedTarget)
            {
                strategicTarget.IsTargetArenaActive = false;
            }
        }

        /// <summary>
        /// Only arena-active targets count; returns null when none matches the coalition.
        /// </summary>
        public static StrategicTarget2 FindClosestStrategicTargetOfCoalition(Vector3 fromPosition, Coalition coalition)
        {
            float closestDistance = float.MaxValue;
            StrategicTarget2 closestTarget = null;
            foreach (var target in AllLoadedTarget)
            {
                if (target.IsTargetArenaActive && target.Coalition == coalition)
                {
                    var distance = Vector3.Distance(fromPosition, target.transform.position);
                    if (distance < closestDistance)
                    {
                        closestTarget = target;
                        closestDistance = distance;
                    }
                }
            }
            return closestTarget;
        }

        public static int GetCountOfTargetsWithCoalition(Coalition coalition)
        {
            workingList.Clear();
            foreach (var target in AllLoadedTarget)
            {
                // Only targets active in the arena count. A target with no faction is Neutral.
                if (target.IsTargetArenaActive && target.Coalition == coalition)
                {
                    workingList.Add(target);
                }
            }

            return workingList.Count;
        }

        /// <summary>
        /// Unlike the other queries, this one does not check IsTargetArenaActive, so inactive
        /// targets can be picked; returns null when only the excluded target matches or none does.
        /// </summary>
        public static StrategicTarget2 GetRandomTargetWithCoalition(Coalition coalition, StrategicTarget2 exclude)
        {
            workingList.Clear();
            foreach (var target in AllLoadedTarget)
            {
                if (target == exclude)
                    continue;

                if (target.Coalition == coalition)
                {
                    workingList.Add(target);
                }
            }

            if (workingList.Count <= 0)
                return null;

            return workingList[UnityEngine.Random.Range(0, workingList.Count)];
        }

        public void InitializeForArena(ArenaStrategicTarget data)
        {
            Data = data;

            // An empty display name falls back to the GameObject name.
            DisplayName = Data.DisplayName.Length > 0 ? Data.DisplayName : name;
            // Faction is set before the spawners are created, so each new GroupSpawner caches the
            // matching faction state in its constructor.
            SetFaction(Data.Faction);
            FormationSpawnTime = Data.RespawnTimer;
            Strength = Data.Strength;
            StrengthMax = Data.MaxStrength;
            Supply = Data.Supply;
            SupplyMax = Data.MaxSupply;
            lastStrength = Strength;

            // Old groups are despawned first so their vehicles are not left in the world without a
            // spawner tracking them.
            foreach (var group in Groups)
                group.DespawnAllUnits();
            // A restarted arena replaces the spawners rather than adding to them.
            Groups.Clear();

            // Create the spawners from the target data, they spawn units all by themselves
            foreach (var spawn in Data.Groups)
            {
                Groups.Add(new GroupSpawner(this, spawn));
            }

            // Defensive flights are spawned on every call, regardless of flights spawned earlier.
            foreach (var flight in Data.Airfield.DefensiveFlights)
            {
                SpawnFlight(flight);
            }

            if (Airfield != null)
            {
                Airfield.DisplayName = DisplayName;
            }
        }

        public int GetCriticalTargetCount()
        {
            return CriticalBuildings.Count;
        }

        public int GetCriticalTargetDestroyedCount()
        {
            int countOfDestroyedCriticalTargets = 0;
            foreach (var criticalTarget in CriticalBuildings)
            {
                if (criticalTarget.IsDestroyed)
                    countOfDestroyedCriticalTargets++;
            }
            return countOfDestroyedCriticalTargets;
        }

        /// <summary>
        /// Average of the buildings' normalized HP: two buildings at 1.0 and 0.4 give 0.7, which
        /// GroupSpawner uses to scale build speed.
        /// </summary>
        public float GetCriticalTargetHPNormalized()
        {
            float totalNormalized = 0;

            int countOfCriticalTargets = CriticalBuildings.Count;
            foreach (var criticalTarget in CriticalBuildings)
            {
                totalNormalized += criticalTarget.GetNormalizedHP();
            }

            return totalNormalized / countOfCriticalTargets;
        }

        public void DestroyAllCriticalTargets()
        {
            foreach (var criticalTarget in CriticalBuildings)
            {
                if (!criticalTarget.IsDestroyed)
                    criticalTarget.DestroyBuilding();
            }
        }

        /// <summary>
        /// Amounts below 1 are ignored and the result is capped: 28 supply plus 5 with a max of 30
        /// gives 30.
        /// </summary>
        public void AddSupply(int supplyToAdd)
        {
            if (supplyToAdd < 1)
                return;

            Supply += supplyToAdd;
            Supply = Mathf.Min(Supply, SupplyMax);
        }

        /// <summary>
        /// Amounts below 1 are ignored and supply never drops under 0.
        /// </summary>
        public void TakeSupply(int supplyToTake)
        {
            if (supplyToTake < 1)
                return;

            Supply -= supplyToTake;
            Supply = Mathf.Max(0, Supply);
        }

        /// <summary>
        /// Two checks come first: the arena game must be running, and the capturing faction's
        /// coalition must differ from this target's.
        /// </summary>
        public void Capture(float captureStrength, string capturedByFaction)
        {
            if (!SingletonMonobehaviour<GameLogic>.Instance.ArenaGame.IsArenaRunning)
                return;

            if (FactionLoader.GetCoalitionByName(capturedByFaction) == Coalition)
                return;

            Strength -= captureStrength;

            // Strength is not clamped; once it reaches zero or below, the arena game performs the
            // handover. For example, strength 10 hit by 15 gives -5 and a capture.
            if (Strength <= 0)
            {
                SingletonMonobehaviour<GameLogic>.Instance.ArenaGame.CaptureTargetWithFaction(this, capturedByFaction);
            }
        }

        public int GetFriendlyLinksCount()
        {
            int count = 0;
            foreach (var link in Links)
            {
                // A linked target with no faction is Neutral, so it does not count as friendly.
                if (link.Coalition == Coalition)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Any link whose coalition differs counts, including neutral ones.
        /// </summary>
        public int GetEnemyLinksCount()
        {
            int count = 0;
            foreach (var link in Links)
            {
                if (link.Coalition != Coalition)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Clears the caller's list and then fills it, so a reused list avoids allocations; the
        /// return value equals the list's count.
        /// </summary>
        public int GetFriendlyLinks(ref List<StrategicTarget2> links)
        {
            links.Clear();
            foreach (var link in Links)
            {
                if (link.Coalition == Coalition)
                    links.Add(link);
            }
            return links.Count;
        }

        public int GetEnemyLinks(ref List<StrategicTarget2> links)
        {
            links.Clear();
            foreach (var link in Links)
            {
                if (link.Coalition != Coalition)
                    links.Add(link);
            }
            return links.Count;
        }

        private UniFlight SpawnFlight(ArenaAirfieldFlight flightParams)
        {
            Vector3 position;
            Quaternion rotation;
            if (Airfield != null)
            {
                // With an airfield, the flight appears 100 units above the first runway's
                // centerline point, facing along the runway; the airfield must have at least one
                // runway.
                position = Airfield.Runways[0].GetCenterlinePoint();
                position.y += 100;
                rotation = Airfield.Runways[0].transform.rotation;
            }
            else
            {
                // Without an airfield, the position comes from a random direction scaled by half
                // the radius and offset by the target's position.
                position = UnityEngine.Random.onUnitSphere;
                position.y = 1000;
                position *= Radius * 0.5f;
                position += transform.position;
                rotation = transform.rotation;
            }

            // An empty wing name falls back to a generic name for the target's coalition.
            var labelName = flightParams.WingName.Length > 0 ? flightParams.WingName : FlightSpawn.GetGenericNameByCoalition(Coalition);

            // The patrol altitude is 1500 above the target's own height.
            var mission = flightParams.Mission == MissionType.CombatAirPatrol ?
                new MissionCombatAirPatrol(transform.position.y + 1500) :
                new MissionCombatAirPatrol(transform.position.y + 1500);

            var flightSpawn = new FlightSpawn(labelName, flightParams.Aircraft, flightParams.Loadout, flightParams.Count, position, rotation, flightParams.Stance, ROEData.Fighter, flightParams.Skill, mission);
            return UniAircraftLoader.SpawnFormation(flightSpawn, Faction);
        }

        private void OnCriticalBuildingDestroyed(Building building)
        {
            int critCount = GetCriticalTargetCount();
            int deadCount = GetCriticalTargetDestroyedCount();
            // The IsTargetDestroyed check makes this fire once per disable; RestoreOwnedBuildings
            // clears it, so the next full loss fires again.
            if (critCount == deadCount && !IsTargetDestroyed)
            {
                IsTargetDestroyed = true;
                OnAllCriticalBuildingsDestroyed?.Invoke(this);

                if (IsTargetArenaActive)
                {
                    string targetColor = ColorUtility.ToHtmlStringRGB(Faction != null ? Faction.Color : Color.white);
                    FlightMessages2.AddMessage("<color=#" + targetColor + ">" + DisplayName + "</color>" + " has been disabled.", FlightMessageType.Mission, 5.0f);
                }

                // Cancelling refunds each build's supply, then supply is set to 0, so the target
                // ends with none whatever was refunded.
                foreach (var group in Groups)
                {
                    group.CancelProduction();
                }
                Supply = 0;
            }
        }

        public void SetFaction(string factionName)
        {
            FactionLoader.LoadFactionsSafe();
            Faction = FactionLoader.GetFactionByName(factionName);

            // Each critical building must carry a Target component, which receives the new
            // faction.
            foreach (var criticalTarget in CriticalBuildings)
            {
                criticalTarget.GetComponent<Target>().SetFaction(Faction);
            }

            // Spawners recompute whether their faction matches, which switches their production on
            // or off.
            foreach (var group in Groups)
                group.UpdateFactionState();
        }

        public void RestoreOwnedBuildings()
        {
            foreach (var criticalTarget in CriticalBuildings)
                criticalTarget.GetComponent<Building>().RepairBuilding();

            IsTargetDestroyed = false;
        }

        public void SetCriticalBuildingsTargetable(bool areTargetable)
        {
            foreach (var critBuilding in CriticalBuildings)
            {
                // The Target component is enabled or disabled per the flag, while faction and the
                // important flag are reapplied in both cases.
                var target = critBuilding.GetComponent<Target>();
                target.enabled = areTargetable;
                target.SetFaction(Faction);
                target.IsImportant = true;
            }
        }
    }
}
