// Stand-in for Plugin.Media: the phone's camera. Taking a photo asks the phone for the path of a picture
// (empty cancels) and keeps a copy under the options' Name in the data folder's pictures.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using StandIn;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStreamWithImageRotatedForExternalStorage() => File.OpenRead(Path);
        public void Dispose() { }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public class CrossMedia : IMedia
    {
        public static IMedia Current { get; } = new CrossMedia();

        /// <summary>
        /// This value is fixed at true here; Plugin.Media reports whether the device has a camera.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var picture = (await Phone.Current.Ask("Camera: path of a picture to take (empty to cancel)")).Trim();
            if (picture.Length == 0)
                return null;
            // The size and quality options are ignored, so the picture is copied unchanged, unlike
            // Plugin.Media, which resizes and recompresses it.
            var path = Path.Combine(Phone.Current.DataDir, "Pictures", options.Name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(picture, path, true);
            return new MediaFile(path);
        }
    }
}
