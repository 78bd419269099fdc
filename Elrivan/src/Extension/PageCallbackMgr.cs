/*
 * Connects JavaScript on the app's pages to native actions and sends results back as script calls.
 * The constructor registers named global callbacks on FormsWebView that page script can call with
 * one string; each callback raises an event here, opens a URL, parses a flag or picks a photo.
 * Results go back by injecting calls such as AddNewPhotos or SetSystemInfo into the view given to
 * InitCallbacks. RemoteLogin first tries an automatic login with the stored hash and falls back to
 * pushing the login selector page.
 */
using Plugin.FirebasePushNotification;
using Elrivan.Controls;
using Elrivan.Extension;
using Elrivan.WebAPI;
using System;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Abstractions;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace Elrivan.Extension
{
    public class PageCallbackMgr
    {
        public     event EventHandler    OnLogout                     = null;
        public     event EventHandler    OnLoginRequest               = null;
        public     event EventHandler    OnRegistrationFinish         = null;

        public     event EventHandler<LoginResult> OnLogedin          = null;

        public     event EventHandler<Extension.Enums.PDFFile>     OnShowDocument = null;
        public     event EventHandler<bool> OnEnableRefreshView       = null;

        public     event EventHandler<LoginResult> OnRegistrationSucces = null;

        Controls.ViewElement mMainView;

        /// <summary>
        /// Set while a photo pick is in progress, so another request from the page is ignored until
        /// the first one finishes.
        /// </summary>
        bool mIsMediaProcessing = false;

        public PageCallbackMgr()
        {
            try
            {
                // The header list is static and shared with every CustomeWebView, so the key is
                // added only if no view has added it already.
                if (!FormsWebView.GlobalRegisteredHeaders.ContainsKey("ApiKey"))
                    FormsWebView.GlobalRegisteredHeaders.Add("ApiKey", "YOUR_API_KEY");
            }
            catch (Exception exc)
            {
                CrashRiport.SendRiportAsync(exc, " [PageCallbackMgr] Constructor!! ");
                System.Console.WriteLine(exc.ToString());
            }

            // Registered globally, so every web view with EnableGlobalCallbacks turned on, as
            // CustomeWebView does, can call these by name.
            FormsWebView.AddGlobalCallback("TestToConsole",      (string text) => TestToConsole(text));
            FormsWebView.AddGlobalCallback("RemoteLogout",       (string text) => RemoteLogout(text));
            FormsWebView.AddGlobalCallback("RegistrationCompleted", (string text) => RegistrationCompleted());
            FormsWebView.AddGlobalCallback("EnableRefreshView",  (string scroll) => EnableRefreshView(scroll));
            FormsWebView.AddGlobalCallback("PickPhotos",         (string text) => PickPhotos(text));
            FormsWebView.AddGlobalCallback("ShowDocument",       (string text) => ShowDocument(text));
            FormsWebView.AddGlobalCallback("NavigationExternal", (string text) => NavigationExternal(text));
        }

        public void InitCallbacks(Controls.ViewElement view)
        {
            // Must run before any Inject method or GetSystemInfo, since all of them reach the page
            // through this view.
            mMainView = view;
        }

        void ShowDocument(string docType)
        {
            // The match is exact and case-sensitive: only "aszf" and "adatvedelem" raise
            // OnShowDocument, and any other text is ignored.
            if (string.IsNullOrEmpty(docType)) return;

            Enums.PDFFile fileType = Enums.PDFFile.UNDEF;
            switch(docType)
            {
                case "aszf":
                    fileType = Enums.PDFFile.ASZF;
                    break;

                case "adatvedelem":
                    fileType = Enums.PDFFile.ADATVEDELEM;
                    break;
            }

            if (fileType == Enums.PDFFile.UNDEF) return;

            OnShowDocument?.Invoke(this, fileType);
        }

        public static void AddGlobalCallback(string functionName, Action<string> action)
        {
            FormsWebView.AddGlobalCallback(functionName, action);
        }

        static string EscapeJsString(string value)
        {
            // Backslashes are doubled first; otherwise the backslashes added before quotes would
            // be doubled as well. For example it's becomes it\'s and a line break becomes \n, so
            // the text fits inside a single-quoted script string. Null stays null and then
            // concatenates as an empty string.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        #region Page external navigation request process -------------------------------------------------------
        public async void NavigationExternal(string data)
        {
            try
            {
                // The string goes to the system launcher as a URI; one that is invalid or can't be
                // opened lands in the catch and is only reported.
                await Launcher.OpenAsync(data);  
            }
            catch(Exception exc)
            {
                CrashRiport.SendRiportAsync(exc, $" [NavigationExternal] - Url: {data} ");
                System.Console.WriteLine($"Exception -> {exc.Message}");
            }
        }
        #endregion

        #region Other Method -----------------------------------------------------------------------------------
        public void TestToConsole(string text)
        {
            System.Console.WriteLine($"[TestToConsole] -> {text}");
        }

        public async void RemoteLogin(string clearAutologinHash)
        {
            // bool.Parse accepts only "true" or "false" in any case; any other text is reported
            // and leaves the hash in place.
            try
            {
                //if autologinhash not refresh, after login there are a new url page load..
                bool clearALH = bool.Parse(clearAutologinHash);
                if (clearALH)
                    APIMgr.AutoLoginHash = string.Empty;

                System.Console.WriteLine($"[RemoteLogin] clearAutologinHash: {clearAutologinHash}");
            }
            catch(Exception e)
            {
                CrashRiport.SendRiportAsync(e, $" [RemoteLogin]: AutoLoginHash delete error.. ");
            }

            // The static IsRunning flag keeps a second login flow from starting; in this method it
            // is cleared only after a successful auto login.
            if (LoginSelectorPage.IsRunning) return;
            LoginSelectorPage.IsRunning = true;

            if (!string.IsNullOrEmpty(APIMgr.AutoLoginHash))
            { 
                LoginResult Login_Result = await APIMgr.Instance.AutoLoginRequest();
                // On success the root page has to be a NavigationPage, and the new URL is passed
                // on only when MainPage is on top and a URL came back.
                if (Login_Result.Success)
                {
                    if ((Application.Current.MainPage as NavigationPage).CurrentPage is MainPage mainPage)
                    {
                        if (!string.IsNullOrEmpty(Login_Result.NewUrl))
                            mainPage.OnPush_SetUrl(Login_Result.NewUrl);
                    }
                    System.Console.WriteLine($"[RemoteLogin] new url: {Login_Result.NewUrl}");
                    LoginSelectorPage.IsRunning = false;
                    return;
                }
                else
                   APIMgr.AutoLoginHash = string.Empty;
            }

            OnLoginRequest?.Invoke(this, new EventArgs());
            var loginPage = new LoginSelectorPage();
            // These add the delegates the events hold right now, so handlers attached to this
            // manager later don't receive this page's results.
            loginPage.OnRegistrationSucces += OnRegistrationSucces;
            loginPage.OnLogedIn += OnLogedin;
            // The push runs on the main thread, whichever thread the callback arrived on.
            Device.BeginInvokeOnMainThread(async () =>
            {
                 await Application.Current.MainPage.Navigation.PushAsync(loginPage, true);
            });
        }

        public void RemoteLogout(string text)
        {
            // The hash is cleared before OnLogout runs, so handlers already see no stored auto
            // login.
            APIMgr.AutoLoginHash = string.Empty;
            OnLogout?.Invoke(this, new EventArgs());
        }

        public void RegistrationCompleted()
        {
            OnRegistrationFinish?.Invoke(this, new EventArgs());
        }

        public void EnableRefreshView(string scroll)
        {
            // Expects "true" or "false" in any case; other text makes bool.Parse throw before the
            // event is raised.
            bool enable = bool.Parse(scroll);
            OnEnableRefreshView?.Invoke(this, enable);
            System.Console.WriteLine($"[PageCallbackMgr] EnableRefreshView: {scroll}");
        }

        public async void PickPhotos(string text)
        {
            if (mIsMediaProcessing) return;
            mIsMediaProcessing = true;

            // Prompts, pickers and injection all start on the main thread. The flag is reset
            // before each early return because those returns skip the reset at the end.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    var media = new MediaExtension();
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // Android 13 and later get no storage prompt here. Older versions need
                        // both read and write granted, and a refusal ends the request without a
                        // message.
                        if (DeviceInfo.Version.Major >= 13)
                        {
                        }
                        else
                        {
                            PermissionStatus statusFileRead = await Permissions.RequestAsync<Permissions.StorageRead>();
                            if (statusFileRead != PermissionStatus.Granted)
                            {
                                mIsMediaProcessing = false;
                                return;
                            }

                            PermissionStatus statusFileWrite = await Permissions.RequestAsync<Permissions.StorageWrite>();
                            if (statusFileWrite != PermissionStatus.Granted)
                            {
                                mIsMediaProcessing = false;
                                return;
                            }
                        }
                    }

                    FileResult fileResult;
                    // Only "gallery" and "camera" pick an image; any other text just waits and
                    // hides the overlay.
                    switch (text)
                    {
                        case "gallery":
                            fileResult = await media.PickPhotoAsync();
                            if (fileResult == null)
                            {
                                mIsMediaProcessing = false;
                                return;
                            }
                            // The overlay is shown only after a photo was chosen, so cancelling
                            // the picker never shows it.
                            LoadingAnimation.Show("Kép(ek) feldolgozása..");
                            var base64Images = await media.ConvertFileResult(fileResult);
                            InjectBase64String(base64Images);
                            break;

                        case "camera":
                            fileResult = await media.TakePhotoAsync();
                            if (fileResult == null)
                            {
                                mIsMediaProcessing = false;
                                return;
                            }

                            LoadingAnimation.Show("Fénykép feldolgozása..");
                            var base64Image = await media.ConvertFileResult(fileResult);
                            InjectBase64String(base64Image);
                            break;
                    }
                    await Task.Delay(300); //dont hide too fast a loading screen
                    LoadingAnimation.Hide();
                }
                catch (PermissionException pEx)
                {
                    // Shows the permission message in an alert on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert("Engedély hiba", $"Nem adtál hozzáférési engedélyt az alkalmazásnak:\r\n{pEx.Message}", "OK");
                    });
                }
                catch (Exception exc)
                {
                    CrashRiport.SendRiportAsync(exc, $"  [PickPhotos] ");
                    LoadingAnimation.Hide();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert("Hiba", $"Hiba történt a művelet során.\r\n{exc.Message}", "OK");
                    });
                }
                mIsMediaProcessing = false;
            });
        }

        void InjectBase64String(string content)
        {
            string retVal = "";
            // The injection isn't awaited: this returns at once, and the script's result is only
            // logged.
            Task.Run(async () =>
            {
                if (string.IsNullOrEmpty(content)) return;
                // The data URL holds only its fixed prefix and base64 characters, none of them
                // quotes or backslashes, so it is embedded without escaping. An empty result, as
                // for a missing file, is skipped.
                retVal = await mMainView.WebView.InjectJavascriptAsync("AddNewPhotos('" + content + "');");
                System.Console.WriteLine($"[InjectBase64String]: {retVal}");
            });
        }

        void InjectFacebookPermissionToken(string token)
        {
            string retVal = "";
            Task.Run(async () =>
            {
                if (string.IsNullOrEmpty(token)) return;
                // Unlike the photo data, the token is escaped, because it can hold any characters.
                retVal = await mMainView.WebView.InjectJavascriptAsync("ShowFacebookPhotos('" + EscapeJsString(token) + "');");
                System.Console.WriteLine($"[InjectFacebookPermissionToken]: {retVal}");
            });
        }

        public void GetSystemInfo(string form)
        {
            AppInfo appInfo = new AppInfo();
            appInfo.form = form;
            // The JSON is built on the calling thread, so the device values are read now.
            // EscapeJsString doubles the JSON's own backslashes so the page receives the JSON text
            // unchanged; for form "signup" the page gets SetSystemInfo('{...,"form":"signup"}').
            string json = JsonConvert.SerializeObject(appInfo);
            string retVal = "";
            Task.Run(async () =>
            {
                retVal = await mMainView.WebView.InjectJavascriptAsync("SetSystemInfo('" + EscapeJsString(json) + "');");
                System.Console.WriteLine($"[GetSystemInfo]: {retVal}");
            });
        }

        public void InjectFinishedInAppPaymentData(string data)
        {
            string retVal = "";
            Task.Run(async () =>
            {
                // A null data string stays null when escaped and arrives at the page as ''.
                retVal = await mMainView.WebView.InjectJavascriptAsync("FinishedInAppPayment('" + EscapeJsString(data) + "');");
                System.Console.WriteLine($"[InjectFinishedInAppPaymentData]: {retVal}");
            });
        }

        public void InjectCancelledInAppPayment()
        {
            string retVal = "";
            Task.Run(async () =>
            {
                // Not awaited, like the other injections; only the returned text is logged.
                retVal = await mMainView.WebView.InjectJavascriptAsync("CancelledInAppPayment();");
                System.Console.WriteLine($"[InjectCancelledInAppPayment]: {retVal}");
            });
        }
        #endregion
    }
}
