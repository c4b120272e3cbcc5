// Stands in for Firebase Cloud Messaging: the token (made by the phone) and the service base that messages and new tokens reach.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.StandIn;

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>The device's token (made on first use); fails without Play Services.</summary>
        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task
        {
            io_task = Phone.PlayServices ? Task.FromResult(new Java.Lang.Object(Phone.cf_token()))
                : Task.FromException<Java.Lang.Object>(new Java.IO.IOException("SERVICE_NOT_AVAILABLE"))
        };
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification io_notification;
        internal RemoteMessage(string title, string body, IDictionary<string, string> data)
        {
            io_notification = title == null && body == null ? null : new Notification { Title = title, Body = body };
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => io_notification;

        public class Notification : Java.Lang.Object
        {
            public string Title { get; internal set; }
            public string Body { get; internal set; }
        }
    }
}
