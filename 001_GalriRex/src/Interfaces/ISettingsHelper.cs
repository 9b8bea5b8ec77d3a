namespace GalriRex.Interfaces
{
    /// <summary>
    /// Opens the app's page in the iOS settings; called only on iOS.
    /// </summary>
    public interface ISettingsHelper
    {
        void OpenAppSettings();
    }
}
