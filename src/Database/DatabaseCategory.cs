/*
 * Lists database categories; StringEnumConverter makes JSON hold names such as "FixedWing", so a
 * renamed member no longer matches older text.
 */
using Falcon.Constants;
using Falcon.Database;
using Falcon.Factions;
using Falcon.Levels;
using Falcon.MissionEditing;
using Falcon.Vehicles;
using Newtonsoft.Json;
using UnityEngine;

namespace Falcon.Database
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum DatabaseCategory
    {
        FixedWing,
        AirDefense,
        Munition,
        RotaryWing,
        Vehicle,
        Sea
    }
}
