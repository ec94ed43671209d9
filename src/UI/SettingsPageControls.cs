using Falcon.Game2;

namespace Falcon.UI
{
    /// <summary>
    /// Page for the flight control settings (GameSettings.Controls), read by PlayerInput and
    /// FlightGame as they fly.
    /// </summary>
    public class SettingsPageControls : SettingsPageFields
    {
        /// <inheritdoc/>
        protected override object Settings => GameSettings.Controls;

        /// <inheritdoc/>
        protected override void ResetSettings()
        {
            GameSettings.Controls = new ControlsSettings();
        }
    }
}
