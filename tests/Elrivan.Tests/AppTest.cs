using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Elrivan.Controls;
using Elrivan.WebAPI;
using Plugin.GoogleClient;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elrivan.Tests
{
    /// <summary>The site stand-in, started once on a free loopback port; ELRIVAN_PREFIX points the app at it.</summary>
    public sealed class SiteFixture : IDisposable
    {
        readonly Process mSite;
        readonly List<string> mLog = new List<string>();

        public SiteFixture()
        {
            Prefix = FreePrefix();
            Environment.SetEnvironmentVariable("ELRIVAN_PREFIX", Prefix);

            var testBin = new DirectoryInfo(AppContext.BaseDirectory);
            var root = testBin;
            while (!File.Exists(Path.Combine(root.FullName, "Elrivan.sln")))
                root = root.Parent;
            string configuration = testBin.Parent.Name == "net10.0" ? testBin.Parent.Parent.Name : testBin.Parent.Name;
            string siteBin = Path.Combine(root.FullName, "stubs", "Site", "bin", configuration, "net10.0");
            mSite = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", $"Site.dll --urls {Prefix}")
                {
                    WorkingDirectory = siteBin,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                },
            };
            mSite.OutputDataReceived += (sender, e) => { lock (mLog) if (e.Data != null) mLog.Add(e.Data); };
            mSite.Start();
            mSite.BeginOutputReadLine();
            for (int i = 0; i < 100 && !Logged("Now listening on"); i++)
                Thread.Sleep(100);
        }

        public string Prefix { get; }

        /// <summary>An address on a free loopback port.</summary>
        public static string FreePrefix()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}";
        }

        /// <summary>The last line the site logged that holds the text.</summary>
        public string Line(string text)
        {
            lock (mLog)
                return mLog.LastOrDefault(line => line.Contains(text));
        }

        /// <summary>How many lines the site logged that hold the text, once the site has caught up.</summary>
        public int Count(string text)
        {
            Thread.Sleep(200);
            lock (mLog)
                return mLog.Count(line => line.Contains(text));
        }

        /// <summary>Waits a moment for the site to log a line that holds the text.</summary>
        public bool Logged(string text, int milliseconds = 3000)
        {
            for (var clock = Stopwatch.StartNew(); ; Thread.Sleep(20))
            {
                lock (mLog)
                    if (mLog.Any(line => line.Contains(text)))
                        return true;
                if (clock.ElapsedMilliseconds > milliseconds)
                    return false;
            }
        }

        public void Dispose()
        {
            mSite.Kill();
            mSite.WaitForExit();
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }

    /// <summary>Keeps what is printed, as the phone's screen shows it.</summary>
    class Output : TextWriter
    {
        public static readonly Output Lines = new Output();
        readonly StringBuilder mText = new StringBuilder();

        static Output() => Console.SetOut(Lines);

        public override Encoding Encoding => Encoding.UTF8;

        public int Length { get { lock (mText) return mText.Length; } }

        public override void Write(char value) { lock (mText) mText.Append(value); }

        public override void Write(string value) { lock (mText) mText.Append(value); }

        public string Since(int start) { lock (mText) return mText.ToString(start, mText.Length - start); }
    }

    /// <summary>A test of the app on the phone stand-in, against the site stand-in.</summary>
    [Collection("site")]
    public abstract class AppTest : IDisposable
    {
        int mStart;

        protected AppTest(SiteFixture site) => Site = site;

        protected SiteFixture Site { get; }
        protected Phone.Phone Phone { get; private set; }
        protected string DataDirectory { get; private set; }

        /// <summary>What the phone printed since the app started.</summary>
        protected string Printed => Output.Lines.Since(mStart);

        protected MainPage MainPage => (MainPage)Phone.Navigation.RootPage;

        protected ViewElement MainElement => Phone.OnMain(() => MainPage.FindByName<ViewsLayout>("MainLayout").CurrentViewElement);

        protected string MainUrl => Phone.OnMain(() => MainElement.WebView.Source);

        protected Type CurrentPage => Phone.OnMain(() => Phone.CurrentPage.GetType());

        /// <summary>Starts the app as a new process of it would start, on a new phone.</summary>
        protected Phone.Phone Start(string platform = "Android", bool offline = false, string referrer = "utm_source=teszt")
        {
            LoginSelectorPage.IsRunning = false;
            NoInternetConnection.IsOnlineHeandled = false;
            App.Sleeped = false;
            typeof(TermsMgr).GetField("mTermsPaths", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            MediaPicker.NextPhoto = AppleSignInAuthenticator.Account = null;
            ((GoogleClientManager)CrossGoogleClient.Current).Account = null;
            mStart = Output.Lines.Length;
            DataDirectory = Directory.CreateTempSubdirectory("elrivan-test").FullName;
            return Phone = Elrivan.Phone.Phone.Start(platform, offline, DataDirectory, referrer);
        }

        protected void Do(params string[] commands)
        {
            foreach (string command in commands)
                Phone.Do(command);
        }

        /// <summary>The page asks for a login, and the user logs in with a seed account.</summary>
        protected void LogIn(string password = "Tavasz2024")
            => Do("page RemoteLogin false", "tap Belépés tagoknak", "type mailEntry anna@example.com", "type passwordEntry " + password, "tap Belépek");

        /// <summary>The page asks for a login, and the user registers as a woman with the button given.</summary>
        protected void Register(string button)
            => Do("page RemoteLogin false", "tap Regisztráció", "tap WomanRB", "tap Tovább", "tap " + button);

        protected int StackCount => Phone.OnMain(() => Phone.Navigation.Navigation.NavigationStack.Count);

        /// <summary>Waits a moment for the phone to print the text.</summary>
        protected bool Shows(string text)
        {
            for (int i = 0; i < 150 && !Printed.Contains(text); i++)
                Thread.Sleep(20);
            return Printed.Contains(text);
        }

        protected string Label(string name) => Phone.OnMain(() => Phone.CurrentPage.FindByName<Label>(name).Text);

        public void Dispose() => Phone?.Dispose();
    }
}
