/*
 * Turns incoming GCM messages into system notifications. OnMessageReceived reads the title and
 * body from the message's nested "notification" bundle and hands them, with the full data bundle,
 * to SendNotification. SendNotification builds a MainActivity intent carrying the cc, eid and abid
 * values, wraps it in a task-stack pending intent and posts the notification. The static counter
 * ii_push_id, shared across calls, supplies each pending intent's request code.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.OS;
using Android.Support.V4.Content;
using Android.Util;
using Android.Provider;

using Android.InputMethodServices;
using Org.Json;


namespace LanmeVo.Droid
{
    [Service(Enabled = true)]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyGcmListenerService : GcmListenerService
    {
        // Request code for the next pending intent; it cycles through 0 to 100, then starts again
        // at 0.
        public static int ii_push_id = 0;
         
        public override void OnMessageReceived(string from, Bundle data)
        {
            Bundle ob_extras = data.GetBundle("notification");
            // Messages without a nested notification bundle are ignored, so data-only payloads
            // show nothing.
            if (ob_extras != null)
            {
                string title = ob_extras.GetString("title");
                string message = ob_extras.GetString("body");
                SendNotification(title, message, data);
                
            }
        }

        public void SendNotification(string title, string message, Bundle data)
        {
            int li_eid = 0;
            string eid = data.GetString("eid") ?? "0";
            string cc = data.GetString("cc") ?? "";
            string abrev = data.GetString("abid") ?? "";


            Intent intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("cc", cc);
            intent.PutExtra("eid", eid);
            intent.PutExtra("abid", abrev);
            // If eid is missing or not an integer, li_eid stays 0 and becomes the notification id.
            Int32.TryParse(eid, out li_eid);

            
            // Only an empty title falls back to the app's label; a null title, from a missing
            // "title" key, is passed on unchanged.
            if (title == "")
            {
                
                int li_appnameLabel = PackageManager.GetPackageInfo(PackageName, 0).ApplicationInfo.LabelRes;

                title = GetString(li_appnameLabel);
            }
            int ii_color = ContextCompat.GetColor(this, Resource.Color.colorPrimaryDark);

            var stackBuilder = TaskStackBuilder.Create(this);
            stackBuilder.AddNextIntent(intent);
            // Distinct request codes keep UpdateCurrent from overwriting the extras of earlier
            // notifications' pending intents until the counter wraps.
            var pendingIntent = stackBuilder.GetPendingIntent(MyGcmListenerService.ii_push_id, PendingIntentFlags.UpdateCurrent, data);
            Log.Debug("MyGcmListenerService", MyGcmListenerService.ii_push_id.ToString());
            MyGcmListenerService.ii_push_id = MyGcmListenerService.ii_push_id + 1;
            // Example: after code 100 is used the counter becomes 101, which this check resets to
            // 0.
            if (MyGcmListenerService.ii_push_id > 100)
            {
                MyGcmListenerService.ii_push_id = 0;
            }
            

            var notificationBuilder = new Notification.Builder(this)
                   .SetSmallIcon(Resource.Drawable.onlylogo)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetAutoCancel(true)
                .SetSound(Settings.System.DefaultNotificationUri)
                .SetExtras(data)
                .SetColor(ii_color)
                .SetContentIntent(pendingIntent);
            var notificationManager = (NotificationManager)GetSystemService(Service.NotificationService);
            // Notify replaces any shown notification with the same id, so messages sharing an eid,
            // or all lacking one, replace each other.
            notificationManager.Notify(li_eid, notificationBuilder.Build());
        }

    }
}
