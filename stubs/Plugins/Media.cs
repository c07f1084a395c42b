// Stand-in for the Xam.Plugin.Media NuGet plugin, which is not served here. Only the members that
// the app calls; the picture that the camera or the gallery returns is a file that the phone
// stand-in names (null: the user cancelled).
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile
    {
        readonly string path;

        public MediaFile(string path)
        {
            this.path = path;
        }

        public Stream GetStream() => File.OpenRead(path);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Media Current { get; } = new Media();
    }

    public class Media
    {
        /// <summary>Set by the phone's photo command.</summary>
        public string PhotoPath { get; set; }

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Photo());

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => Task.FromResult(Photo());

        MediaFile Photo() => PhotoPath == null ? null : new MediaFile(PhotoPath);
    }
}
