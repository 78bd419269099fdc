/*
 * Subscribes to incoming push notifications when created and reports whether an external push has
 * been stored in LastExternalPush.
 */
using Plugin.FirebasePushNotification;

namespace Elrivan.WebAPI
{
    public class PushMessageMgr
    {
        public FirebasePushNotificationResponseEventArgs LastExternalPush { get; set; } = null;

        public PushMessageMgr()
        {
            CrossFirebasePushNotification.Current.OnNotificationReceived += OnPushNotificationReceived;
        }

        /// <summary>
        /// The notification isn't used, so LastExternalPush changes only when it is set from
        /// outside.
        /// </summary>
        void OnPushNotificationReceived(object source, FirebasePushNotificationDataEventArgs e)
        {
        }

        public bool HaveMassege {
            get
            {
                if (LastExternalPush != null)
                    return true;
                return false;
            }
        }
    }
}
