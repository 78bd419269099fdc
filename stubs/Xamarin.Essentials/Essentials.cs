// Stand-in for the Xamarin.Essentials package, whose real assembly throws off a device: only the members
// the app calls, working on this machine. The phone's side (its platform, network, data folder, photo and
// Apple account) is set by the phone stand-in in stubs/Phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The phone's data folder for the app; the phone sets it when it starts.</summary>
        public static string AppDataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "elrivan-phone");
    }

    /// <summary>Kept in a file in the app data folder, so values last from one start to the next.</summary>
    public static class Preferences
    {
        static readonly object mLock = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        public static bool Get(string key, bool defaultValue) => Read().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;

        public static string Get(string key, string defaultValue) => Read().TryGetValue(key, out var value) ? value : defaultValue;

        public static void Set(string key, bool value) => Set(key, value.ToString());

        public static void Set(string key, string value)
        {
            lock (mLock)
            {
                var values = Read();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }

        static Dictionary<string, string> Read()
        {
            lock (mLock)
            {
                return File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }

        public override string ToString() => $"NetworkAccess: {NetworkAccess}";
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
            => NetworkAccess == NetworkAccess.Internet ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>The phone's network comes back or is lost.</summary>
        public static void Switch(bool online)
        {
            NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string mName;

        DevicePlatform(string name) => mName = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => mName == other.mName;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => mName?.GetHashCode() ?? 0;
        public override string ToString() => mName ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    /// <summary>The stand-in phone: an Android 13 or an iOS 16 phone, as the phone is started.</summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;

        static bool IsIOS => Platform == DevicePlatform.iOS;

        /// <summary>
        /// These values depend on Platform alone and DeviceType is always Virtual, whereas
        /// Essentials reads them from the running device.
        /// </summary>
        public static Version Version => IsIOS ? new Version(16, 0) : new Version(13, 0);
        public static string VersionString => IsIOS ? "16.0" : "13";
        public static string Manufacturer => IsIOS ? "Apple" : "Google";
        public static string Model => IsIOS ? "iPhone 14" : "Pixel 7";
        public static string Name => "Phone stand-in";
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public static class VersionTracking
    {
        /// <summary>The app's version; the phone sets it from the app assembly.</summary>
        public static string CurrentVersion { get; set; }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string file, string contentType)
        {
            FullPath = file;
            ContentType = contentType;
        }

        public string FullPath { get; }
        public string ContentType { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>
        /// Only prints the address or file; nothing is opened, unlike Essentials, which hands it to
        /// the system.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[launcher] opens {uri}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine($"[launcher] opens the file {request.File.FullPath} ({request.File.ContentType})");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        /// <summary>
        /// The launch mode is ignored and nothing opens, unlike Essentials, which shows the page in
        /// a browser.
        /// </summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"[browser] opens {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public static class MediaPicker
    {
        /// <summary>The photo file that the gallery and the camera give next; null: the user cancels.</summary>
        public static string NextPhoto { get; set; }

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(TakeNextPhoto(options));

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(TakeNextPhoto(options));

        static FileResult TakeNextPhoto(MediaPickerOptions options)
        {
            string photo = NextPhoto;
            NextPhoto = null;
            Console.WriteLine($"[{options?.Title}] {photo ?? "cancelled"}");
            return photo == null ? null : new FileResult(photo);
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }

        /// <summary>The phone's user grants the storage permissions.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);
    }

    public class WebAuthenticatorResult
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public string Get(string key) => Properties.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>A sign-in stand-in for Apple's: it signs in the Apple account the phone was given.</summary>
    public static class AppleSignInAuthenticator
    {
        public class Options
        {
            public bool IncludeFullNameScope { get; set; }
            public bool IncludeEmailScope { get; set; }
        }

        /// <summary>The Apple account signed in on this phone; none: the user cancels the sign-in.</summary>
        public static string Account { get; set; }

        /// <summary>
        /// The options are ignored, and the result holds only an authorization_code built from
        /// Account; Apple's sign-in also returns an identity token and, when those scopes are asked
        /// for, the name and email.
        /// </summary>
        public static Task<WebAuthenticatorResult> AuthenticateAsync(Options options = null)
        {
            if (string.IsNullOrEmpty(Account))
                throw new TaskCanceledException("Az Apple bejelentkezés megszakadt.");
            var result = new WebAuthenticatorResult();
            result.Properties["authorization_code"] = "apple." + Account;
            return Task.FromResult(result);
        }
    }
}
