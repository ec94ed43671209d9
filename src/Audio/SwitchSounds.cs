/*
 * Names thirteen switch sound kinds (eject, gear lever, push button, switch and trigger variants),
 * numbered 0 to 12 in declaration order.
 */
using Cysharp.Threading.Tasks;
using Falcon.ControlsSystem;
using Falcon.ControlsSystem.InputDeviceModes;
using FMODUnity;
using Rewired;
using UnityEngine;

namespace Falcon.Audio
{
    public enum SwitchSounds
    {
        Eject,
        GearLeverDown,
        GearLeverUp,
        PushButtonLight,
        PushButtonMedium,
        PushButtonHeavy,
        SwitchLightUp,
        SwitchLightDown,
        SwitchLight,
        SwitchMedium,
        SwitchHeavy,
        TriggerGun,
        TrigglePickle
    }
}
