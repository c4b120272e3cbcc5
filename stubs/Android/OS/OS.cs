// Stands in for android.os: Bundle, Build.VERSION (the phone's API level), ParcelFileDescriptor, PowerManager wake locks and Message.
using System;
using System.IO;
using Android.StandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { Lollipop = 21, O = 26, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.SdkInt;
        }
    }

    [Flags]
    public enum ParcelFileMode { ReadOnly = 0x10000000, ReadWrite = 0x30000000 }

    /// <summary>An open file handed from a ContentProvider to the app that reads it.</summary>
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal Stream io_stream;

        public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode)
            => new ParcelFileDescriptor { io_stream = new FileStream(file.is_path, FileMode.Open, mode == ParcelFileMode.ReadOnly ? FileAccess.Read : FileAccess.ReadWrite) };
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1 }

    public class PowerManager : Java.Lang.Object
    {
        public static PowerManager FromContext(Android.Content.Context context) => new PowerManager();
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public class WakeLock : Java.Lang.Object
        {
            int ii_held;
            public void Acquire() => ii_held++;
            public void Release() => ii_held--;
        }
    }

    /// <summary>A message to its target: SendToTarget hands it over (WebView's new-window transport).</summary>
    public class Message : Java.Lang.Object
    {
        internal Action ia_target;
        public Java.Lang.Object Obj { get; set; }
        public void SendToTarget() => ia_target?.Invoke();
    }
}
