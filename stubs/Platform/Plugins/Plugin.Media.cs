// Stands in for Plugin.Media (CrossMedia) and Plugin.Media.Abstractions: the device's camera and gallery.
// Taking a photo asks for the camera and storage permissions (as the plugin does), then the camera writes a small
// blank PNG into the device folder's photos/ and returns it; picking a photo lists the files in photos/ in a
// system dialog (answered with `answer <file name>` or `answer Cancel`).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Platform;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Permission = Plugin.Permissions.Abstractions.Permission;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Full }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int CompressionQuality { get; set; } = 100;
        public bool RotateImage { get; set; } = true;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => new MemoryStream(File.ReadAllBytes(Path));
        /// <summary>
        /// Returns the stored bytes unrotated in this stub, unlike the plugin, which first rotates
        /// the image to match its recorded orientation.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();
        public void Dispose() { }
    }

    public class MediaPermissionException : Exception
    {
        public MediaPermissionException(params Permission[] permissions) : base(string.Join(", ", permissions) + " permission(s) are required.") { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    class MediaImplementation : IMedia
    {
        /// <summary>A 1x1 PNG: the camera's picture.</summary>
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");

        static string PhotosFolder
        {
            get
            {
                var dir = Path.Combine(Phone.Folder, "photos");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public Task<bool> Initialize() => Task.FromResult(true);
        /// <summary>
        /// Always true in this stub, whereas the plugin checks the device for a camera.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        static async Task Require(params Permission[] permissions)
        {
            var result = await PermissionsImplementation.Current.RequestPermissionsAsync(permissions);
            var missing = result.Where(r => r.Value != PermissionStatus.Granted).Select(r => r.Key).ToArray();
            if (missing.Length > 0) throw new MediaPermissionException(missing);
        }

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            await Require(Permission.Camera, Permission.Storage);
            var name = string.IsNullOrEmpty(options?.Name) ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg" : Path.GetFileName(options.Name);
            var path = Path.Combine(PhotosFolder, name);
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(PhotosFolder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
            // The bytes are a PNG whatever the name's extension. The options' PhotoSize,
            // CompressionQuality, RotateImage and Directory are ignored here, whereas the plugin
            // resizes and compresses the photo and stores it under Directory.
            File.WriteAllBytes(path, BlankPng);
            Phone.Print("camera: took " + Path.GetFileName(path));
            return new MediaFile(path);
        }

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            await Require(Permission.Storage);
            var files = Directory.GetFiles(PhotosFolder).Select(Path.GetFileName).OrderBy(f => f).ToList();
            var answer = await Droid.Dialog("Gallery", files.Count == 0 ? "No photos" : "Choose a photo", "Cancel", files.Concat(new[] { "Cancel" }).ToArray());
            return files.Contains(answer) ? new MediaFile(Path.Combine(PhotosFolder, answer)) : null;
        }
    }
}
