/*
 * Receives the broadcast action named in its intent filter and briefly takes a partial wake lock
 * from the power manager, releasing it again before OnReceive returns.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace LanmeVo.Droid
{
	[Service]
	[BroadcastReceiver]
	[IntentFilter(new[] { "com.galdeto.MyBroadcastReceiver" }, Priority = (int)IntentFilterPriority.LowPriority)]
	class MyBroadcastReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{

			PowerManager pm = PowerManager.FromContext(context);
			PowerManager.WakeLock wakeLock = pm.NewWakeLock(WakeLockFlags.Partial, "GCM Broadcast Reciever Tag");
			//Acquire the lock
			wakeLock.Acquire();
			//Release the lock
			wakeLock.Release();
		}
	}
}
