using Falcon.Targeting.Air;
using UnityEngine;
using UnityEngine.UI;
using Falcon.Factions;
using Falcon.Vehicles;
using Shapes;
using Falcon.Targeting;
using Falcon.Database;

namespace Falcon.Game2.UI
{
    /// <summary>
    /// Members take integer values by position, starting from zero.
    /// </summary>
    public enum GameRadarTrackType
    {
        Aircraft,
        Vehicle,
        AntiAirGun,
        AntiAirMissile,
    }
}
