/*
 * Plain data classes that describe an arena setup: each strategic target with its strength,
 * supply, airfield flights and ground group spawns, plus capture or disable objectives.
 * StrategicTarget2.InitializeForArena copies these values onto a scene target and turns each group
 * spawn entry into a GroupSpawner.
 */
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Game2.Arena2
{
    [System.Diagnostics.DebuggerDisplay("{DisplayName} {MapName} | {Faction} | {Strength}/{MaxStrength}")]
    public class ArenaStrategicTarget
    {
        public string MapName = string.Empty;
        public string DisplayName = string.Empty;
        public string Faction = string.Empty;

        /// <summary>
        /// Copied into StrategicTarget2.FormationSpawnTime when the target is set up for the arena.
        /// </summary>
        public float RespawnTimer = 300;
        public float RespawnDelay;

        public float Strength = 100;
        public float MaxStrength = 100;

        /// <summary>
        /// Supply is spent by group production; MaxSupply caps what AddSupply can refill.
        /// </summary>
        public int Supply = 30;
        public int MaxSupply = 30;

        public ArenaAirfield Airfield = new ArenaAirfield();

        // Defines both the starting groups and how to produce / respawn them
        public List<StrategicGroupSpawn> Groups = new List<StrategicGroupSpawn>();
    }

    [System.Diagnostics.DebuggerDisplay("Flights: {DefensiveFlights.Count}")]
    public class ArenaAirfield
    {
        public List<ArenaAirfieldFlight> DefensiveFlights = new List<ArenaAirfieldFlight>();
    }

    [System.Diagnostics.DebuggerDisplay("{Faction} {Aircraft}x{Count} | {Loadout} | {Skill}")]
    public class ArenaAirfieldFlight
    {
        public string Faction = string.Empty;

        public string WingName = string.Empty;
        public List<string> Callsigns = new List<string>();

        public string Aircraft = string.Empty;
        public string Loadout = string.Empty;
        public int Count;

        public Stance Stance;
        public PilotSkill Skill = PilotSkill.Average;

        public MissionType Mission = MissionType.CombatAirPatrol;
    }

    [System.Diagnostics.DebuggerDisplay("{Goal} {Target}")]
    public class ArenaObjective
    {
        public GoalTypes Goal;
        public string Target = string.Empty;

        public enum GoalTypes
        {
            Capture,
            Disable,
        }
    }

    /// <summary>
    /// One kind of ground group a target can build: GroupCount caps how many groups are alive at
    /// once, each has GroupSize vehicles, Cost supply is taken when a build starts, and BuildTime
    /// is the build length in seconds at full critical-building health.
    /// </summary>
    public class StrategicGroupSpawn
    {
        public string Name = string.Empty;
        /// <summary>
        /// The spawner runs only while this equals the owning target's faction name.
        /// </summary>
        public string Faction = string.Empty;
        public string VehicleType = "M60A1";
        public int GroupSize = 4;
        public int GroupCount = 3;
        public float BuildTime = 5;
        public bool IsProductionAllowed = true;
        public int Cost = 2;
        public StrategicMission Mission = StrategicMission.Attack;
    }
}
