using System.Collections.Generic;
using System.IO;
using Falcon.Constants;
using Newtonsoft.Json;
using UnityEngine;

namespace Falcon.Factions
{
    /// <summary>
    /// Loads every faction from Directories.FactionsPath (one JFaction per *.json file) and looks
    /// them up by name.
    /// </summary>
    public static class FactionLoader
    {
        /// <summary>
        /// Loaded factions keyed by Name.
        /// </summary>
        public static Dictionary<string, JFaction> FactionsByName { get; private set; } = new Dictionary<string, JFaction>();

        private static bool isLoaded;

        /// <summary>
        /// Reads all faction files again, replacing what was loaded. A file that fails to parse is
        /// skipped with an error.
        /// </summary>
        public static void LoadFactions()
        {
            var factions = new Dictionary<string, JFaction>();
            if (Directory.Exists(Directories.FactionsPath))
            {
                foreach (string path in Directory.GetFiles(Directories.FactionsPath, "*.json"))
                {
                    try
                    {
                        JFaction faction = JsonConvert.DeserializeObject<JFaction>(File.ReadAllText(path));
                        if (faction != null && !string.IsNullOrEmpty(faction.Name))
                        {
                            factions[faction.Name] = faction;
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"FactionLoader: could not read {path}: {e.Message}");
                    }
                }
            }
            else
            {
                Debug.LogError($"FactionLoader: no faction folder at {Directories.FactionsPath}");
            }
            FactionsByName = factions;
            isLoaded = true;
        }

        /// <summary>
        /// Loads the factions unless they are loaded already.
        /// </summary>
        public static void LoadFactionsSafe()
        {
            if (!isLoaded)
            {
                LoadFactions();
            }
        }

        /// <summary>
        /// True when a faction of that name is loaded.
        /// </summary>
        public static bool HasFaction(string factionName)
        {
            return factionName != null && FactionsByName.ContainsKey(factionName);
        }

        /// <summary>
        /// The faction of that name, or null (with an error) when there is none.
        /// </summary>
        public static JFaction GetFactionByName(string factionName)
        {
            if (HasFaction(factionName))
            {
                return FactionsByName[factionName];
            }
            Debug.LogError($"FactionLoader: no faction named {factionName}");
            return null;
        }

        /// <summary>
        /// The faction's coalition; Neutral for an unknown faction.
        /// </summary>
        public static Coalition GetCoalitionByName(string factionName)
        {
            return HasFaction(factionName) ? FactionsByName[factionName].Coalition : Coalition.Neutral;
        }

        /// <summary>
        /// The faction's colour; white for an unknown faction.
        /// </summary>
        public static Color GetFactionColor(string factionName)
        {
            return HasFaction(factionName) ? FactionsByName[factionName].Color : Color.white;
        }

        /// <summary>
        /// The faction's colour as "RRGGBB", for rich-text colour tags.
        /// </summary>
        public static string GetFactionColorString(string factionName)
        {
            return ColorUtility.ToHtmlStringRGB(GetFactionColor(factionName));
        }
    }
}
