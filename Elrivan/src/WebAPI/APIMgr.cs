/*
 * Sends the app's JSON requests to the backend and turns each reply into a small result object for
 * the UI. Each public request method creates its own HttpClient, posts to a path under APILink and
 * parses the body with JObject. It then maps the status code and the redirect, errors.message,
 * message or autoLoginHash fields into a LoginResult-derived type. Request failures are caught and
 * become a failed result, an unfilled array or false, most of them also passed to CrashRiport with
 * a context string. Login and registration store the returned auto-login hash in Preferences,
 * which AutoLoginHash exposes.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FacebookClient;
using Plugin.FirebasePushNotification;
using Plugin.GoogleClient;
using Elrivan.Extension;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Elrivan.Extension.Enums;

namespace Elrivan.WebAPI
{
    public class APIMgr : IDisposable
    {
        #region Private variables
        /// <summary>
        /// Backing field for Instance. It is null until the first read and again after Dispose.
        /// </summary>
        private static APIMgr mAPIMgr;

        /// <summary>
        /// Used as HttpClient.Timeout by most requests. SendCrashRiport uses ten times this value
        /// (100 seconds), and SendMailToSupport and ApplePaymentComplet keep the HttpClient
        /// default. When it runs out, PostAsync throws OperationCanceledException, which the
        /// methods catch on its own to return the timeout message.
        /// </summary>
        private TimeSpan mTimeOut = TimeSpan.FromSeconds(10);
        #endregion Private variables

        public APIMgr()
        {

        }

        #region PublicProperty

        /// <summary>
        /// Created on the first read and reused after that. There is no lock, so two threads
        /// reading it at the same time can each create an instance. After Dispose, the next read
        /// builds a new one.
        /// </summary>
        public static APIMgr Instance
        {
            get
            {
                if(mAPIMgr == null)
                    mAPIMgr = new APIMgr();

                return mAPIMgr;
            }
        }

        /// <summary>
        /// For example, on iOS this gives Prefix + "/api/ios/v1". Every platform other than iOS
        /// gets the "android" segment.
        /// </summary>
        private static string APILink
        {
            get {
                string os = Device.RuntimePlatform == Device.iOS ? "ios" : "android";
                return Extension.PageLinks.Prefix + "/api/" + os + "/v1";
            }
        }

        /// <summary>
        /// Kept in Preferences so it survives restarts. A read returns an empty string when nothing
        /// is stored. LoginRequest and step 2 of RegistrationRequest overwrite it.
        /// </summary>
        public static string AutoLoginHash
        {
            get => Preferences.Get("AutoLoginHash", string.Empty);
            set
            {
                Preferences.Set("AutoLoginHash", value);
            }
        }

        #endregion PublicProperty

        #region public methods

        /// <summary>
        /// Posts a new AutoLoginHash object to /login, the same endpoint LoginRequest uses with a
        /// different body. The result succeeds only on a 2xx status with a non-empty redirect.
        /// Timeouts and other exceptions return early with a message and a crash report.
        /// </summary>
        public async System.Threading.Tasks.Task<LoginResult> AutoLoginRequest()
        {
            LoginResult retVal = new LoginResult();
            HttpResponseMessage mResponse;
            using (HttpClient mWebClient = new HttpClient())
            {
                mWebClient.Timeout = mTimeOut;
                using (mResponse = new HttpResponseMessage())
                {
                    var URI = new Uri(APILink + "/login");

                    string json = JsonConvert.SerializeObject(new AutoLoginHash());
                    StringContent cont = new StringContent(json, Encoding.UTF8, "application/json");

                    string responseString = string.Empty;
                    JObject details;
                    try
                    {
                        mResponse = await mWebClient.PostAsync(URI, cont);
                        responseString = await mResponse.Content.ReadAsStringAsync();
                        details = JObject.Parse(responseString);
                    }
                    catch (OperationCanceledException canceledException)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Időtúllépési hiba. A szervertől nem érkezett válasz.";
                        // The report records only whether the stored hash is empty or set, so the
                        // hash value itself is not sent.
                        CrashRiport.SendRiportAsync(canceledException, " AutoLoginRequest Timeout | [AutologinHash]: " + (string.IsNullOrEmpty(AutoLoginHash) ? "empty" : "set") + " ");
                        return retVal;
                    }
                    catch (Exception exception)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        CrashRiport.SendRiportAsync(exception, " AutoLoginRequest responseString: " + responseString + " | [AutologinHash]: " + (string.IsNullOrEmpty(AutoLoginHash) ? "empty" : "set") + " ");
                        return retVal;
                    }

                    if(mResponse == null || details == null)
                    {
                        retVal.Success = false;
                        if(details != null)
                            retVal.ErrorMessage = details.ContainsKey("errors") ? details["errors"]["message"].ToString() : "Szervertől nem érkezett hibaüzenet";
                        return retVal;
                    }

                    // Example: 200 with {"redirect":"/home"} gives NewUrl "/home" and Success
                    // true. A 200 without redirect gives Success false and a null ErrorMessage,
                    // because only the non-2xx branch fills the message.
                    if(mResponse.IsSuccessStatusCode)
                    {
                        retVal.Success = true;
                        retVal.NewUrl = details.ContainsKey("redirect") ? details["redirect"].ToString() : string.Empty;
                        if(retVal.NewUrl == string.Empty)
                            retVal.Success = false;
                    }
                    else
                    {
                        retVal.Success = false;
                        // Example: {"errors":{"message":"X"}} gives "X". A body without an errors
                        // key gets the fixed fallback text.
                        retVal.ErrorMessage = details.ContainsKey("errors") ? details["errors"]["message"].ToString() : "Szervertől nem érkezett hibaüzenet";
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Serializes whatever object the caller passes, so the property names of that object
        /// become the JSON keys sent to /login. The success rules match AutoLoginRequest, and a
        /// successful status also updates the stored hash.
        /// </summary>
        public async System.Threading.Tasks.Task<LoginResult> LoginRequest(object loginParams)
        {
            LoginResult retVal = new LoginResult();
            HttpResponseMessage mResponse;
            using (HttpClient mWebClient = new HttpClient())
            {
                mWebClient.Timeout = mTimeOut;
                using (mResponse = new HttpResponseMessage())
                {
                    var URI = new Uri(APILink + "/login");

                    string json = JsonConvert.SerializeObject(loginParams);
                    StringContent cont = new StringContent(json, Encoding.UTF8, "application/json");

                    string responseString = string.Empty;
                    JObject details;
                    try
                    {
                        mResponse = await mWebClient.PostAsync(URI, cont);
                        responseString = await mResponse.Content.ReadAsStringAsync();
                        details = JObject.Parse(responseString);
                    }
                    catch (OperationCanceledException canceledException)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Időtúllépési hiba. A szervertől nem érkezett válasz.";
                        CrashRiport.SendRiportAsync(canceledException, " LoginRequest timeout: " + responseString + " ");
                        return retVal;
                    }
                    catch (Exception exception)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        CrashRiport.SendRiportAsync(exception, " LoginRequest responseString: " + responseString + " ");
                        return retVal;
                    }

                    if(details == null)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        return retVal;
                    }

                    if(mResponse.IsSuccessStatusCode)
                    {
                        retVal.Success = true;
                        retVal.NewUrl = details.ContainsKey("redirect") ? details["redirect"].ToString() : string.Empty;
                        // This runs on every 2xx reply, before the redirect check. A reply without
                        // autoLoginHash clears the stored hash to empty. A reply that fails only
                        // for a missing redirect still replaces it.
                        AutoLoginHash = details.ContainsKey("autoLoginHash") ? details["autoLoginHash"].ToString() : string.Empty;
                        if(retVal.NewUrl == string.Empty)
                            retVal.Success = false;
                    }
                    else
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = details.ContainsKey("errors") ? details["errors"]["message"].ToString() : "Szervertől nem érkezett hibaüzenet";
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Runs two posts in sequence on one HttpClient. Step 1 sends the caller's object, and its
        /// body must parse as JSON, but only its status decides whether step 2 runs. Step 2 sends
        /// the type, token, push token and referrer. Its reply is mapped as in LoginRequest,
        /// including the hash update.
        /// </summary>
        public async System.Threading.Tasks.Task<RegisterResult> RegistrationRequest(object registrationParams, Extension.Enums.RegisterType registerType, string id_token)
        {
            RegisterResult retVal = new RegisterResult();

            HttpResponseMessage mResponse;
            using (HttpClient mWebClient = new HttpClient())
            {
                mWebClient.Timeout = mTimeOut;
                using (mResponse = new HttpResponseMessage())
                {
                    //STEP 1!!!
                    var URI = new Uri(APILink + "/registrationStep1");

                    string json = JsonConvert.SerializeObject(registrationParams);
                    StringContent cont = new StringContent(json, Encoding.UTF8, "application/json");

                    string responseString = string.Empty;
                    JObject details;
                    try
                    {
                        mResponse = await mWebClient.PostAsync(URI, cont);
                        details = JObject.Parse(await mResponse.Content.ReadAsStringAsync());
                    }
                    catch (OperationCanceledException canceledException)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Időtúllépési hiba. A szervertől nem érkezett válasz.";
                        CrashRiport.SendRiportAsync(canceledException, " RegistrationRequest timeout: " + responseString + " ");
                        return retVal;
                    }
                    catch (Exception exception)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        CrashRiport.SendRiportAsync(exception, " RegistrationRequest timeout. ");
                        return retVal;
                    }

                    // Any non-2xx step 1 ends here with the generic message. The server's error
                    // text from step 1 is not read.
                    if(!mResponse.IsSuccessStatusCode)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        return retVal;
                    }

                    //STEP 2
                    URI = new Uri(Extension.PageLinks.Prefix + "/api/v1/registrationStep2");

                    // The passed id_token is used unless it equals string.Empty. A null id_token
                    // is not equal to string.Empty, so it is sent as null instead of being
                    // replaced. The push token comes from the Firebase plugin, and the referrer
                    // comes from the web view's static ReferrerUrl.
                    RegistrationParamsStep2 paramsStep2 = new RegistrationParamsStep2()
                    {
                        type = registerType.ToString(),
                        token = id_token == string.Empty ? GetRegisterToken(registerType) : id_token, //if id_token is empty, we need to fetch it from GoogleClient or FBClient
                        pushToken = CrossFirebasePushNotification.Current.Token,
                        referrerUrl = Controls.CustomeWebView.ReferrerUrl
                    };

                    string jsonStep2 = JsonConvert.SerializeObject(paramsStep2);
                    // The content is rebuilt for step 2 and the same client is reused. The timeout
                    // applies to each post separately, so the two steps together can take up to
                    // twice mTimeOut.
                    cont = new StringContent(jsonStep2, Encoding.UTF8, "application/json");

                    try
                    {
                        mResponse = await mWebClient.PostAsync(URI, cont);
                        responseString = await mResponse.Content.ReadAsStringAsync();
                        details = JObject.Parse(responseString);
                    }
                    catch (OperationCanceledException canceledException)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Időtúllépési hiba történt. ";
                        CrashRiport.SendRiportAsync(canceledException, " RegistrationRequest Timeout. ");
                        return retVal;
                    }
                    catch (Exception exception)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        CrashRiport.SendRiportAsync(exception, " RegistrationRequest responseString: " + responseString + " ");
                        return retVal;
                    }

                    if(details == null)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        return retVal;
                    }

                    if(mResponse.IsSuccessStatusCode)
                    {
                        retVal.Success = true;
                        retVal.NewUrl = details.ContainsKey("redirect") ? details["redirect"].ToString() : string.Empty;
                        // As in LoginRequest, a 2xx reply without autoLoginHash clears the stored
                        // hash.
                        AutoLoginHash = details.ContainsKey("autoLoginHash") ? details["autoLoginHash"].ToString() : string.Empty;
                        if(retVal.NewUrl == string.Empty)
                            retVal.Success = false;
                    }
                    else
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = details.ContainsKey("errors") ? details["errors"]["message"].ToString() : "Szervertől nem érkezett hibaüzenet";
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// A single catch handles every exception, timeouts included, with the generic message.
        /// Success depends only on the status code. The body must still parse as JSON, though, or
        /// even a 2xx reply falls into the catch as a failure.
        /// </summary>
        public async System.Threading.Tasks.Task<SentEmailResult> SendMailToSupport(CustomerEmail email)
        {
            SentEmailResult retVal = new SentEmailResult();
            JObject details = null;
            HttpResponseMessage mResponse;
            using (HttpClient mWebClient = new HttpClient())
            {
                using(mResponse = new HttpResponseMessage())
                {
                    var URI = new Uri(APILink + "/szo_gyik");

                    string json = JsonConvert.SerializeObject(email);
                    StringContent cont = new StringContent(json, Encoding.UTF8, "application/json");
                    
                    try
                    {
                        mResponse = await mWebClient.PostAsync(URI, cont);
                        details = JObject.Parse(await mResponse.Content.ReadAsStringAsync());
                    }
                    catch (Exception exception)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        CrashRiport.SendRiportAsync(exception, " [SendMailToSupport] ");
                        return retVal;
                    }

                    // A failure shows the errors message of the body, or the fallback message.
                    if (mResponse.IsSuccessStatusCode)
                    {
                        retVal.Success = true;
                    }
                    else
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = details != null && details.ContainsKey("errors") ?  details["errors"]["message"].ToString() : "Szervertől nem érkezett hibaüzenet";
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a two-element array holding the terms URL at index 0 and the privacy URL at
        /// index 1, from a post with no body. Elements that could not be read stay null, so callers
        /// need to check each one.
        /// </summary>
        public async System.Threading.Tasks.Task<string[]> GetTermsUrl()
        {
            string[] retval = new string[2];
            HttpResponseMessage mResponse;
            using (HttpClient mWebClient = new HttpClient())
            {
                using (mResponse = new HttpResponseMessage())
                {
                    mWebClient.Timeout = mTimeOut;
                    var URI = new Uri(APILink + "/getTerms ");
                    string responseString = string.Empty;
                    try
                    {
                        mResponse = await mWebClient.PostAsync(URI, null);
                        responseString = await mResponse.Content.ReadAsStringAsync();
                        JObject details = JObject.Parse(responseString);
                        // A missing key makes the indexer return null, and ToString then throws.
                        // Example: a body with "terms" but no "privacy" fills index 0 first, then
                        // the general catch runs and the method returns the array with only index
                        // 1 null.
                        retval[0] = details["terms"].ToString();
                        retval[1] = details["privacy"].ToString();
                        return retval;
                    }
                    catch (OperationCanceledException canceledException)
                    {
                        CrashRiport.SendRiportAsync(canceledException, " GetTermsUrl Timeout. ");
                        return retval;
                    }
                    catch (Exception exception)
                    {
                        CrashRiport.SendRiportAsync(exception, " GetTermsUrl responseString: " + responseString + " ");
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Posts the receipt data and product id to /newAppleIap. Success depends on the status
        /// code alone, and the raw response body is returned in details.
        /// </summary>
        public async System.Threading.Tasks.Task<PaymentSentResult> ApplePaymentComplet(ApplePaymantParams paymantParams)
        {
            PaymentSentResult retVal = new PaymentSentResult();
            HttpResponseMessage mResponse;
            using (HttpClient mWebClient = new HttpClient())
            {
                using (mResponse = new HttpResponseMessage())
                {
                    var URI = new Uri(APILink + "/newAppleIap");

                    string json = JsonConvert.SerializeObject(paymantParams);
                    StringContent cont = new StringContent(json, Encoding.UTF8, "application/json");
                    JObject details;
                    try
                    {
                        mResponse = await mWebClient.PostAsync(URI, cont);
                        // The raw body is stored before parsing, so callers still get the text
                        // when it is not JSON and the catch marks the result failed.
                        retVal.details = await mResponse.Content.ReadAsStringAsync();
                        details = JObject.Parse(retVal.details);
                    }
                    catch (Exception exception)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        CrashRiport.SendRiportAsync(exception, " [SendMailToSupport] ");
                        return retVal;
                    }

                    if (mResponse.IsSuccessStatusCode)
                    {
                        retVal.Success = true;
                    }
                    else
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = details.ContainsKey("errors") ? details["errors"]["message"].ToString() : "Szervertől nem érkezett hibaüzenet";
                        // Non-2xx replies are also written to the console with the extracted
                        // message.
                        System.Console.WriteLine("[ApplePaymentComplet] - Sending error: " + retVal.ErrorMessage + " ");
                    }
                }
            }
            return retVal;
        }

        #endregion public methods

        #region privates

        /// <summary>
        /// Only google and facebook read a token, from the current session of their client plugins.
        /// Email, apple and any other value give an empty token.
        /// </summary>
        private string GetRegisterToken(Extension.Enums.RegisterType registerType)
        {
            switch(registerType)
            {
                case RegisterType.email:
                    return string.Empty;
                case RegisterType.google:
                    return CrossGoogleClient.Current.AccessToken;
                case RegisterType.facebook:
                    return CrossFacebookClient.Current.ActiveToken;
                case RegisterType.apple:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        #endregion privates

        #region ForgotPassword

        /// <summary>
        /// Posts the email to /forgotPassword. On a 2xx status, Message takes the body's message
        /// field. If that field is missing, Message gets the same fallback text used for errors
        /// while Success stays true.
        /// </summary>
        public async System.Threading.Tasks.Task<ForgotEmailResult> ForgotPassword(ForgotPasswordParams forgotparams)
        {
            ForgotEmailResult retVal = new ForgotEmailResult();
            HttpResponseMessage mResponse;
            using (HttpClient mWebClient = new HttpClient())
            {
                mWebClient.Timeout = mTimeOut;
                using (mResponse = new HttpResponseMessage())
                {
                    var URI = new Uri(APILink + "/forgotPassword");

                    string json = JsonConvert.SerializeObject(forgotparams);
                    StringContent cont = new StringContent(json, Encoding.UTF8, "application/json");

                    JObject details;
                    try
                    {
                        mResponse = await mWebClient.PostAsync(URI, cont);
                        details = JObject.Parse(await mResponse.Content.ReadAsStringAsync());
                    }
                    catch (OperationCanceledException canceledException)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Időtúllépési hiba. A szervertől nem érkezett válasz.";
                        CrashRiport.SendRiportAsync(canceledException, " [ForgotPassword] - ForgotPassword Timeout. ");
                        return retVal;
                    }
                    catch (Exception exception)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        CrashRiport.SendRiportAsync(exception, " [ForgotPassword] ");
                        return retVal;
                    }

                    if(details == null)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        return retVal;
                    }

                    if(mResponse.IsSuccessStatusCode)
                    {
                        retVal.Success = true;
                        retVal.Message = details.ContainsKey("message") ? details["message"].ToString() : "Szervertől nem érkezett hibaüzenet";
                    }
                    else
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = details.ContainsKey("errors") ? details["errors"]["message"].ToString() : "Szervertől nem érkezett hibaüzenet";
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Posts a freshly built AppInfo to /init. As with AutoLoginRequest, success needs a 2xx
        /// status and a non-empty redirect, which callers can then open.
        /// </summary>
        public async System.Threading.Tasks.Task<LoginResult> SendInit()
        {
            AppInfo info = new AppInfo();
            LoginResult retVal = new LoginResult();
            HttpResponseMessage mResponse;
            using (HttpClient mWebClient = new HttpClient())
            {
                mWebClient.Timeout = mTimeOut;
                using (mResponse = new HttpResponseMessage())
                {
                    var URI = new Uri(APILink + "/init");

                    string json = JsonConvert.SerializeObject(info);
                    StringContent cont = new StringContent(json, Encoding.UTF8, "application/json");

                    JObject details;
                    try
                    {
                        mResponse = await mWebClient.PostAsync(URI, cont);
                        details = JObject.Parse(await mResponse.Content.ReadAsStringAsync());
                    }
                    catch (OperationCanceledException canceledException)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Időtúllépési hiba. A szervertől nem érkezett válasz.";
                        CrashRiport.SendRiportAsync(canceledException, " [SendInit] - SendInit Timeout. ");
                        return retVal;
                    }
                    catch (Exception exception)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        CrashRiport.SendRiportAsync(exception, " [SendInit] ");
                        return retVal;
                    }

                    if(details == null)
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = "Valamilyen hiba történt";
                        return retVal;
                    }

                    if(mResponse.IsSuccessStatusCode)
                    {
                        retVal.Success = true;
                        retVal.NewUrl = details.ContainsKey("redirect") ? details["redirect"].ToString() : string.Empty;
                        if(retVal.NewUrl == string.Empty)
                            retVal.Success = false;
                    }
                    else
                    {
                        retVal.Success = false;
                        retVal.ErrorMessage = details.ContainsKey("errors") ? details["errors"]["message"].ToString() : "Szervertől nem érkezett hibaüzenet";
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Waits up to 100 seconds (10 × mTimeOut). Returns the server's success flag. For example,
        /// {"success":true} gives the text "True", which Boolean.Parse accepts. A missing field, a
        /// non-boolean value or any other exception gives false, and nothing is sent to
        /// CrashRiport.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SendCrashRiport(CrashWrapper crash)
        {
            bool retVal = false;
            HttpResponseMessage mResponse;
            using (HttpClient mWebClient = new HttpClient())
            {
                mWebClient.Timeout = mTimeOut*10;
                using (mResponse = new HttpResponseMessage())
                {
                    var URI = new Uri(APILink + "/sendCrashReport");

                    string json = JsonConvert.SerializeObject(crash);
                    StringContent cont = new StringContent(json, Encoding.UTF8, "application/json");

                    try
                    {
                        mResponse = await mWebClient.PostAsync(URI, cont);
                        string responseString = await mResponse.Content.ReadAsStringAsync();
                        JObject details = JObject.Parse(responseString);
                        retVal = Boolean.Parse(details["success"].ToString());
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return retVal;
        }
        #endregion ForgotPassword

        #region IDisposable implementation
        /// <summary>
        /// This only drops the shared instance. Each request method disposes its own HttpClient and
        /// response through its using blocks.
        /// </summary>
        public void Dispose()
        {
            // The next Instance read builds a new APIMgr. Code still holding the old reference
            // keeps using it.
            mAPIMgr = null;
        }
        #endregion IDisposable implementation
    }

    /// <summary>
    /// The base result for the request methods. Success starts false, so a failure path that never
    /// sets it still reports failure. ErrorMessage and NewUrl stay null unless a method fills them.
    /// </summary>
    public class LoginResult
    {
        public bool Success { get; set; } = false;
        public string ErrorMessage { get; set; }
        public string NewUrl { get; set; }
    }

    public class RegisterResult : LoginResult
    {

    }

    public class SentEmailResult : LoginResult
    {

    }

    public class PaymentSentResult : LoginResult
    {
        /// <summary>
        /// Holds the raw response body text set by ApplePaymentComplet.
        /// </summary>
        public string details { get; set; }

    }

    public class ForgotEmailResult : LoginResult
    {
        /// <summary>
        /// Filled only on the success path of ForgotPassword, apart from ErrorMessage.
        /// </summary>
        public string Message { get; set; } = string.Empty;
    }

    /// <summary>
    /// Serialized as is for /szo_gyik, so its property names are the JSON keys the server receives.
    /// </summary>
    public class CustomerEmail
    {
        public string email { get; set; }
        public string jelentesoka { get; set; }
        public string targy { get; set; }
        public string szoveg { get; set; }
    }

    /// <summary>
    /// These parameter types default every field to an empty string, so unset fields are sent as ""
    /// rather than null. Their property names are the JSON keys.
    /// </summary>
    public class LoginParams
    {
        public string email { get; set; } = string.Empty;
        public string password { get; set; } = string.Empty;
        public string pushToken { get; set; } = string.Empty;
        
    }
    public class LoginFacebookParams
    {
        public string fbToken { get; set; } = string.Empty;
        public string pushToken { get; set; } = string.Empty;
        
    }
    public class LoginGoogleParams
    {
        public string googleToken { get; set; }= string.Empty;
        public string pushToken { get; set; } = string.Empty;
        
    }
    public class LoginAppleParams
    {
        public string appleAuthorizationCode { get; set; } = string.Empty;
        public string pushToken { get; set; } = string.Empty;
    }

    /// <summary>
    /// The body ApplePaymentComplet posts to /newAppleIap.
    /// </summary>
    public class ApplePaymantParams
    {
        public string receiptData { get; set; } = string.Empty;
        public string productId { get; set; } = string.Empty;
    }

    public class RegistrationGenderAndOrientation
    {
        public string sex { get; set; } = string.Empty;
        public string lookingFor { get; set; } = string.Empty;
    }

    /// <summary>
    /// Built by step 2 of RegistrationRequest.
    /// </summary>
    public class RegistrationParamsStep2
    {
        //email/google/facebook/apple
        public string type { get; set; } = string.Empty;
        public string token { get; set; } = string.Empty;
        public string pushToken { get; set; } = string.Empty;
        public string referrerUrl { get; set; } = string.Empty;
    }

    /// <summary>
    /// The body ForgotPassword posts to /forgotPassword.
    /// </summary>
    public class ForgotPasswordParams
    {
        public string email { get; set; } = string.Empty;
    }
}
