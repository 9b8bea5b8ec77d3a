namespace GalriRex.Interfaces
{
    /// <summary>
    /// iOS location-always status; 0 when granted. Called only on iOS.
    /// </summary>
    public interface ICustomPermissions
    {
        int CheckLocationStatus();
    }
}
