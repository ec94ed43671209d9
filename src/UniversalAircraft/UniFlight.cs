using System;
using System.Collections.Generic;
using Falcon.Factions;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    /// <summary>How readily a flight engages: Aggressive at its ROE's full range, Defensive only close in.</summary>
    public enum Stance
    {
        Aggressive,
        Defensive
    }

    /// <summary>Skill of an AI pilot: faster reactions, steadier aim and longer shots with more skill.</summary>
    public enum PilotSkill
    {
        Rookie,
        Average,
        Veteran,
        Ace
    }

    /// <summary>The kinds of flight mission.</summary>
    public enum MissionType
    {
        Idle,
        FlyPath,
        CombatAirPatrol
    }

    /// <summary>
    /// Rules of engagement: which target kinds a flight may attack and from how far (metres).
    /// </summary>
    [Serializable]
    public class ROEData
    {
        public bool EngageAircraft = true;
        public bool EngageGround = false;
        public float EngageRange = 15000f;

        /// <summary>Air-to-air only.</summary>
        public static ROEData Fighter => new ROEData { EngageAircraft = true, EngageGround = false, EngageRange = 15000f };
        /// <summary>Air and ground targets.</summary>
        public static ROEData Attacker => new ROEData { EngageAircraft = true, EngageGround = true, EngageRange = 10000f };
    }

    /// <summary>
    /// A group of aircraft flying one mission together: the first aircraft still flying leads and
    /// the others hold formation on it.
    /// </summary>
    public class UniFlight
    {
        /// <summary>The flight's callsign.</summary>
        public string Name { get; private set; }
        /// <summary>How readily the flight engages.</summary>
        public Stance Stance { get; private set; }
        /// <summary>The flight's rules of engagement.</summary>
        public ROEData ROE { get; private set; }
        /// <summary>The flight's coalition, from the first aircraft added.</summary>
        public Coalition Coalition { get; private set; } = Coalition.Neutral;
        /// <summary>Every aircraft of the flight, in formation order.</summary>
        public List<UniAircraft> Aircraft { get; private set; } = new List<UniAircraft>();
        /// <summary>The mission the flight flies.</summary>
        public MissionBase Mission { get; private set; }

        /// <summary>Creates an empty flight.</summary>
        public UniFlight(string wingName, Stance stance, ROEData roe)
        {
            Name = wingName;
            Stance = stance;
            ROE = roe ?? ROEData.Fighter;
        }

        /// <summary>The first aircraft still flying, or null.</summary>
        public UniAircraft Lead => Aircraft.Find(a => a != null && !a.IsDestroyed);

        /// <summary>True when no aircraft of the flight is still flying (also for an empty flight).</summary>
        public bool IsDestroyed => Lead == null;

        /// <summary>Adds an aircraft at the end of the formation.</summary>
        public void AddAircraft(UniAircraft aircraft)
        {
            if (aircraft == null)
            {
                return;
            }

            if (Aircraft.Count == 0)
            {
                Coalition = aircraft.Target.Coalition;
            }

            Aircraft.Add(aircraft);
            aircraft.Flight = this;
        }

        /// <summary>Replaces the flight's mission.</summary>
        public void StartNewMission(MissionBase mission)
        {
            Mission = mission;
            if (mission != null && Lead != null)
            {
                mission.Start(this);
            }
        }

        /// <summary>Position of an aircraft in the formation among those still flying (0 = lead).</summary>
        public int GetFormationIndex(UniAircraft aircraft)
        {
            int index = 0;
            foreach (UniAircraft a in Aircraft)
            {
                if (a == aircraft)
                {
                    return index;
                }

                if (a != null && !a.IsDestroyed)
                {
                    index++;
                }
            }

            return index;
        }
    }

    /// <summary>
    /// Everything needed to spawn a flight: callsign, aircraft type, loadout, size, place, stance,
    /// ROE, skill and the mission.
    /// </summary>
    public class FlightSpawn
    {
        private static readonly string[] BlueNames = { "Viper", "Cobra", "Hornet", "Eagle", "Hawk", "Raptor", "Falcon", "Lancer" };
        private static readonly string[] RedNames = { "Bandit", "Wolf", "Bear", "Fencer", "Fishbed", "Flogger", "Vulture", "Kestrel" };
        private static int blueIndex;
        private static int redIndex;

        public string Name;
        public string Aircraft;
        public string Loadout;
        public int Count;
        public Vector3 Position;
        public Quaternion Rotation;
        public Stance Stance;
        public ROEData ROE;
        public PilotSkill Skill;
        public MissionBase Mission;

        /// <summary>Creates the spawn description.</summary>
        public FlightSpawn(string name, string aircraft, string loadout, int count, Vector3 position, Quaternion rotation,
            Stance stance, ROEData roe, PilotSkill skill, MissionBase mission)
        {
            Name = name;
            Aircraft = aircraft;
            Loadout = loadout;
            Count = count;
            Position = position;
            Rotation = rotation;
            Stance = stance;
            ROE = roe;
            Skill = skill;
            Mission = mission;
        }

        /// <summary>The next blue callsign, in turn, passing over the player's wing name.</summary>
        public static string GetGenericBlueName()
        {
            string name = BlueNames[blueIndex++ % BlueNames.Length];
            return name == Falcon.Game2.GameSettings.Player.WingName ? GetGenericBlueName() : name;
        }

        /// <summary>The next red callsign, in turn.</summary>
        public static string GetGenericRedName()
        {
            return RedNames[redIndex++ % RedNames.Length];
        }

        /// <summary>The next callsign for the coalition (red for Red, blue otherwise).</summary>
        public static string GetGenericNameByCoalition(Coalition coalition)
        {
            return coalition == Coalition.Red ? GetGenericRedName() : GetGenericBlueName();
        }
    }
}
