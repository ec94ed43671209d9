using Falcon.Factions;
using Falcon.UniversalAircraft;
using Newtonsoft.Json;

namespace Falcon.Game2.InstantAction
{
    /// <summary>
    /// How and where the player starts: aircraft, loadout, faction and airfield.
    /// </summary>
    public class PlayerSpawnParams
    {
        public StartLocation StartLocation = StartLocation.Runway;
        /// <summary>
        /// An Airfield2 object name, or in the arena the map name of a strategic target.
        /// </summary>
        public string Airfield = string.Empty;
        public string PlayerAircraftName = "AV8B";
        public string LoadoutName = "Clean";
        public string Faction = "USA";
    }

    /// <summary>
    /// One AI wing of a quick mission; a Count of 0 spawns nothing.
    /// </summary>
    public class QuickMissionWing
    {
        public int Count;
        public string UnitName = "AV8B";
        public PilotSkill Skill = PilotSkill.Average;

        public QuickMissionWing()
        {
        }

        public QuickMissionWing(int count, string unitName, PilotSkill skill)
        {
            Count = count;
            UnitName = unitName;
            Skill = skill;
        }
    }

    /// <summary>
    /// Names a strategic target of the map (its object name).
    /// </summary>
    public class QuickMissionTarget
    {
        public string Name = string.Empty;
    }

    /// <summary>
    /// Free flight: where the player starts.
    /// </summary>
    public class FreeFlightOptions
    {
        public StartLocation StartLocation = StartLocation.Runway;
        /// <summary>
        /// Airfield2 object name.
        /// </summary>
        public string Airfield = string.Empty;
    }

    /// <summary>
    /// Dogfight: height, start geometry, loadout and up to four wings a side. By default two wings
    /// of two a side.
    /// </summary>
    public class DogfightOptions
    {
        public float AltitudeMeters = 3000f;
        public DogfightSituation Situation = DogfightSituation.Neutral;
        public float SeparationMeters = 6000f;
        public DogfightLoadouts Loadout = DogfightLoadouts.Dogfight;

        public QuickMissionWing AlliedWing1 = new QuickMissionWing(2, "AV8B", PilotSkill.Average);
        public QuickMissionWing AlliedWing2 = new QuickMissionWing(2, "AV8B", PilotSkill.Average);
        public QuickMissionWing AlliedWing3 = new QuickMissionWing();
        public QuickMissionWing AlliedWing4 = new QuickMissionWing();
        public QuickMissionWing EnemyWing1 = new QuickMissionWing(2, RedFighter, PilotSkill.Average);
        public QuickMissionWing EnemyWing2 = new QuickMissionWing(2, RedFighter, PilotSkill.Average);
        public QuickMissionWing EnemyWing3 = new QuickMissionWing();
        public QuickMissionWing EnemyWing4 = new QuickMissionWing();

        /// <summary>
        /// The red fighter of the aircraft data.
        /// </summary>
        public const string RedFighter = "MIG21";
    }

    /// <summary>
    /// Strike: the target, the factions, the start distance, up to three vehicle formations a
    /// side ("" skips a slot) and two AI wings a side.
    /// </summary>
    public class StrikeOptions
    {
        public string BlueFaction = "USA";
        public string RedFaction = "Russia";
        /// <summary>
        /// The strategic target to destroy; by default the red "Factory" of ActionIsland.
        /// </summary>
        public QuickMissionTarget Target = new QuickMissionTarget { Name = "Factory" };
        /// <summary>
        /// Distance between the two sides' anchors in nautical miles.
        /// </summary>
        public float StartDistanceMiles = 10f;
        public string[] EnemyFormations = { "Armor Platoon", "AA Section", "" };
        public string[] FriendlyFormations = { "Armor Platoon", "", "" };

        public QuickMissionWing AlliedWing1 = new QuickMissionWing(2, "AV8B", PilotSkill.Average);
        public QuickMissionWing AlliedWing2 = new QuickMissionWing();
        public QuickMissionWing EnemyWing1 = new QuickMissionWing(2, DogfightOptions.RedFighter, PilotSkill.Average);
        public QuickMissionWing EnemyWing2 = new QuickMissionWing();

        [JsonIgnore] public JFaction Blufor => FactionLoader.GetFactionByName(BlueFaction);
        [JsonIgnore] public JFaction Redfor => FactionLoader.GetFactionByName(RedFaction);
    }
}
