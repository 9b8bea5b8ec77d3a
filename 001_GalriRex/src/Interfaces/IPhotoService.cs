using System.Threading.Tasks;

namespace GalriRex.Interfaces
{
    /// <summary>
    /// iOS photo storage for the alarm picture; called only on iOS.
    /// </summary>
    public interface IPhotoService
    {
        bool CopiedBundledDefaultAlarmPhotoToAppGroupContainer();
        bool CopiedFileToAppGroupContainer(string filePath, bool isDefault);
        Task<bool> iOSCopiedFileToExternalStorage(string filePath);
        string GetCustomPhotoFilePath();
    }
}
