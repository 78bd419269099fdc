/*
 * Request body that pairs the stored auto-login hash, read when it is serialized, with the push
 * token taken at construction.
 */
using Elrivan.Extension;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace Elrivan.WebAPI
{
    public class AutoLoginHash
    {
        public string autoLoginHash => APIMgr.AutoLoginHash;
        public string pushToken { get; set; } = Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Token;
    }
}
