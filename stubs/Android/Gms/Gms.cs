// Stands in for Google Play Services: availability (from the phone), its Task and the await support of Android.Gms.Extensions.
using System.Runtime.CompilerServices;
using Android.StandIn;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0, ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Gives only Success or ServiceMissing; Google Play Services can also report other codes.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => Phone.PlayServices ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
    }
}

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        internal System.Threading.Tasks.Task<Java.Lang.Object> io_task;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.io_task.GetAwaiter();
    }
}
