// Stands in for android.content.pm: the PackageManager (this app's package info, which apps take an intent) and its enums.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The installed app's package, from its shipped AndroidManifest.xml.</summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Throws ArgumentException for another package, where Android throws
            // PackageManager.NameNotFoundException; flags are ignored.
            if (packageName != Phone.PackageName) throw new ArgumentException("Package not found: " + packageName);
            string ls_label = (string)Phone.Manifest.Element("application")?.Attribute(Phone.A + "label");
            return new PackageInfo
            {
                VersionName = (string)Phone.Manifest.Attribute(Phone.A + "versionName"),
                ApplicationInfo = new ApplicationInfo { LabelRes = ls_label != null && ls_label.StartsWith("@") ? Phone.ResourceId(ls_label.Substring(1)) : 0 }
            };
        }

        /// <summary>
        /// Each ResolveInfo is empty here, without the ActivityInfo Android fills in.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, int flags) => Phone.cf_resolve(intent).Select(p => new ResolveInfo()).ToList();
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
        public ApplicationInfo ApplicationInfo { get; internal set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public int LabelRes { get; internal set; }
    }

    public class ResolveInfo : Java.Lang.Object { }
}
