using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Falcon.Game2.Settings;
using Falcon.Game2.InstantAction;
using Falcon.Vehicles;
using Falcon.Factions;
using Force.DeepCloner;
using Falcon.Database;
using Falcon.Game2.Unity;
using Falcon.Game2.Assignments;
using FMODUnity;
using Falcon.Cockpits;
using Falcon.Controls;
using Falcon.Models;

namespace Falcon.Game2.UI
{
    /// <summary>
    /// Flight is 0 and Mission is 1, following declaration order.
    /// </summary>
    public enum FlightMessageType
    {
        Flight,
        Mission
    }
}
