/*
 * Fetches a GCM registration token on the intent service's worker thread and registers it with the
 * app server through EnewsData. OnHandleIntent obtains the token under a static lock, then blocks
 * on SendRegistrationToAppServer. That method inserts or updates the device record depending on
 * cl_globals.cp_push_device_id and returns the device id, or -1 on an error. A positive id with no
 * error marks push as initialised through cl_push_droid. Any exception is logged and ends the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.Gms.Iid;
using Android.OS;
using Android.Util;

namespace LanmeVo.Droid
{
    [Service(Exported = false)]
    public class RegistrationIntentService : IntentService
    {
        /// <summary>
        /// Static, so token requests across all instances of this service run one at a time.
        /// </summary>
        static object locker = new object();

      
        private string SENDER_ID = "YOUR_GCM_SENDER_ID";

        public RegistrationIntentService() : base("RegistrationIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                Log.Info("RegistrationIntentService", "Calling InstanceID.GetToken");
                lock (locker)
                {
                    var instanceID = InstanceID.GetInstance(this);
                    var token = instanceID.GetToken(SENDER_ID, GoogleCloudMessaging.InstanceIdScope, null);

                    Log.Info("RegistrationIntentService", "GCM Registration Token received");

                    // Waited for on this worker thread, so failures reach the surrounding try and
                    // OnHandleIntent returns only after the server has answered.
                    int i = SendRegistrationToAppServer(token).GetAwaiter().GetResult();
                }

            }
            catch (Exception e)
            {
                Log.Debug("RegistrationIntentService", "Failed to get a registration token."+e.Message);
                return;
            }
       
        }


        public async Task<int> SendRegistrationToAppServer(string token)
        {
            EnewsData ed = new EnewsData();
            int li_retval=0;
            string ls_did, ls_errm, ls_ok;
            Dictionary<String, String> dict = new Dictionary<string, string>();

            string device_id = cl_globals.cp_device_id;
            // Skips the server when the token equals the stored cp_device_id and a positive device
            // id is already known; that id is returned with no error.
            if (token.Equals(cl_globals.cp_device_id) && cl_globals.cp_push_device_id > 0)
            {
                li_retval = cl_globals.cp_push_device_id;
                ls_errm = "";
            }
            else
            {
                if (cl_globals.cp_push_device_id <= 0)
                {
                    dict = await ed.cf_ins_device(token, "G");
                }
                else
                {
                    dict = await ed.cf_set_device(cl_globals.cp_push_device_id, token, "G");
                    dict.TryGetValue("error", out ls_errm);
                    dict.TryGetValue("ws_ok", out ls_ok);
                    // When the update reports a non-empty error while ws_ok is "Y", the device is
                    // inserted anew instead.
                    if (ls_errm != "" && ls_ok == "Y")
                    {
                        dict = await ed.cf_ins_device(token, "G");
                    }
                }

                dict.TryGetValue("did", out ls_did);
                dict.TryGetValue("error", out ls_errm);
                // A missing or non-numeric did leaves li_retval at 0.
                Int32.TryParse(ls_did, out li_retval);

            }
            // Any error value other than the empty string, including null when the key is absent,
            // yields -1; for example, did 42 with an error returns -1.
            if (ls_errm != "")
            {
                li_retval = -1;
            }
            else
            {
                if (li_retval > 0)
                {
                    cl_push_droid pd = new cl_push_droid();
                    pd.cf_set_push_initialised(true);
                }
            }
            return li_retval;

        }

        /// <summary>
        /// Subscribes the token to the "/topics/global" topic through GcmPubSub.
        /// </summary>
        private void Subscribe(string token)
        {
            var pubSub = GcmPubSub.GetInstance(this);
            pubSub.Subscribe(token, "/topics/global", null);
        }
    }
}
