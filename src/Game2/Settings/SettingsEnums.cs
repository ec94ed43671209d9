/*
 * Declares the option enums for game settings, from HUD style and damage to fuel, mouse and
 * throttle shortcut modes.
 */
using UnityEngine;
using Newtonsoft.Json;
using Falcon.Constants;
using Falcon.Levels;
using Falcon.Factions;
using SimpleFileBrowser;
using Falcon.Game2.Unity;

namespace Falcon.Game2.Settings
{
    /// <summary>
    /// These enums declare no explicit values, so members count from 0 in order; inserting or
    /// reordering a member changes the numbers of those after it.
    /// </summary>
    public enum HideShow
    {
        Hide,
        Show
    }

    public enum GForcesPilot
    {
        Disabled, Reduced, Full
    }
    public enum HoldToggle
    {
        Hold, Toggle
    }

    public enum Fuel
    {
        Disabled, Half, Full
    }

    public enum AutoGearFlapsMode
    {
        Disabled,
        Lower,
        Raise,
        Both,
    }
    public enum GunAmmo
    {
        Unlimited,
        Limited
    }

    public enum PlayerDamage
    {
        Disabled,
        Reduced,
        Full
    }

    public enum HudStyle
    {
        HMD,
        Fixed
    }

    public enum BlockInputFreeCam
    {
        Disabled,
        Enabled
    }

    public enum StoresWeight
    {
        Weightless,
        Weighted
    }

    /// <summary>
    /// MouseControlMode and BlockInputFreeCam use Disabled and Enabled instead of a bool, with
    /// values 0 and 1.
    /// </summary>
    public enum MouseControlMode
    {
        Disabled,
        Enabled
    }
    /// <summary>
    /// Four members, from Disabled at 0 through Always at 3.
    /// </summary>
    public enum MouseLookMode
    {
        Disabled,
        Hold,
        Toggle,
        Always
    }
    public enum MouseHorizontalMode
    {
        Momentary,
        Continuous
    }
    public enum MouseVerticalMode
    {
        Momentary,
        Continuous
    }
    public enum MouseHorizontalAxis
    {
        Roll,
        Yaw
    }

    public enum ChaseRoll
    {
        Horizon,
        Aircraft
    }

    public enum ThrottleShortcutMode
    {
        Disabled,
        IdleOnly,
        MaxOnly,
        Both,
    }
}
