// Stands in for android.app: Activity, Application, Service, notifications and channels, PendingIntent, and the manifest attributes.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal void cf_create(Bundle b) => OnCreate(b);
        internal void cf_result(int ai_request, Result ae_result, Intent data) => OnActivityResult(ai_request, ae_result, data);

        public void StartActivityForResult(Intent intent, int requestCode) => Phone.cf_start(this, intent, requestCode);
        public void RunOnUiThread(Action action) => Phone.Post(action);

        /// <summary>The permission dialog: a person allows what the manifest declares; the answer comes back on the main thread.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var lm_declared = Phone.Manifest.Elements("uses-permission").Select(e => (string)e.Attribute(Phone.A + "name")).ToList();
            string[] lm_ask = permissions.Where(p => !Phone.Granted.Contains(p) && lm_declared.Contains(p)).ToArray();
            if (lm_ask.Length > 0) Phone.Started.Add("REQUEST_PERMISSIONS " + string.Join(",", lm_ask) + " (allowed)");
            Phone.Granted.UnionWith(lm_ask);
            Permission[] lm_result = permissions.Select(p => Phone.Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray();
            Phone.Post(() => OnRequestPermissionsResult(requestCode, permissions, lm_result));
        }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : Context { }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel : Java.Lang.Object
    {
        internal readonly string is_id;
        /// <summary>
        /// The name and importance are dropped in this stub; Android keeps them and shows the name
        /// in the app's notification settings.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { is_id = id; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) => Phone.Channels.Add(channel.is_id);
    }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000 }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;
        /// <summary>
        /// In this stub, requestCode and flags are ignored and each call gives a new object.
        /// Android may hand back an existing PendingIntent that matches the same intent and request
        /// code.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    /// <summary>A shown notification: Title, Text and the PendingIntent a tap sends.</summary>
    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        internal string ChannelId;
        internal bool AutoCancel;
        internal int Id, Icon, Color;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public int Priority { get; set; }
    }
}
