// Stands in for the AndroidX libraries the head uses: AppCompatActivity, ContextCompat.GetColor, NotificationCompat.Builder and NotificationManagerCompat.
using Android.App;
using Android.Content;
using Android.StandIn;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>The colour resource's ARGB value, from the shipped colors.xml.</summary>
        public static int GetColor(Context context, int id) => Android.Graphics.Color.ParseColor(Phone.Value(Phone.ResourceKey(id))).ToArgb();
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification io = new Notification();
            public Builder(Context context, string channelId) { io.ChannelId = channelId; }

            public Builder SetSmallIcon(int icon) { io.Icon = icon; return this; }
            public Builder SetContentTitle(string title) { io.Title = title; return this; }
            public Builder SetContentText(string text) { io.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { io.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { io.ContentIntent = intent; return this; }
            public Builder SetColor(int argb) { io.Color = argb; return this; }
            public Notification Build() => io;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>Shows the notification (replacing one with the same id), as Android does: not without its channel (API 26+) or the notification permission (API 33+).</summary>
        public void Notify(int id, Notification notification)
        {
            if (Phone.SdkInt >= 26 && !Phone.Channels.Contains(notification.ChannelId)) return;
            if (Phone.SdkInt >= 33 && !Phone.Granted.Contains(Android.Manifest.Permission.PostNotifications)) return;
            notification.Id = id;
            Phone.Notifications.RemoveAll(n => n.Id == id);
            Phone.Notifications.Add(notification);
        }
    }
}
