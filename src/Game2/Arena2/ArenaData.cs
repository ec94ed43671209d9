using System.Collections.Generic;
using System.IO;
using Falcon.Constants;
using Newtonsoft.Json;

namespace Falcon.Game2.Arena2
{
    /// <summary>
    /// One arena of a map, read from Data/Arenas/&lt;MapName&gt;.json: the player's side, the
    /// pilots and tickets, the data of each strategic target and the objectives.
    /// </summary>
    public class ArenaData
    {
        public string MapName = string.Empty;
        public string PlayerFaction = "USA";
        public int Pilots = 10;
        public int TicketsBlue = 100;
        public int TicketsRed = 100;
        /// <summary>
        /// Tickets a side loses for each target it loses.
        /// </summary>
        public int TicketsPerTarget = 10;
        /// <summary>
        /// Tickets the player's side loses for each pilot lost.
        /// </summary>
        public int TicketsPerPilot = 5;
        public List<ArenaStrategicTarget> Targets = new List<ArenaStrategicTarget>();
        public List<ArenaObjective> Objectives = new List<ArenaObjective>();

        /// <summary>
        /// Reads the arena of the named map, or null when it has none.
        /// </summary>
        public static ArenaData Load(string mapName)
        {
            string path = Path.Combine(Directories.ArenaMissionsPath, mapName + ".json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<ArenaData>(File.ReadAllText(path)) : null;
        }
    }
}
