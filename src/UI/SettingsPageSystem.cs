/*
 * Drives the system settings page: display resolution and window mode, anti-aliasing, vsync, frame
 * limiting and head tracking. Awake builds the resolution list and captures the current resolution
 * and window mode. Start then subscribes the widget callbacks and syncs the widgets. Resolution
 * and window mode are held only in currentRes and screenMode until the apply button calls
 * Screen.SetResolution. Anti-aliasing and vsync are written to GameSettings.System and applied at
 * once, while the frame limit and head tracking are only stored. The setup button runs the shared
 * first-time control setup and refreshes the widgets when it ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Falcon.Game2;

namespace Falcon.UI
{
    public class SettingsPageSystem : MonoBehaviour, ISettingsPage
    {
        [Header("System")]
        [SerializeField] TMP_Dropdown ResolutionDropdown;
        [SerializeField] SettingsSelector FullscreenSelector;
        [SerializeField] Button ApplyResolutionButton;
        [SerializeField] Button RunConfigWizardButton;

        [Header("Quality")]
        [SerializeField] SettingsSelector AntiAliasingSelector;
        [SerializeField] SettingsSelector VSyncSelector;
        [SerializeField] SettingsSelector FPSLimiterSelector;
        [SerializeField] Slider FPSLimitSlider;

        [Header("Head tracking")]
        [SerializeField] SettingsSelector UseHeadTrackingSelector;

        /// <summary>
        /// Starts empty rather than null, and is filled in Awake.
        /// </summary>
        Resolution[] resolutions = new Resolution[0];
        /// <summary>
        /// Indexes both resolutions and the dropdown; screenMode uses the selector order 0
        /// exclusive fullscreen, 1 fullscreen window, 2 windowed.
        /// </summary>
        int currentRes;
        int screenMode;

        void Awake()
        {
            // Keeping only width and height makes entries that differ in refresh rate equal, so
            // Distinct leaves one per size; the list runs in the reverse of Screen.resolutions'
            // order.
            resolutions = Screen.resolutions
                .Reverse()
                .Select(resolution => new Resolution() { width = resolution.width, height = resolution.height })
                .Distinct()
                .ToArray();

            List<string> options = new();

            for (int i = 0; i < resolutions.Length; i++)
            {
                options.Add($"{resolutions[i].width}x{resolutions[i].height}");
                if (Screen.width == resolutions[i].width && Screen.height == resolutions[i].height)
                {
                    // If the screen size matches no entry, currentRes stays 0 and the first entry
                    // is preselected.
                    currentRes = i;
                }
            }

            switch (Screen.fullScreenMode)
            {
                case FullScreenMode.ExclusiveFullScreen:
                    screenMode = 0;
                    break;
                case FullScreenMode.FullScreenWindow:
                    screenMode = 1;
                    break;
                // Windowed and any other mode, such as a maximized window, map to index 2.
                default:
                    screenMode = 2;
                    break;
            }

            ResolutionDropdown.ClearOptions();
            ResolutionDropdown.AddOptions(options);
        }

        void Start()
        {
            ResolutionDropdown.onValueChanged.AddListener(SelectResolution);
            FullscreenSelector.OnValueSelectedIndex += SelectFullscreen;
            ApplyResolutionButton.onClick.AddListener(ApplyCurrentlySelectedResolution);
            RunConfigWizardButton.onClick.AddListener(RunGameSetup);

            AntiAliasingSelector.OnValueSelectedIndex += SelectAntiAliasing;
            VSyncSelector.OnValueSelectedIndex += SetVSyncEnabled;
            FPSLimiterSelector.OnValueSelectedIndex += SetIsFramerateLimited;
            FPSLimitSlider.onValueChanged.AddListener(SetFramerateLimit);
            UseHeadTrackingSelector.OnValueSelectedIndex += SetUseHeadTracking;

            SyncVisualsWithSettings();
        }

        void OnDestroy()
        {
            FullscreenSelector.OnValueSelectedIndex -= SelectFullscreen;
            AntiAliasingSelector.OnValueSelectedIndex -= SelectAntiAliasing;
            VSyncSelector.OnValueSelectedIndex -= SetVSyncEnabled;
            FPSLimiterSelector.OnValueSelectedIndex -= SetIsFramerateLimited;
            UseHeadTrackingSelector.OnValueSelectedIndex -= SetUseHeadTracking;
        }

        public void ResetToDefaults()
        {
            GameSettings.System = new SystemSettings();
            // Resets settings only; the chosen resolution and window mode are left as they are,
            // since they live outside GameSettings.
            SyncVisualsWithSettings();
            GameSettings.ApplyGraphicsSettings();
        }

        #region Settings callbacks 
        void SelectResolution(int index)
        {
            currentRes = index;
        }

        void SelectFullscreen(int index)
        {
            screenMode = index;
        }

        void SelectAntiAliasing(int index)
        {
            GameSettings.System.AntiAliasing = index;
            GameSettings.ApplyGraphicsSettings();
        }

        void SetVSyncEnabled(int index)
        {
            GameSettings.System.VSync = index == 1;
            GameSettings.ApplyGraphicsSettings();
        }

        void SetIsFramerateLimited(int index)
        {
            // Stored only; unlike anti-aliasing and vsync, ApplyGraphicsSettings isn't called
            // here.
            GameSettings.System.UseLockedFPS = index == 1;
        }

        void SetFramerateLimit(float fpsLimit)
        {
            // Snapped with a step of 10 and written back to the slider without notify, so the
            // slider settles on the stored value.
            int snappedValue = Utilities.Maths.SnapInIncrements(fpsLimit, 10);
            GameSettings.System.LockedFPS = snappedValue;
            FPSLimitSlider.SetValueWithoutNotify(snappedValue);
        }

        void SetUseHeadTracking(int index)
        {
            GameSettings.System.UseHeadTracking = index == 1;
        }
        #endregion

        void SyncVisualsWithSettings()
        {
            FullscreenSelector.SetValueByIndex(screenMode, false);
            ResolutionDropdown.SetValueWithoutNotify(currentRes);

            AntiAliasingSelector.SetValueByIndex(GameSettings.System.AntiAliasing, false);
            VSyncSelector.SetValueByIndex(GameSettings.System.VSync ? 1 : 0, false);
            FPSLimiterSelector.SetValueByIndex(GameSettings.System.UseLockedFPS ? 1 : 0, false);
            FPSLimitSlider.SetValueWithoutNotify(GameSettings.System.LockedFPS);

            // Uses the default notify, so SetUseHeadTracking fires and writes the same value back.
            UseHeadTrackingSelector.SetValueByBool(GameSettings.System.UseHeadTracking);
        }

        #region Button names

        void ApplyCurrentlySelectedResolution()
        {
            FullScreenMode fsMode = screenMode switch
            {
                0 => FullScreenMode.ExclusiveFullScreen,
                1 => FullScreenMode.FullScreenWindow,
                _ => FullScreenMode.Windowed
            };

            // Requires resolutions to be non-empty, since currentRes indexes it directly.
            Screen.SetResolution(resolutions[currentRes].width, resolutions[currentRes].height, fsMode);
        }

        void RunGameSetup()
        {
            StartCoroutine(MonitorControlSetup());
        }

        IEnumerator MonitorControlSetup()
        {
            Coroutine setupRoutine = StartCoroutine(StartupDialogManager.Instance.RunFirstTimeControlSetup());
            // Yielding the Coroutine waits until the setup routine finishes before the widgets are
            // resynced.
            yield return setupRoutine;

            SyncVisualsWithSettings();
        }

        #endregion
    }
}
