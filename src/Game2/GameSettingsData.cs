using Falcon.Game2.Settings;

namespace Falcon.Game2
{
    /// <summary>
    /// Graphics and system options, saved in Settings/System.cfg.
    /// </summary>
    public class SystemSettings
    {
        /// <summary>Use a head tracker for the cockpit view.</summary>
        public bool UseHeadTracking = false;
        /// <summary>Anti-aliasing choice: 0 off, 1 = 2x, 2 = 4x, 3 = 8x.</summary>
        public int AntiAliasing = 2;
        /// <summary>Wait for the display's refresh.</summary>
        public bool VSync = true;
        /// <summary>When set, LockFramerate holds the frame rate at LockedFPS.</summary>
        public bool UseLockedFPS = false;
        /// <summary>Frame rate cap in frames per second.</summary>
        public int LockedFPS = 60;
    }

    /// <summary>
    /// Difficulty and HUD options, saved in Settings/Gameplay.cfg.
    /// </summary>
    public class GameplaySettings
    {
        /// <summary>How much damage the player's aircraft takes.</summary>
        public PlayerDamage Damage2 = PlayerDamage.Full;
        /// <summary>How fast fuel is used.</summary>
        public Fuel Fuel2 = Fuel.Full;
        /// <summary>Whether guns run out of ammunition.</summary>
        public GunAmmo GunAmmo2 = GunAmmo.Limited;
        /// <summary>Whether stores add weight.</summary>
        public StoresWeight StoresWeight2 = StoresWeight.Weighted;
        /// <summary>How strongly G forces affect the pilot.</summary>
        public GForcesPilot GForcesPilot2 = GForcesPilot.Full;
        /// <summary>HUD drawn on the helmet or fixed to the aircraft.</summary>
        public HudStyle HudStyle = HudStyle.HMD;
        /// <summary>HUD scale as a fraction (1 = 100%).</summary>
        public float HudScale = 1f;
        /// <summary>Threat display icon scale as a fraction.</summary>
        public float TwdIconScale = 1f;
        /// <summary>Radar icon scale as a fraction.</summary>
        public float RadarIconScale = 1f;
        /// <summary>Whether allies appear on the threat display.</summary>
        public HideShow ShowAlliesTWD = HideShow.Show;
        /// <summary>Whether allies appear on the radar.</summary>
        public HideShow ShowAlliesOnRadar = HideShow.Show;
    }

    /// <summary>
    /// Values of GameplaySettings.ShowAllies*.
    /// </summary>
    public static class GameSetting_Allies
    {
        /// <summary>Allies are not shown.</summary>
        public const HideShow None = HideShow.Hide;
    }

    /// <summary>
    /// Mix levels, 0..1, saved in Settings/Audio.cfg and applied to the FMOD buses.
    /// </summary>
    public class AudioVolumeSettings
    {
        /// <summary>Level of everything.</summary>
        public float MasterVolume = 1f;
        /// <summary>Level of the cockpit-filtered sound.</summary>
        public float CockpitFiltering = 1f;
        /// <summary>Level of the missile seeker tone.</summary>
        public float MissileGrowl = 1f;
        /// <summary>Level of the engine heard in the cockpit.</summary>
        public float InteriorEngine = 1f;
        /// <summary>Level of warning tones.</summary>
        public float WarningTones = 1f;
        /// <summary>Level of switches and other cockpit sounds.</summary>
        public float CockpitEffects = 1f;
        /// <summary>Level of explosions.</summary>
        public float Explosions = 1f;
        /// <summary>Level of jet engines heard outside.</summary>
        public float JetEngines = 1f;
        /// <summary>Level of ground vehicle engines.</summary>
        public float VehicleEngines = 1f;
        /// <summary>Level of other effects.</summary>
        public float SoundEffects = 1f;
        /// <summary>Level of guns and launches.</summary>
        public float Weapons = 1f;
    }

    /// <summary>
    /// Camera options, saved in Settings/Camera.cfg.
    /// </summary>
    public class CameraSettings
    {
        /// <summary>Cockpit field of view in degrees.</summary>
        public float DefaultCockpitFOV = 75f;
        /// <summary>External and chase field of view in degrees.</summary>
        public float DefaultExternalFOV = 60f;
        /// <summary>Field of view while quick zoom is on.</summary>
        public float QuickZoomFOV = 30f;
        /// <summary>Quick zoom held or toggled.</summary>
        public HoldToggle QuickZoomMode = HoldToggle.Hold;
        /// <summary>When the mouse turns the view.</summary>
        public MouseLookMode MouseLookMode = MouseLookMode.Hold;
        /// <summary>Multiplier on mouse movement when looking around.</summary>
        public float MouseLookSensitivity = 1f;
        /// <summary>Invert vertical mouse look in the cockpit.</summary>
        public bool InvertCockpitMouseY = false;
        /// <summary>Invert vertical mouse look outside.</summary>
        public bool InvertExternalMouseY = false;
        /// <summary>Head turn rate in degrees per second at full stick.</summary>
        public float LookSpeed = 180f;
        /// <summary>The cockpit view follows the stick position and returns to centre.</summary>
        public bool AutoCenterCockpit = false;
        /// <summary>The chase view follows the stick position and returns to centre.</summary>
        public bool AutoCenterChase = false;
        /// <summary>Smooth camera motion.</summary>
        public bool EnableSmoothing = true;
        /// <summary>Rate of the smoothing (SmoothDamp speed).</summary>
        public float SmoothingSpeed = 10f;
        /// <summary>Chase camera keeps the horizon level or rolls with the aircraft.</summary>
        public ChaseRoll ChaseRoll = ChaseRoll.Horizon;
        /// <summary>Enabled keeps flight input from the aircraft while the free camera is on.</summary>
        public BlockInputFreeCam BlockInputFreeCam = BlockInputFreeCam.Enabled;
    }

    /// <summary>
    /// Flight control options, saved in Settings/Controls.cfg.
    /// </summary>
    public class ControlsSettings
    {
        /// <summary>Which gear moves also move the flaps.</summary>
        public AutoGearFlapsMode AutoGearFlapsMode = AutoGearFlapsMode.Both;
        /// <summary>Fly with the mouse as a joystick.</summary>
        public MouseControlMode MouseControlMode = MouseControlMode.Disabled;
        /// <summary>Vertical mouse: per-frame motion or held position.</summary>
        public MouseVerticalMode VerticalMode = MouseVerticalMode.Momentary;
        /// <summary>Horizontal mouse: per-frame motion or held position.</summary>
        public MouseHorizontalMode HorizontalMode = MouseHorizontalMode.Momentary;
        /// <summary>Horizontal mouse drives roll or yaw.</summary>
        public MouseHorizontalAxis HorizontalAxis = MouseHorizontalAxis.Roll;
        /// <summary>Vertical mouse sensitivity in momentary mode.</summary>
        public float VerticalSensitivity = 0.2f;
        /// <summary>Vertical mouse sensitivity in continuous mode.</summary>
        public float VerticalSensitivityCont = 2f;
        /// <summary>Horizontal mouse sensitivity in momentary mode.</summary>
        public float HorizontalSensitivity = 0.2f;
        /// <summary>Horizontal mouse sensitivity in continuous mode.</summary>
        public float HorizontalSensitivityCont = 2f;
        /// <summary>Stick response exponent, above 0: 1 is linear, 2 softens the centre.</summary>
        public float StickCurve = 1f;
        /// <summary>Mouse response exponent, above 0.</summary>
        public float MouseCurve = 1f;
        /// <summary>Invert vertical mouse flying.</summary>
        public bool InvertMouse = false;
        /// <summary>Keep the mouse pitch while free look is held.</summary>
        public bool MousePitchFreeLookHold = false;
        /// <summary>Throttle travel per second while a throttle button is held.</summary>
        public float ThrottleSpeed = 0.5f;
        /// <summary>Which double presses jump the throttle to idle or maximum.</summary>
        public ThrottleShortcutMode ThrottleShortcutMode = ThrottleShortcutMode.Both;
    }

    /// <summary>
    /// The player's names. Not saved: the Steam name comes from Steam.
    /// </summary>
    public class PlayerSettings
    {
        /// <summary>Callsign of the player's flight.</summary>
        public string WingName = "Viper";
        /// <summary>The Steam user name, "Player" without Steam.</summary>
        public string SteamName => SteamStuff.GetPlayerName();
    }

    /// <summary>
    /// First-run state, saved in Settings/OneTime.cfg.
    /// </summary>
    public class OneTimeSettings
    {
        /// <summary>True until the head-tracking question has been answered.</summary>
        public bool showHeadTrackingSetup = true;
        /// <summary>Game version last seen, compared with Application.version.</summary>
        public string Version = "";
    }
}
