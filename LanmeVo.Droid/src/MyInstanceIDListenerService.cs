/*
 * When the instance ID token is refreshed, starts RegistrationIntentService, which fetches a new
 * registration token and sends it to the app server.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Iid;
using Android.OS;
using Android.Util;

namespace LanmeVo.Droid
{
    /// <summary>
    /// Instance ID service to receive a token refresh
    /// </summary>
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
    public class MyInstanceIDListenerService : InstanceIDListenerService
    {
        public override void OnTokenRefresh()
        {
            var intent = new Intent(this, typeof(RegistrationIntentService));
            // The intent carries no extras; the service obtains the token itself.
            StartService(intent);
        }

    }
}
