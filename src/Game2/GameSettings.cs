using System;
using System.Collections;
using System.IO;
using Falcon.Constants;
using Falcon.Game2.UI;
using FMODUnity;
using Newtonsoft.Json;
using UnityEngine;

namespace Falcon.Game2
{
    /// <summary>
    /// The player's settings. Each group is a JSON file under Settings/ (see Directories); a
    /// missing or unreadable file gives that group's defaults. The files are read when the class
    /// is first used and again by LoadAllSettings.
    /// </summary>
    public static class GameSettings
    {
        /// <summary>Seconds the saving indicator stays up after a save, so it can be seen.</summary>
        private const float SaveIconSeconds = 1f;

        private static CameraSettings camera = new CameraSettings();

        /// <summary>Graphics and system options (System.cfg).</summary>
        public static SystemSettings System { get; set; } = new SystemSettings();
        /// <summary>Difficulty and HUD options (Gameplay.cfg).</summary>
        public static GameplaySettings Gameplay { get; set; } = new GameplaySettings();
        /// <summary>Mix levels (Audio.cfg).</summary>
        public static AudioVolumeSettings Audio { get; set; } = new AudioVolumeSettings();
        /// <summary>Flight control options (Controls.cfg).</summary>
        public static ControlsSettings Controls { get; set; } = new ControlsSettings();
        /// <summary>The player's names (not saved).</summary>
        public static PlayerSettings Player { get; set; } = new PlayerSettings();
        /// <summary>First-run state (OneTime.cfg).</summary>
        public static OneTimeSettings OneTime { get; set; } = new OneTimeSettings();

        /// <summary>
        /// Camera settings. Replacing them raises OnCameraSettingsChanged.
        /// </summary>
        public static CameraSettings Camera
        {
            get => camera;
            set
            {
                camera = value ?? new CameraSettings();
                ApplyCameraSettings();
            }
        }

        /// <summary>
        /// Raised when the camera settings change (ApplyCameraSettings, a new Camera, a save).
        /// </summary>
        public static event Action OnCameraSettingsChanged;

        static GameSettings()
        {
            ReadFiles();
        }

        /// <summary>
        /// Reads every settings file again and applies graphics, audio and camera settings.
        /// </summary>
        public static void LoadAllSettings()
        {
            ReadFiles();
            ApplyGraphicsSettings();
            ApplyAudioSettings();
            ApplyCameraSettings();
        }

        /// <summary>
        /// Writes all six settings files and lets the cameras pick up their settings.
        /// </summary>
        public static void SaveAllSettings()
        {
            SaveSystemSettings();
            SaveGameplaySettings();
            SaveAudioSettings();
            SaveCameraSettings();
            SaveControlsSettings();
            SaveOneTimeSettings();
            ApplyCameraSettings();
        }

        /// <summary>Writes System.cfg.</summary>
        public static void SaveSystemSettings()
        {
            Write(Directories.SettingsSystemFilePath, System);
        }

        /// <summary>Writes Gameplay.cfg.</summary>
        public static void SaveGameplaySettings()
        {
            Write(Directories.SettingsGameplayFilePath, Gameplay);
        }

        /// <summary>Writes Audio.cfg.</summary>
        public static void SaveAudioSettings()
        {
            Write(Directories.SettingsAudioFilePath, Audio);
        }

        /// <summary>Writes Camera.cfg.</summary>
        public static void SaveCameraSettings()
        {
            Write(Directories.SettingsCameraFilePath, Camera);
        }

        /// <summary>Writes Controls.cfg.</summary>
        public static void SaveControlsSettings()
        {
            Write(Directories.SettingsControlsFilePath, Controls);
        }

        /// <summary>Writes OneTime.cfg.</summary>
        public static void SaveOneTimeSettings()
        {
            Write(Directories.SettingsOneTimeFilePath, OneTime);
        }

        /// <summary>
        /// Sets each FMOD bus volume from Audio: "Bus:/Master" and "Bus:/Master/&lt;Setting&gt;".
        /// </summary>
        public static void ApplyAudioSettings()
        {
            SetBusVolume("Bus:/Master", Audio.MasterVolume);
            SetBusVolume("Bus:/Master/CockpitFiltering", Audio.CockpitFiltering);
            SetBusVolume("Bus:/Master/MissileGrowl", Audio.MissileGrowl);
            SetBusVolume("Bus:/Master/InteriorEngine", Audio.InteriorEngine);
            SetBusVolume("Bus:/Master/WarningTones", Audio.WarningTones);
            SetBusVolume("Bus:/Master/CockpitEffects", Audio.CockpitEffects);
            SetBusVolume("Bus:/Master/Explosions", Audio.Explosions);
            SetBusVolume("Bus:/Master/JetEngines", Audio.JetEngines);
            SetBusVolume("Bus:/Master/VehicleEngines", Audio.VehicleEngines);
            SetBusVolume("Bus:/Master/SoundEffects", Audio.SoundEffects);
            SetBusVolume("Bus:/Master/Weapons", Audio.Weapons);
        }

        /// <summary>
        /// Applies anti-aliasing (choice 0..3 gives 0, 2, 4, 8 samples) and VSync.
        /// </summary>
        public static void ApplyGraphicsSettings()
        {
            int choice = Mathf.Clamp(System.AntiAliasing, 0, 3);
            QualitySettings.antiAliasing = choice == 0 ? 0 : 1 << choice;
            QualitySettings.vSyncCount = System.VSync ? 1 : 0;
        }

        /// <summary>
        /// Raises OnCameraSettingsChanged so the cameras re-read Camera.
        /// </summary>
        public static void ApplyCameraSettings()
        {
            OnCameraSettingsChanged?.Invoke();
        }

        private static void ReadFiles()
        {
            System = Read<SystemSettings>(Directories.SettingsSystemFilePath);
            Gameplay = Read<GameplaySettings>(Directories.SettingsGameplayFilePath);
            Audio = Read<AudioVolumeSettings>(Directories.SettingsAudioFilePath);
            camera = Read<CameraSettings>(Directories.SettingsCameraFilePath);
            Controls = Read<ControlsSettings>(Directories.SettingsControlsFilePath);
            OneTime = Read<OneTimeSettings>(Directories.SettingsOneTimeFilePath);
            Player = new PlayerSettings();
        }

        private static void SetBusVolume(string path, float volume)
        {
            RuntimeManager.GetBus(path).setVolume(Mathf.Clamp01(volume));
        }

        /// <summary>
        /// The settings in the file, or the defaults when it is missing or cannot be read.
        /// </summary>
        private static T Read<T>(string path) where T : class, new()
        {
            if (!File.Exists(path))
            {
                return new T();
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T();
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Could not read settings {path}, using defaults: {e.Message}");
                return new T();
            }
        }

        /// <summary>
        /// Writes the settings as JSON, with the saving indicator shown meanwhile and for
        /// SaveIconSeconds after.
        /// </summary>
        private static void Write(string path, object settings)
        {
            GameSavingIndicator indicator = GameSavingIndicator.Instance;
            if (indicator != null && indicator.isActiveAndEnabled)
            {
                indicator.ShowSaveIcon();
                indicator.StartCoroutine(HideSaveIconLater(indicator));
            }

            try
            {
                Directories.VerifyDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
            catch (Exception e)
            {
                Debug.LogError($"Could not save settings {path}: {e.Message}");
            }
        }

        private static IEnumerator HideSaveIconLater(GameSavingIndicator indicator)
        {
            yield return new WaitForSecondsRealtime(SaveIconSeconds);
            indicator.HideSaveIcon();
        }
    }
}
