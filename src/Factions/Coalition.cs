/*
 * Declares coalition, formation position and unit size enums, which JSON stores by member name,
 * plus the IFriendOrFoe interface.
 */
using Newtonsoft.Json;

namespace Falcon.Factions
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum Coalition
    {
        Blue, Red, Neutral
    }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum FormationPosition
    {
        Front, Rear
    }

    /// <summary>
    /// Implementers report a faction name and coalition and accept a JFaction through SetFaction.
    /// </summary>
    public interface IFriendOrFoe
    {
        string Faction { get; }
        Coalition Coalition { get; }
        void SetFaction(JFaction faction);
    }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum UnitSize
    {
        Platoon, Company, Battalion
    }
}
