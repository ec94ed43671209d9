using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Falcon.Factions;
using Falcon.Game2.InstantAction;
using Falcon.Game2.UI;
using UnityEngine;

namespace Falcon.Game2.Arena2
{
    /// <summary>
    /// Runs an arena on the loaded map: applies the arena data to the strategic targets, starts
    /// their logic, hands captured targets to their new owners, flies the player's sorties while
    /// pilots remain and scores the match.
    /// </summary>
    public class ArenaGame : MonoBehaviour
    {
        /// <summary>
        /// The arena game of the scene, null when there is none.
        /// </summary>
        public static ArenaGame Instance { get; private set; }

        public ArenaData Data = new ArenaData();
        public bool IsArenaRunning { get; private set; }
        public bool IsArenaMissionComplete { get; private set; }
        public Coalition PlayerCoalition => FactionLoader.GetCoalitionByName(Data.PlayerFaction);
        public int PilotsAvailable { get; set; }

        /// <summary>
        /// Display names of the targets the player's side took and lost.
        /// </summary>
        public List<string> CapturedTargets = new List<string>();
        public List<string> LostTargets = new List<string>();

        /// <summary>
        /// Raised after each sortie with its results.
        /// </summary>
        public event System.Action<FlightResults> OnSortieEnded;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Applies the data to the loaded targets named in it, makes them active and starts the
        /// arena logic.
        /// </summary>
        public void StartArena(ArenaData data)
        {
            Data = data;
            PilotsAvailable = data.Pilots;
            CapturedTargets.Clear();
            LostTargets.Clear();
            IsArenaMissionComplete = false;

            foreach (ArenaStrategicTarget targetData in data.Targets)
            {
                if (!StrategicTarget2.AllLoadedTargetsByMapName.TryGetValue(targetData.MapName, out StrategicTarget2 target))
                {
                    Debug.LogWarning("ArenaGame: no target named " + targetData.MapName);
                    continue;
                }

                target.InitializeForArena(targetData);
                target.IsTargetArenaActive = true;
            }

            StrategicTarget2.StartArenaLogic();
            IsArenaRunning = true;
        }

        /// <summary>
        /// Stops the arena logic and deactivates the targets.
        /// </summary>
        public void StopArena()
        {
            IsArenaRunning = false;
            StrategicTarget2.StopArenaLogic();
            StrategicTarget2.DisableAllTargets();
        }

        /// <summary>
        /// Gives a target whose strength ran out to the capturing faction at full strength.
        /// </summary>
        public void CaptureTargetWithFaction(StrategicTarget2 target, string factionName)
        {
            Coalition oldCoalition = target.Coalition;
            target.SetFaction(factionName);
            target.Strength = target.StrengthMax;

            if (target.Coalition == PlayerCoalition)
                CapturedTargets.Add(target.DisplayName);
            else if (oldCoalition == PlayerCoalition)
                LostTargets.Add(target.DisplayName);

            FlightMessages2.AddMessage($"<color=#{FactionLoader.GetFactionColorString(factionName)}>{target.DisplayName}</color> has been captured.", FlightMessageType.Mission, 5f);
        }

        private void Update()
        {
            if (IsArenaRunning && !IsArenaMissionComplete && AreObjectivesMet())
            {
                IsArenaMissionComplete = true;
                FlightMessages2.AddMessage("<b>ARENA COMPLETE!</b>", FlightMessageType.Mission, 600f);
            }
        }

        /// <summary>
        /// Every objective met; with no objectives, no target left to the enemy.
        /// </summary>
        private bool AreObjectivesMet()
        {
            if (Data.Objectives.Count == 0)
                return StrategicTarget2.AllLoadedTarget.TrueForAll(x => !x.IsTargetArenaActive || x.Faction == null || x.Coalition == PlayerCoalition);

            foreach (ArenaObjective objective in Data.Objectives)
            {
                if (!StrategicTarget2.AllLoadedTargetsByMapName.TryGetValue(objective.Target, out StrategicTarget2 target))
                    continue;
                bool isMet = objective.Goal == ArenaObjective.GoalTypes.Capture ? target.Coalition == PlayerCoalition : target.IsTargetDestroyed;
                if (!isMet)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The active target of the player's side with an airfield, preferring the named one.
        /// </summary>
        public StrategicTarget2 FindPlayerAirfield(string preferredTarget)
        {
            StrategicTarget2 found = null;
            foreach (StrategicTarget2 target in StrategicTarget2.AllLoadedTarget)
            {
                if (!target.IsTargetArenaActive || !target.HasAirfield || target.Faction == null || target.Coalition != PlayerCoalition)
                    continue;
                if (found == null || target.name == preferredTarget)
                    found = target;
            }

            return found;
        }

        /// <summary>
        /// Flies sorties from a friendly airfield until the player ends one alive, the pilots run
        /// out, no friendly airfield is left or the objectives are met; then stops the arena and
        /// returns the match results.
        /// </summary>
        public async UniTask<ArenaFlightResults> RunArena(FlightGame game, PlayerSpawnParams playerSpawn)
        {
            var results = new ArenaFlightResults(Data.TicketsBlue, Data.TicketsRed);
            string preferred = playerSpawn.Airfield;
            playerSpawn.Faction = Data.PlayerFaction;

            while (IsArenaRunning && !IsArenaMissionComplete && PilotsAvailable > 0)
            {
                StrategicTarget2 airfield = FindPlayerAirfield(preferred);
                if (airfield == null)
                    break;

                playerSpawn.Airfield = airfield.name;
                game.IsPlayerKilled = false;
                results.Flight = await game.RunArenaFlight(playerSpawn, airfield.name);
                OnSortieEnded?.Invoke(results.Flight);

                if (!results.Flight.IsPlayerKilled)
                    break;
            }

            int pilotsLost = Data.Pilots - PilotsAvailable;
            bool isBlue = PlayerCoalition == Coalition.Blue;
            int blueBleed = (isBlue ? LostTargets.Count : CapturedTargets.Count) * Data.TicketsPerTarget;
            int redBleed = (isBlue ? CapturedTargets.Count : LostTargets.Count) * Data.TicketsPerTarget;
            int blueLoss = isBlue ? pilotsLost * Data.TicketsPerPilot : 0;
            int redLoss = isBlue ? 0 : pilotsLost * Data.TicketsPerPilot;
            results.BlueTargets = StrategicTarget2.GetCountOfTargetsWithCoalition(Coalition.Blue);
            results.RedTargets = StrategicTarget2.GetCountOfTargetsWithCoalition(Coalition.Red);
            results.EndMission(PilotsAvailable, blueBleed, redBleed, blueLoss, redLoss,
                Mathf.Max(0, Data.TicketsBlue - blueBleed - blueLoss), Mathf.Max(0, Data.TicketsRed - redBleed - redLoss),
                CapturedTargets, LostTargets);

            StopArena();
            return results;
        }
    }
}
