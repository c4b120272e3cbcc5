/*
 * Handles Firebase push messaging on Android. cl_push_droid holds the shared activity context that
 * the other platform classes use and checks Google Play services availability. It also tracks
 * whether push registration has completed, through a static flag plus
 * cl_globals.cp_push_device_id. FirebaseListenerService turns incoming messages into local
 * notifications that reopen MainActivity with the message data. It registers each new token with
 * the app server through EnewsData, inserting a device record when none exists and updating it
 * otherwise; a positive device id from the server marks push as initialised.
 */
using System;
using System.Collections.Generic;
using LanmeVo;
using LanmeVo.Droid;
using Xamarin.Forms;

using Android.App;
using Android.Gms.Common;
using Android.Content;
using Android.OS;
using Android.Util;
using System.Threading.Tasks;
using Android.Gms.Extensions;
using AndroidX.Core.App;
using Firebase.Messaging;

[assembly: Dependency(typeof(cl_push_droid))]

namespace LanmeVo.Droid {
    public class cl_push_droid:Icl_push {
        /// <summary>
        /// Static, so every instance and every class reading cp_context sees the same activity; it
        /// is null until assigned.
        /// </summary>
        private static Xamarin.Forms.Platform.Android.FormsAppCompatActivity ic_context;
        /// <summary>
        /// Static, so cf_set_push_initialised called on a fresh instance, as after registration, is
        /// seen by all instances.
        /// </summary>
        private static bool ib_push_initialised;

        public static Xamarin.Forms.Platform.Android.FormsAppCompatActivity cp_context {
            get { return ic_context; }
            set { ic_context = value; }
        }

        public bool cf_is_push_available()
        {
            // v6.230
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(cp_context);
            // Any result other than Success, including states the user could resolve by updating,
            // counts as unavailable.
            if(resultCode != ConnectionResult.Success) {
                return false;
            }
            return true;
        }

        public void cf_set_push_initialised(bool ab_push_initialised)
        {
            // v6.220
            cl_push_droid.ib_push_initialised = ab_push_initialised;
        }

        public bool cf_get_push_initialised()
        {
            // v6.230
            return (cl_push_droid.ib_push_initialised && cl_globals.cp_push_device_id > 0);
        }

        public bool cf_get_token_initialised()
        {
            // v6.230
            return (!cl_globals.cp_push_device_id.ToString().Equals(cl_globals.cp_device_id));
        }

        public async Task<int> cf_send_registration_to_appserver(string token) {
            // v6.220 ws_ins_device_push
            await Task.Delay(0);
            return 0;
        }

        public void cf_set_badge(int ai_badge)
        {
            // v6.220
        }

        public void cf_init(string as_token)
        {
            // v6.218
            _ = new FirebaseListenerService().SendRegistrationToAppServer(as_token);
        }
    }

    /// <summary>
    /// Not exported, so other apps cannot start it; it receives the MESSAGING_EVENT intents
    /// Firebase delivers.
    /// </summary>
    [Service(Exported =false), IntentFilter(new[] {"com.google.firebase.MESSAGING_EVENT" })]
    class FirebaseListenerService:FirebaseMessagingService {
        // Blocks overlapping registrations on the same instance only, since each service object
        // has its own flag.
        protected bool ib_in_registration;

        public override void OnMessageReceived(RemoteMessage message)
        {
            // v6.218
            base.OnMessageReceived(message);
            // Data-only messages have no notification part, so title and body are null; a missing
            // title is replaced by the app label in SendNotification.
            var title = message.GetNotification()?.Title;
            var body = message.GetNotification()?.Body;
            SendNotification(title, body, message.Data);
        }

        public override async void OnNewToken(string token)
        {
            base.OnNewToken(token);
            await SendRegistrationToAppServer(token);
        }

        void SendNotification(string title, string messageBody, IDictionary<string, string> data)
        {
            // v6.218
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings an existing MainActivity forward instead of stacking a new one, and
            // every data pair becomes a string extra it can read.
            intent.AddFlags(ActivityFlags.ClearTop);    // v6.247
            foreach (string key in data.Keys) {
                intent.PutExtra(key, data[key]);
            }

            // The Immutable flag is required for pending intents on API 31 and later.
            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.Immutable);

            var defaultColor = AndroidX.Core.Content.ContextCompat.GetColor(this, Resource.Color.colorAccent);

            if(string.IsNullOrWhiteSpace(title)) {
                var appNameStringId = PackageManager.GetPackageInfo(PackageName, 0).ApplicationInfo.LabelRes;
                title = GetString(appNameStringId);
            }


            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                // v6.218
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetContentTitle(title)
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .SetColor(defaultColor);

            var notificationManager = NotificationManagerCompat.From(this);
            // Because NOTIFICATION_ID is fixed, each new notification replaces the one already
            // shown.
            notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());

        }
        public async Task<int> SendRegistrationToAppServer(string token) {
            // v6.218
            EnewsData lco_enews_data = new EnewsData();
            // A second call while one is running returns the stored device id at once instead of
            // registering again.
            if(ib_in_registration) {
                return cl_globals.cp_push_device_id;
            }
            this.ib_in_registration = true;
            try {
                // Polls every 100 ms, with no time limit, until cl_globals.cp_app is set.
                while(cl_globals.cp_app == null) {
                    await Task.Delay(100);
                }

                Dictionary<string, string> ldict_result;
                string ls_did, ls_error, ls_ok;
                int li_did;

                if(token == "") {
                    token = (await FirebaseMessaging.Instance.GetToken()).ToString();
                }
                // A stored device id of 0 or less means a new device record is inserted with type
                // G; otherwise the existing record is updated with the new token.
                if(cl_globals.cp_push_device_id <= 0) {
                    Log.Debug("Token *******************", "Insert New Token: " + token);
                    ldict_result = await lco_enews_data.cf_ins_device(token, "G");
                } else {
                    Log.Debug("Token *******************", "Update New Token: " + token);
                    ldict_result = await lco_enews_data.cf_set_device(cl_globals.cp_push_device_id, token, "G");
                    ldict_result.TryGetValue("error", out ls_error);
                    ldict_result.TryGetValue("ws_ok", out ls_ok);
                    // When the update reports an error while ws_ok is Y, the record is inserted
                    // again, and that result replaces the update's.
                    if(ls_error != "" && ls_ok == "Y") {
                        ldict_result = await lco_enews_data.cf_ins_device(token, "G");
                    }
                }
                ldict_result.TryGetValue("did", out ls_did);
                ldict_result.TryGetValue("error", out ls_error);
                int.TryParse(ls_did, out li_did);
                // A missing error key leaves ls_error null, which also counts as an error, so
                // success needs an empty error and a did above 0. For example, error "" with did
                // "42" returns 42, while a missing did returns 0.
                if(ls_error != "") li_did = -1;
                else if(li_did > 0) {
                    // v6.232
                    cl_push_droid lco_push_droid = new cl_push_droid();
                    lco_push_droid.cf_set_push_initialised(true);
                }
                return li_did;
            } finally {
                // also after a failed call, so later registrations are not skipped
                ib_in_registration = false;
            }
        }
    }
}
