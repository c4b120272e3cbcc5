/*
 * Handles Firebase instance ID refresh events by sending the new token to the app server. It waits
 * for a global app object, then inserts a device record when no device id is stored, or updates
 * the stored one with an insert as fallback. The parsed device id is returned, or -1 on error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;

using Firebase.Iid;
using Xamarin.Forms;
using LanmeVo.Droid;

namespace LanmeVo.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseIIDService : FirebaseInstanceIdService
    {
        public override async void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug("Token *******************", "Refreshed token: " + refreshedToken);

            await (SendRegistrationToAppServer(refreshedToken));
        }

        public async Task<int> SendRegistrationToAppServer(string token)
        {
            EnewsData ed = new EnewsData();

            string error, ws_ok;

            Int32 iToken;

            Dictionary<string, string> res;

            // Polls every 100 ms with no timeout, so registration waits until cl_globals.cp_app is
            // set.
            while (cl_globals.cp_app == null)
            {
                await Task.Delay(100);
            }

            if (cl_globals.cp_push_device_id <= 0)
            {
                Log.Debug("Token *******************", "Insert New Token: " + token);
                var t = await ed.cf_ins_device(token, "G");            
                res = t;
            }
            else
            {
                Log.Debug("Token *******************", "Update New Token: " + token);
                var t = await ed.cf_set_device(cl_globals.cp_push_device_id, token, "G");
                res = t;

                res.TryGetValue("error", out error);
                res.TryGetValue("ws_ok", out ws_ok);
                // An update that reports an error while ws_ok is "Y" is retried as a fresh insert.
                if ((error != "") && (ws_ok == "Y"))
                {
                    t = await ed.cf_ins_device(token, "G");
                    res = t;
                }
            }

            res.TryGetValue("did", out string did);
            res.TryGetValue("error", out error);

            // A missing or non-numeric did leaves iToken at 0, which neither flags an error nor
            // marks push as initialised.
            Int32.TryParse(did, out iToken);

            // A missing error key leaves error null, which also counts as an error here.
            if (error != "")
            {
                iToken = -1;
            }
            else if (iToken > 0)
            {
                cl_push_droid pp = new cl_push_droid();
                pp.cf_set_push_initialised(true);
            }
            return iToken;
        }
    }
}
