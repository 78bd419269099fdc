// Stand-in for the Plugin.FirebasePushNotification package: this phone's push token, and the
// notifications that the phone stand-in (stubs/Phone) opens.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data) => Data = data;

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationManager
    {
        /// <summary>This phone's push token; the phone sets it when it starts.</summary>
        public string Token { get; set; }

        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        /// <summary>The user opens a notification that holds this data.</summary>
        public void OpenNotification(IDictionary<string, object> data)
            => OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
    }

    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotificationManager Current { get; } = new FirebasePushNotificationManager();
    }
}
