using Falcon.Game2;

namespace Falcon.UI
{
    /// <summary>
    /// Page for the camera settings (GameSettings.Camera). Each change raises
    /// GameSettings.OnCameraSettingsChanged, so the cameras take it at once.
    /// </summary>
    public class SettingsPageCamera : SettingsPageFields
    {
        /// <inheritdoc/>
        protected override object Settings => GameSettings.Camera;

        /// <inheritdoc/>
        protected override void ResetSettings()
        {
            GameSettings.Camera = new CameraSettings();
        }

        /// <inheritdoc/>
        protected override void OnSettingChanged()
        {
            GameSettings.ApplyCameraSettings();
        }
    }
}
