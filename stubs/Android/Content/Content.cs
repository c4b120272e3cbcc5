// Stands in for android.content: Context, Intent, ContentProvider, ContentResolver, BroadcastReceiver and their attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.StandIn;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public Context ApplicationContext => Application.Context;
        public string PackageName => Phone.PackageName;
        public PackageManager PackageManager => new PackageManager();
        public Resources Resources => new Resources();
        public ContentResolver ContentResolver => new ContentResolver();

        public void StartActivity(Intent intent) => Phone.cf_start(this, intent, -1);
        /// <summary>
        /// Only the notification service exists in this stub, and every other name gives null,
        /// whereas Android returns the matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == NotificationService ? new NotificationManager() : null;
        public string GetString(int resId) => Phone.Value(Phone.ResourceKey(resId));

        /// <summary>The activity's theme (its [Activity] Theme, else the manifest's) answers for the attributes, by name.</summary>
        public TypedArray ObtainStyledAttributes(int[] attrs)
        {
            string ls_style = (GetType().GetCustomAttribute<ActivityAttribute>()?.Theme ?? (string)Phone.Manifest.Element("application")?.Attribute(Phone.A + "theme"))?.Substring(1);
            return new TypedArray(attrs.Select(a =>
            {
                string n = typeof(Android.Resource.Attribute).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == a)?.Name;
                n = n == null ? null : char.ToLowerInvariant(n[0]) + n.Substring(1);
                return n == null || ls_style == null ? null : Phone.Value(ls_style + "/" + n) ?? Phone.Value(ls_style + "/android:" + n);
            }).ToArray());
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, ClearTop = 0x4000000 }

    public enum IntentUriType { Scheme = 1 }

    public enum IntentFilterPriority { LowPriority = -1000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN", ActionView = "android.intent.action.VIEW", ActionSendto = "android.intent.action.SENDTO",
            ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT", ActionGetContent = "android.intent.action.GET_CONTENT", ActionChooser = "android.intent.action.CHOOSER",
            CategoryLauncher = "android.intent.category.LAUNCHER", CategoryOpenable = "android.intent.category.OPENABLE",
            ExtraSubject = "android.intent.extra.SUBJECT", ExtraText = "android.intent.extra.TEXT", ExtraHtmlText = "android.intent.extra.HTML_TEXT",
            ExtraTitle = "android.intent.extra.TITLE", ExtraMimeTypes = "android.intent.extra.MIME_TYPES", ExtraIntent = "android.intent.extra.INTENT",
            ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";

        internal Type it_component;
        internal readonly List<string> im_categories = new List<string>();
        internal readonly Dictionary<string, object> im_extras = new Dictionary<string, object>();
        internal ActivityFlags ie_flags;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { it_component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; private set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public string Package { get; private set; }

        public Intent PutExtra(string name, object value) { im_extras[name] = value; return this; }
        public object GetSerializableExtra(string name) => im_extras.TryGetValue(name, out object v) ? v : null;
        public string GetStringExtra(string name) => GetSerializableExtra(name) as string;
        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent AddCategory(string category) { im_categories.Add(category); return this; }
        public Intent AddFlags(ActivityFlags flags) { ie_flags |= flags; return this; }

        public ComponentName ResolveActivity(PackageManager pm)
        {
            string ls = Phone.cf_resolve(this).FirstOrDefault();
            // For another app this stub puts the package name in ClassName as well, whereas
            // Android gives the resolved activity's class name.
            return ls == null ? null : new ComponentName(ls, ls == Phone.PackageName ? Phone.cf_own_activity(this).FullName : ls);
        }

        /// <summary>intent:[//rest]#Intent;scheme=..;package=..;action=..;S.name=value;end</summary>
        public static Intent ParseUri(string uri, IntentUriType flags)
        {
            var lo = new Intent(ActionView);
            int li = uri.IndexOf("#Intent;");
            string ls_rest = (li >= 0 ? uri.Substring(0, li) : uri).Substring(uri.StartsWith("intent:") ? 7 : 0), ls_scheme = null;
            if (li >= 0 && !uri.Substring(li).Split(';').Contains("end")) throw new Java.Net.URISyntaxException("uri end not found: " + uri);
            foreach (string p in li >= 0 ? uri.Substring(li + 8).Split(';') : new string[0])
            {
                if (p == "end") break;
                int e = p.IndexOf('=');
                if (e < 0) continue;
                string k = p.Substring(0, e), v = Uri.UnescapeDataString(p.Substring(e + 1));
                // Only scheme, package, action, category and typed extras are read in this stub;
                // Android also applies keys such as component and launchFlags. Every typed extra
                // is kept here as a string, whereas Android turns i., B. and the other non-S
                // prefixes into their types.
                if (k == "scheme") ls_scheme = v;
                else if (k == "package") lo.Package = v;
                else if (k == "action") lo.Action = v;
                else if (k == "category") lo.AddCategory(v);
                else if (k.Length > 2 && k[1] == '.') lo.im_extras[k.Substring(2)] = v;
            }
            if (ls_rest != "") lo.Data = Android.Net.Uri.Parse(ls_scheme != null ? ls_scheme + ":" + ls_rest : ls_rest);
            return lo;
        }

        /// <summary>How the phone shows a started intent: ACTION data type EXTRA=value...</summary>
        internal string cf_line()
        {
            static string Str(object v) => v is string[] a ? string.Join(",", a) : v is Intent i ? "(" + i.cf_line() + ")" : v is Intent[] m ? "(" + string.Join(";", m.Select(x => x.cf_line())) + ")" : v?.ToString();
            var lm = new List<string> { Action?.Replace("android.intent.action.", "") ?? it_component?.Name, DataString, Type };
            lm.AddRange(im_extras.Where(e => Str(e.Value) is string s && s != "").Select(e => e.Key.Substring(e.Key.LastIndexOf('.') + 1) + "=" + Str(e.Value)));
            return string.Join(" ", lm.Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    public class ContentValues : Java.Lang.Object { }

    public abstract class ContentProvider : Java.Lang.Object
    {
        public abstract bool OnCreate();
        public virtual Android.OS.ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode) => throw new FileNotFoundException("No files supported by provider at " + uri);
        public abstract string GetType(Android.Net.Uri uri);
        public abstract Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
        public abstract Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values);
        public abstract int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs);
        public abstract int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs);
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>Writes a document the picker made (its file in the phone's storage), from the start.</summary>
        public Stream OpenOutputStream(Android.Net.Uri uri) => new FileStream(Phone.cf_document_file(uri), FileMode.Create, FileAccess.Write);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }
        public string[] Authorities { get; }
        public bool GrantUriPermissions { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }
}
