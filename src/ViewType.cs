/*
 * Lists five view kinds, Aircraft through Structure, numbered 0 to 4; reordering members changes
 * those numbers.
 */
using Rewired;
using UnityEngine;
using Newtonsoft.Json;
using FMODUnity;
using Falcon.Targeting;
using Falcon.Game2.InstantAction;
using Falcon.Effects;
using Falcon.Cockpits;
using Falcon.Game2.Unity;
using Falcon.Controls;
using Falcon.Game2.Settings;
using TrackIRUnity;

namespace Falcon
{
    public enum ViewType
    {
        Aircraft,
        Vehicle,
        Munition,
        Ship,
        Structure
    }
}
