/*
 * Drives the settings menu through host click, slider and hover commands against a built canvas
 * and prefab. It checks the in-memory settings, the FMOD master bus volume, the texts printed by
 * the screen command and finally the saved JSON files. The helpers Shown, Run and ResetSettings
 * are internal and shared with the startup tests through a static import. ResetSettings runs
 * before and after the test, so it starts from defaults and leaves defaults behind. The finally
 * block also removes the built objects and the page prefabs loaded from Resources.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using Falcon.Constants;
using Falcon.Game2;
using Falcon.Game2.Settings;
using Falcon.Startup;
using Falcon.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Paths as printed by the screen command; Pages is the page container under the menu
        /// clone, and each page path adds its own clone name.
        /// </summary>
        const string Menu = "SettingsTestUI/SettingsMenu(Clone)/", Pages = Menu + "Pages/";

        /// <summary>What `screen` prints.</summary>
        internal static string Shown()
        {
            // Output is captured by swapping the host writer for a fresh StringWriter, and the old
            // writer is put back even when Execute throws.
            TextWriter old = PlayerLoopHost.Out;
            PlayerLoopHost.Out = new StringWriter();
            try { PlayerLoopHost.Execute("screen"); return PlayerLoopHost.Out.ToString(); }
            finally { PlayerLoopHost.Out = old; }
        }

        /// <summary>Runs each host command followed by one frame.</summary>
        internal static void Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                PlayerLoopHost.Execute(command);
                // One frame after each command lets the clicked or dragged control update before
                // the next command or a Shown call reads it.
                PlayerLoopHost.RunFrames(1);
            }
        }

        /// <summary>Deletes the settings files and loads the defaults (a first start).</summary>
        internal static void ResetSettings()
        {
            // Only .cfg files are removed, and a missing directory is skipped, so the load below
            // finds no saved settings.
            if (Directory.Exists(Directories.SettingsPath))
                foreach (string file in Directory.GetFiles(Directories.SettingsPath, "*.cfg"))
                    File.Delete(file);
            GameSettings.LoadAllSettings();
        }

        static JObject Saved(string path) => JObject.Parse(File.ReadAllText(path));

        static float MasterVolume()
        {
            FMODUnity.RuntimeManager.GetBus("Bus:/Master").getVolume(out float volume);
            return volume;
        }

        [Fact]
        public void MenuSwitchesPagesAppliesTheMixShowsInfoAndSavesOnClose()
        {
            ResetSettings();
            Canvas canvas = SceneBuilder.BuildCanvas("SettingsTestUI");
            SettingsMenu prefab = SettingsBuilder.BuildSettingsMenuPrefab();
            int cameraChanges = 0;
            System.Action onCameraChanged = () => cameraChanges++;
            GameSettings.OnCameraSettingsChanged += onCameraChanged;
            try
            {
                // The settings mode runs as a UniTask that must still be pending until Close is
                // clicked, and two frames let the menu show its first page.
                UniTask<object> mode = Modes.Run(new Essentials { Canvas = canvas, SettingsMenuPrefab = prefab }, "settings", null);
                PlayerLoopHost.RunFrames(2);
                // The first page shown is the system page, with anti-aliasing at its default of
                // 4x.
                Assert.Contains(Pages + "SystemPage(Clone)/AntiAliasingSelector/Value: 4x", Shown());

                Run("click " + Menu + "Tabs/Gameplay", "click " + Pages + "GameplayPage(Clone)/DamageSelector/Left");
                Assert.Equal(PlayerDamage.Reduced, GameSettings.Gameplay.Damage2);
                string shown = Shown();
                Assert.Contains(Pages + "GameplayPage(Clone)/DamageSelector/Value: Reduced", shown);
                // Switching tabs must also hide the system page, not only show the gameplay one.
                Assert.DoesNotContain(Pages + "SystemPage", shown);

                Run("click " + Menu + "Tabs/Camera", "slider " + Pages + "CameraPage(Clone)/DefaultCockpitFOV 90");
                Assert.Equal(90f, GameSettings.Camera.DefaultCockpitFOV);
                Assert.True(cameraChanges > 0);

                // Percent sliders snap to 5 and go straight to the FMOD bus; Defaults brings them back.
                Run("click " + Menu + "Tabs/Audio", "slider " + Pages + "AudioPage(Clone)/master 42");
                // A slider value of 42 must reach the bus as 0.4, the value snapped to 40 percent,
                // compared to three decimals.
                Assert.Equal(0.4f, MasterVolume(), 3);
                Run("hover " + Pages + "AudioPage(Clone)/master");
                Assert.Contains(Pages + "AudioPage(Clone)/InfoBox/Title: Master", Shown());
                Run("click " + Menu + "Defaults");
                Assert.Equal(1f, MasterVolume(), 3);

                Run("click " + Menu + "Close");
                // Closing must complete the mode task, and the saved files are read only
                // afterwards, since the test expects them to be written on close.
                Assert.Equal(UniTaskStatus.Succeeded, mode.Status);
                Assert.Equal((int)PlayerDamage.Reduced, (int)Saved(Directories.SettingsGameplayFilePath)["Damage2"]);
                Assert.Equal(90f, (float)Saved(Directories.SettingsCameraFilePath)["DefaultCockpitFOV"]);
                Assert.Equal(1f, (float)Saved(Directories.SettingsAudioFilePath)["MasterVolume"]);
            }
            finally
            {
                GameSettings.OnCameraSettingsChanged -= onCameraChanged;
                Object.DestroyImmediate(canvas.gameObject);
                Object.DestroyImmediate(prefab.gameObject);
                foreach (string page in new[] { "SystemPage", "GameplayPage", "AudioPage", "CameraPage", "ControlsPage" })
                    Object.DestroyImmediate(Resources.Load<GameObject>("UI/Settings/" + page));
                ResetSettings();
            }
        }
    }
}
