namespace Falcon.UI
{
    /// <summary>
    /// A page of the settings menu; the root of each page prefab carries one.
    /// </summary>
    public interface ISettingsPage
    {
        /// <summary>
        /// Puts the page's settings back to their defaults and shows them.
        /// </summary>
        void ResetToDefaults();
    }
}
