namespace GalriRex.Interfaces
{
    /// <summary>
    /// iOS app-group preferences shared with the notification extension; called only on iOS.
    /// </summary>
    public interface IGroupUserPrefs
    {
        void SetStringValueForKey(string key, string value);
        void SetBoolValueForKey(string key, bool value);
        bool GetBoolValue(string key);
    }
}
