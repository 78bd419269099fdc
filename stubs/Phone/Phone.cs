// The phone stand-in: it starts the app as its Android (or iOS) head's MainActivity would, plays the
// phone's part through typed commands (a finger, the network, notifications, app links) and prints what
// the phone shows: pages pushed and popped, alerts, and, through the stand-ins, the loading overlay, web
// view loads, injected scripts and what the launcher and the browser open.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elrivan.Extension;
using Plugin.FirebasePushNotification;
using Plugin.GoogleClient;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace Elrivan.Phone
{
    public class Phone : IDisposable
    {
        static readonly PropertyInfo mIsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        readonly MainThread mMainThread = new MainThread();

        Phone()
        {
            HttpWatch.Start();
        }

        public App App { get; private set; }

        public NavigationPage Navigation => (NavigationPage)App.MainPage;

        /// <summary>The page on top of the navigation stack: the one the phone shows.</summary>
        public Page CurrentPage => Navigation.Navigation.NavigationStack.Last();

        #region Start ------------------------------------------------------------------------------------------
        /// <summary>
        /// Starts the app as the head does: Xamarin.Forms on this machine, the phone's services, then
        /// new App() on the main thread, and Start.
        /// </summary>
        public static Phone Start(string platform = "Android", bool offline = false, string dataDirectory = null, string referrer = null)
        {
            var phone = new Phone();
            phone.mMainThread.Invoke(() =>
            {
                Device.PlatformServices = new PhonePlatform(phone.mMainThread, platform == Device.iOS ? Device.iOS : Device.Android);
                // The idiom is always Phone in this stub, whatever the platform, where a real head
                // takes it from the device.
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new PhoneResources());
                DependencyService.RegisterSingleton<IDependencyInstallReferrerService>(new InstallReferrerService(referrer));

                FileSystem.AppDataDirectory = dataDirectory ?? Path.Combine(Path.GetTempPath(), "elrivan-phone");
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                DeviceInfo.Platform = platform == Device.iOS ? DevicePlatform.iOS : DevicePlatform.Android;
                VersionTracking.CurrentVersion = typeof(App).Assembly.GetName().Version.ToString();
                CrossFirebasePushNotification.Current.Token = "push." + Guid.NewGuid().ToString("N");
                if ((Connectivity.NetworkAccess == NetworkAccess.Internet) == offline)
                    Connectivity.Switch(!offline);
                MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (page, alert) => phone.ShowAlert(alert));

                Console.WriteLine($"[phone] {DeviceInfo.Platform} {DeviceInfo.VersionString}, {(offline ? "offline" : "online")}, data: {FileSystem.AppDataDirectory}");
                phone.App = new App();
                phone.App.DescendantAdded += (sender, e) => EnablePage(e.Element);
                EnablePage(phone.App.MainPage);
                foreach (var page in phone.Navigation.Navigation.NavigationStack)
                    EnablePage(page);
                // As a renderer does, the phone shows a push or a pop in a later turn of the main thread.
                var navigation = (INavigationPageController)phone.Navigation;
                navigation.PushRequested += (sender, e) => e.Task = phone.NextTurn();
                navigation.PopRequested += (sender, e) => e.Task = phone.NextTurn();
                phone.Navigation.Pushed += (sender, e) => Console.WriteLine($"[phone] pushed {e.Page.GetType().Name}");
                phone.Navigation.Popped += (sender, e) => Console.WriteLine($"[phone] popped {e.Page.GetType().Name}");
                Console.WriteLine($"[phone] shows {phone.CurrentPage.GetType().Name}");
                phone.App.SendStart();
            });
            phone.Settle();
            return phone;
        }

        /// <summary>A page is drawn as a renderer would draw it, so that its alerts are shown.</summary>
        static void EnablePage(Element element)
        {
            if (element is Page page && !page.IsPlatformEnabled)
                mIsPlatformEnabled.SetValue(page, true);
        }

        Task<bool> NextTurn()
        {
            var turn = new TaskCompletionSource<bool>();
            mMainThread.Enqueue(() => turn.SetResult(true));
            return turn.Task;
        }

        /// <summary>
        /// Every alert is answered at once, true where it has an accept button and false otherwise,
        /// with no tap awaited; on a real phone the dialog stays open until the user picks a
        /// button.
        /// </summary>
        void ShowAlert(AlertArguments alert)
        {
            string button = alert.Accept ?? alert.Cancel;
            Console.WriteLine($"[alert] {alert.Title}: {alert.Message} [{button}]");
            alert.SetResult(alert.Accept != null);
        }
        #endregion

        #region Commands ---------------------------------------------------------------------------------------
        /// <summary>Runs one typed command on the main thread, then waits until the work it started settles.</summary>
        public void Do(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            try
            {
                mMainThread.Invoke(() => Run(words[0], rest));
            }
            catch (Exception exc)
            {
                Console.WriteLine($"[phone] {words[0]} failed: {exc}");
            }
            Settle();
        }

        void Run(string command, string rest)
        {
            switch (command)
            {
                case "show": Show(); break;
                case "tap": Tap(rest); break;
                case "type": Type(rest); break;
                case "page": CallPage(rest); break;
                case "link": App.SendOnAppLinkRequestReceived(new Uri(rest)); break;
                case "push": CrossFirebasePushNotification.Current.OpenNotification(new Dictionary<string, object> { { "url", rest } }); break;
                case "net" when rest == "on" || rest == "off": Connectivity.Switch(rest == "on"); break;
                case "back": Back(); break;
                case "up": Up(); break;
                case "refresh": Refresh(); break;
                case "sleep": App.SendSleep(); break;
                case "resume": App.SendResume(); break;
                case "photo": MediaPicker.NextPhoto = rest; break;
                case "google": ((GoogleClientManager)CrossGoogleClient.Current).Account = rest; break;
                case "apple": AppleSignInAuthenticator.Account = rest; break;
                default: Console.WriteLine($"[phone] unknown command: {command} {rest}".TrimEnd()); break;
            }
        }

        void Show()
        {
            var text = new StringBuilder($"[phone] page {CurrentPage.GetType().Name}");
            var names = NamesOf(CurrentPage);
            foreach (var element in VisibleElements(CurrentPage))
            {
                string name = names.TryGetValue(element, out var n) ? n + " " : string.Empty;
                switch (element)
                {
                    case Label label when label.FormattedText != null:
                        foreach (var span in label.FormattedText.Spans.Where(s => !string.IsNullOrWhiteSpace(s.Text)))
                            text.Append($"\n  span {(names.TryGetValue(span, out var s) ? s + " " : string.Empty)}\"{span.Text}\"");
                        break;
                    case Label label: text.Append($"\n  label {name}\"{label.Text}\""); break;
                    case Entry entry: text.Append($"\n  entry {name}\"{entry.Text}\" ({entry.Placeholder})"); break;
                    case Button button: text.Append($"\n  button {name}\"{button.Text}\"{(button.IsEnabled ? "" : " (disabled)")}"); break;
                    case ImageButton imageButton: text.Append($"\n  image button {name}".TrimEnd()); break;
                    case RadioButton radio: text.Append($"\n  radio button {name}{(radio.IsChecked ? "(checked)" : "(not checked)")}"); break;
                    case FormsWebView webView: text.Append($"\n  web view {name}{webView.Source}"); break;
                }
            }
            text.Append($"\n  loading overlay: {(LoadingAnimation.IsLoading ? "up" : "down")}");
            Console.WriteLine(text);
        }

        void Tap(string target)
        {
            var names = NamesOf(CurrentPage);
            bool Is(Element element, string text) => (names.TryGetValue(element, out var name) && name == target) || text?.Trim() == target;
            foreach (var element in VisibleElements(CurrentPage))
            {
                switch (element)
                {
                    case Button button when Is(button, button.Text):
                        // A tap on a disabled button is reported here, while on a phone a disabled
                        // button just ignores the tap.
                        if (button.IsEnabled)
                            ((IButtonController)button).SendClicked();
                        else
                            Console.WriteLine($"[phone] {target} is disabled");
                        return;
                    case ImageButton imageButton when Is(imageButton, null):
                        ((IButtonController)imageButton).SendClicked();
                        return;
                    case RadioButton radio when Is(radio, null):
                        radio.IsChecked = true;
                        return;
                    case Label label:
                        var tapped = label.FormattedText?.Spans.FirstOrDefault(s => Is(s, s.Text) && s.GestureRecognizers.Count > 0);
                        if (tapped == null && !Is(label, label.Text))
                            continue;
                        foreach (var recognizer in (tapped?.GestureRecognizers ?? label.GestureRecognizers).OfType<TapGestureRecognizer>())
                            recognizer.SendTapped(label);
                        return;
                }
            }
            Console.WriteLine($"[phone] nothing to tap: {target}");
        }

        void Type(string rest)
        {
            string[] words = rest.Split(new[] { ' ' }, 2);
            var names = NamesOf(CurrentPage);
            var entry = VisibleElements(CurrentPage).OfType<Entry>().FirstOrDefault(e => names.TryGetValue(e, out var name) && name == words[0]);
            if (entry == null)
                Console.WriteLine($"[phone] no entry: {words[0]}");
            else
                entry.Text = words.Length > 1 ? words[1] : string.Empty;
        }

        /// <summary>The page in the top web view calls a callback that the app registered.</summary>
        void CallPage(string rest)
        {
            string[] words = rest.Split(new[] { ' ' }, 2);
            var webView = Navigation.Navigation.NavigationStack.Reverse()
                .Select(page => VisibleElements(page).OfType<FormsWebView>().FirstOrDefault())
                .FirstOrDefault(view => view != null);
            if (webView == null || !webView.InvokeCallback(words[0], words.Length > 1 ? words[1] : null))
                Console.WriteLine($"[phone] no callback {words[0]} in the web view");
        }

        void Back()
        {
            // When the app leaves the back button unhandled, Android would finish the activity;
            // this stub only prints that, and the app keeps running.
            if (!App.MainPage.SendBackButtonPressed())
                Console.WriteLine("[phone] back: the app closes");
        }

        /// <summary>The navigation bar's back arrow: as the renderer does, it pops the page without asking OnBackButtonPressed.</summary>
        void Up()
        {
            var page = CurrentPage;
            if (page != Navigation.RootPage && NavigationPage.GetHasNavigationBar(page) && NavigationPage.GetHasBackButton(page))
                Navigation.PopAsync();
            else
                Console.WriteLine($"[phone] {page.GetType().Name} has no back arrow");
        }

        /// <summary>Pull to refresh on the current page's refresh view, where it is turned on.</summary>
        void Refresh()
        {
            var refreshView = VisibleElements(CurrentPage).OfType<RefreshView>().FirstOrDefault();
            if (refreshView == null || !refreshView.IsEnabled)
                Console.WriteLine("[phone] pull to refresh is off");
            else
                refreshView.IsRefreshing = true;
        }
        #endregion

        #region Helpers ----------------------------------------------------------------------------------------
        /// <summary>Runs a function on the main thread and returns its value.</summary>
        public T OnMain<T>(Func<T> function)
        {
            T value = default;
            mMainThread.Invoke(() => value = function());
            return value;
        }

        /// <summary>Waits until the main thread and the HTTP requests have been quiet for a moment.</summary>
        public void Settle(int maxMilliseconds = 10000)
        {
            var clock = Stopwatch.StartNew();
            var quietSince = clock.ElapsedMilliseconds;
            while (clock.ElapsedMilliseconds < maxMilliseconds)
            {
                if (mMainThread.IsBusy || HttpWatch.InFlight > 0)
                    quietSince = clock.ElapsedMilliseconds;
                else if (clock.ElapsedMilliseconds - quietSince >= 300)
                    return;
                Thread.Sleep(20);
            }
        }

        static IEnumerable<Element> VisibleElements(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var descendant in VisibleElements(child))
                    yield return descendant;
        }

        /// <summary>The x:Name of each named element of a page: the fields that its XAML generates.</summary>
        static Dictionary<object, string> NamesOf(Page page)
        {
            var names = new Dictionary<object, string>();
            foreach (var field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element element && !names.ContainsKey(element))
                    names[element] = field.Name;
            return names;
        }

        /// <summary>The phone switches off: the app's process ends, and nothing of it listens to the phone any more.</summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            mMainThread.Stop();
            ClearEvents(typeof(Connectivity), null, nameof(Connectivity.ConnectivityChanged));
            ClearEvents(typeof(FirebasePushNotificationManager), CrossFirebasePushNotification.Current, "OnNotificationOpened", "OnNotificationReceived");
            ClearEvents(typeof(GoogleClientManager), CrossGoogleClient.Current, "OnLogin", "OnLogout", "OnError");
        }

        static void ClearEvents(Type type, object target, params string[] names)
        {
            foreach (string name in names)
                type.GetField(name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, null);
        }
        #endregion

        /// <summary>Counts the HTTP requests in flight, from the runtime's own HTTP diagnostics.</summary>
        class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static int mInFlight;
            static bool mStarted;

            public static int InFlight => Volatile.Read(ref mInFlight);

            public static void Start()
            {
                if (mStarted)
                    return;
                mStarted = true;
                DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            }

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref mInFlight);
                else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref mInFlight);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
