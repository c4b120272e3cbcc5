// Stands in for small Android pieces: Log, the binding attributes of Android.Runtime, DocumentsContract, ICursor, Manifest.Permission and android.R.attr.
using System;

namespace Android.Util
{
    public static class Log
    {
        /// <summary>Writes to the phone's log (stderr here).</summary>
        public static int Debug(string tag, string msg) { Console.Error.WriteLine("D/" + tag + ": " + msg); return 0; }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>Renumbers library resource ids for the app; the app uses no resource library, so nothing changes.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Provider
{
    public static class DocumentsContract
    {
        public const string ExtraInitialUri = "android.provider.extra.INITIAL_URI";
    }
}

namespace Android.Database
{
    public interface ICursor { }
}

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS", ReadMediaImages = "android.permission.READ_MEDIA_IMAGES",
                ReadMediaVideo = "android.permission.READ_MEDIA_VIDEO";
        }
    }

    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int ColorPrimary = 16843827, ColorAccent = 16843829, ColorSecondary = 16844080;
        }
    }
}
