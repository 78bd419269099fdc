/*
 * Builds crash reports and posts them through APIMgr without making callers wait. Each
 * SendRiportAsync overload fills a CrashObject with the error text, the caller's notes and a local
 * timestamp, wraps its JSON in a CrashWrapper and sends it on a thread-pool task whose result is
 * discarded. Device, app and network details are read from Xamarin.Essentials at the moment the
 * object is serialized.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Elrivan.WebAPI;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace Elrivan.Extension
{
    public class AppInfo
    {
        public string version {
            get {
                return Xamarin.Essentials.VersionTracking.CurrentVersion;
            }
        }
        public string OS {
            get {
                return DeviceInfo.Platform.ToString();
            }
        }
        public string OSVersion {
            get {
                return DeviceInfo.VersionString;
            }
        }
        public string phone {
            get {
                return string.Format(" {0} {1} {2} {3} ", DeviceInfo.Manufacturer, DeviceInfo.Name, DeviceInfo.Model, DeviceInfo.DeviceType);
            }
        }

        public string form { get; set; }
    }

    public static class CrashRiport
    {
        public static void SendRiportAsync(Exception exception, string others = "")
        {
            // The task is discarded, so the caller never sees whether the send succeeded.
            _ = Task.Run(async () =>
            {
                var crashObject = new CrashObject() { ExceptionMessage = exception.ToString(), OtherNotices = others, CrashCreationTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                var crash = new CrashWrapper(crashObject);
                await APIMgr.Instance.SendCrashRiport(crash);
            });
        }

        public static void SendRiportAsync(string exception, string others = "")
        {
            _ = Task.Run(async () =>
            {
                var crashObject = new CrashObject() { ExceptionMessage = exception, OtherNotices = others, CrashCreationTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                var crash = new CrashWrapper(crashObject);
                await APIMgr.Instance.SendCrashRiport(crash);
            });
        }
    }

    public class CrashWrapper
    {
        public string text { get; set; } = string.Empty; 
        public CrashWrapper(CrashObject crashObject)
        {
            // The whole report becomes one JSON string in text, so the sent body carries it nested
            // as a string, not as an object.
            text = JsonConvert.SerializeObject(crashObject);
        }
    }

    public class CrashObject
    {
        public string ExceptionMessage { get; set; }
        public string OtherNotices { get; set; }
        public string CrashCreationTime { get; set; }
        public AppInfo DeviceInfo { get; } = new AppInfo();
        /// <summary>
        /// Joins every active profile with " - ", for example "WiFi - Cellular"; it is empty when
        /// no profile is reported.
        /// </summary>
        public string NetworkAccessType => string.Join(" - ", Connectivity.ConnectionProfiles);
    }
}
