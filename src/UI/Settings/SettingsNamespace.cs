namespace UI.Settings
{
    /// <summary>
    /// Holds the UI.Settings namespace that FlightGame imports; nothing else lives in it.
    /// </summary>
    internal static class SettingsNamespace
    {
    }
}
