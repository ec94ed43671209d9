using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Falcon.Factions
{
    /// <summary>
    /// A side of the war, read from Data/Factions/*.json: its name, coalition, colour and the
    /// ground formations it fields.
    /// </summary>
    public class JFaction
    {
        /// <summary>
        /// Unique key, e.g. "USA".
        /// </summary>
        public string Name = "";

        /// <summary>
        /// Name shown to the player.
        /// </summary>
        public string DisplayName = "";

        /// <summary>
        /// Side the faction fights on.
        /// </summary>
        public Coalition Coalition = Coalition.Neutral;

        /// <summary>
        /// Colour as "RRGGBB" hex in the JSON ("Color").
        /// </summary>
        [JsonProperty("Color")]
        public string ColorHex = "FFFFFF";

        /// <summary>
        /// Ground formations the faction can spawn.
        /// </summary>
        public List<Formation> Formations = new List<Formation>();

        /// <summary>
        /// The faction colour; white when ColorHex does not parse.
        /// </summary>
        [JsonIgnore]
        public Color Color => ColorUtility.TryParseHtmlString("#" + ColorHex, out Color color) ? color : Color.white;

        /// <summary>
        /// The formation whose Name or ShortName matches, or null.
        /// </summary>
        public Formation GetFormationByName(string formationName)
        {
            foreach (Formation formation in Formations)
            {
                if (formation.Name == formationName || formation.ShortName == formationName)
                {
                    return formation;
                }
            }
            Debug.LogError($"Faction {Name} has no formation named {formationName}");
            return null;
        }
    }
}
