// Stands in for the phone's system side: its settings, storage, installed apps, notification shade, push service and the app's installed package (manifest, resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
    public static class Phone
    {
        public static string Idiom = "Phone";        // "Phone" or "Tablet"
        public static int SdkInt = 34;               // Build.VERSION.SdkInt
        public static bool Night;                    // Configuration.UiMode night flag
        public static bool PlayServices = true;      // GoogleApiAvailability answers Success or not
        public static bool PickerCancels;            // the person cancels the document picker instead of saving
        public static string Storage;                // the phone's storage folder (HOME: Personal, MyDocuments; the document picker's Download/)
        public static string AppDir = AppContext.BaseDirectory; // where the head's AndroidManifest.xml, Resources/, Assets/ are
        public static Action<Action> Post = a => a(); // runs on the main thread
        public static int Busy;                       // background work in progress (web fetches)
        public static readonly List<string> Started = new List<string>();
        public static readonly List<Notification> Notifications = new List<Notification>();
        public static Activity CurrentActivity { get; private set; }

        internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static string Token;
        internal static readonly HashSet<string> Channels = new HashSet<string>(), Granted = new HashSet<string>();
        static XElement io_manifest;
        static List<Type> im_types;
        static Dictionary<string, string> im_values;
        static Dictionary<int, string> im_ids;
        static ContentProvider io_provider;

        // the other apps on the phone: package, action, the data scheme or type they take
        static readonly string[][] im_apps = {
            new[] { "com.android.email", "SENDTO", "mailto:" }, new[] { "com.android.email", "VIEW", "mailto:" },
            new[] { "com.android.dialer", "VIEW", "tel:" }, new[] { "com.android.messaging", "VIEW", "sms:" },
            new[] { "com.android.chrome", "VIEW", "http:" }, new[] { "com.android.chrome", "VIEW", "https:" },
            new[] { "com.google.android.apps.maps", "VIEW", "geo:" }, new[] { "com.android.pdfviewer", "VIEW", "application/pdf" },
            new[] { "com.android.documentsui", "CREATE_DOCUMENT", "*/*" }, new[] { "com.android.documentsui", "GET_CONTENT", "*/*" },
            new[] { "android", "CHOOSER", "" } };

        /// <summary>Creates the app's activity for intent (its class, or the manifest's launcher activity), sets Intent and calls OnCreate.</summary>
        public static void Launch(Intent intent)
        {
            Type lt_activity = cf_own_activity(intent) ?? throw new ActivityNotFoundException("No app activity for " + intent.cf_line());
            // the app's files folder (Personal: HOME/Documents here) exists from install on
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            Post(() =>
            {
                var lo_activity = (Activity)Activator.CreateInstance(lt_activity, true);
                lo_activity.Intent = intent;
                CurrentActivity = lo_activity;
                lo_activity.cf_create(null);
            });
        }

        /// <summary>A push message from the service reaches the app's FirebaseMessagingService.</summary>
        public static void DeliverMessage(string title, string body, IDictionary<string, string> data)
        {
            var lo_message = new Firebase.Messaging.RemoteMessage(title, body, new Dictionary<string, string>(data));
            Post(() => cf_messaging_service().OnMessageReceived(lo_message));
        }

        /// <summary>Firebase makes a new token (GetToken returns it from now on) and tells the app's service.</summary>
        public static void NewToken()
        {
            string ls_token = cf_new_token();
            Post(() => cf_messaging_service().OnNewToken(ls_token));
        }

        /// <summary>A tap on the notification: it is cleared (auto-cancel) and its PendingIntent starts the app's activity.</summary>
        public static void OpenNotification(Notification n) => Post(() =>
        {
            if (n.AutoCancel) Notifications.Remove(n);
            Launch(n.ContentIntent.Intent);
        });

        /// <summary>The app's push token: kept in the phone's storage, as Firebase keeps it in the app's data, until a new one is made.</summary>
        internal static string cf_token()
        {
            string ls_file = Storage == null ? null : Path.Combine(Storage, ".fcm-token");
            if (Token == null && ls_file != null && File.Exists(ls_file)) Token = File.ReadAllText(ls_file);
            return Token ?? cf_new_token();
        }

        internal static string cf_new_token()
        {
            Token = "fcm-" + Guid.NewGuid().ToString("N");
            if (Storage != null) File.WriteAllText(Path.Combine(Storage, ".fcm-token"), Token);
            return Token;
        }

        static Firebase.Messaging.FirebaseMessagingService cf_messaging_service()
            => (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(AppTypes().First(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract), true);

        // ---- the installed package

        internal static XElement Manifest => io_manifest ??= XDocument.Load(Path.Combine(AppDir, "AndroidManifest.xml")).Root;
        internal static string PackageName => (string)Manifest.Attribute("package");

        /// <summary>The types of the app's assemblies (those built against this stand-in), loading them from AppDir if needed.</summary>
        internal static List<Type> AppTypes()
        {
            if (im_types != null) return im_types;
            string ls_me = typeof(Phone).Assembly.GetName().Name;
            var lm_asm = AppDomain.CurrentDomain.GetAssemblies().ToList();
            foreach (string f in Directory.GetFiles(AppDir, "*.dll"))
                if (!lm_asm.Any(a => a.GetName().Name == Path.GetFileNameWithoutExtension(f)))
                    try { lm_asm.Add(Assembly.LoadFrom(f)); } catch (Exception) { }
            return im_types = lm_asm.Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(n => n.Name == ls_me))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } }).ToList();
        }

        /// <summary>The app's activity an intent is for: its class; the launcher activity for MAIN; an activity whose intent filter takes the action.</summary>
        internal static Type cf_own_activity(Intent intent)
        {
            if (intent.it_component != null) return intent.it_component;
            string ls_name = null;
            if (intent.Action == Intent.ActionMain)
                ls_name = (string)Manifest.Descendants("activity").FirstOrDefault(a => a.Descendants("action").Any(x => (string)x.Attribute(A + "name") == Intent.ActionMain)
                    && a.Descendants("category").Any(x => (string)x.Attribute(A + "name") == Intent.CategoryLauncher))?.Attribute(A + "name");
            return AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && (ls_name != null
                ? (t.GetCustomAttribute<ActivityAttribute>()?.Name ?? t.FullName) == ls_name
                : t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action) && (f.Categories ?? new string[0]).Contains("android.intent.category.DEFAULT"))));
        }

        /// <summary>The packages (the app's own first) with an activity for intent.</summary>
        internal static List<string> cf_resolve(Intent intent)
        {
            var lm = new List<string>();
            if (cf_own_activity(intent) != null) lm.Add(PackageName);
            string ls_action = intent.Action?.Replace("android.intent.action.", "");
            foreach (string[] app in im_apps)
                if (app[1] == ls_action && (intent.Package == null || intent.Package == app[0])
                    && (app[2] == "" || app[2] == "*/*" || (app[2].EndsWith(":") ? intent.Data?.Scheme + ":" == app[2] : intent.Type == app[2])))
                    lm.Add(app[0]);
            return lm;
        }

        /// <summary>startActivity: the app's own activity is launched, another app's is noted in Started (the document picker answers).</summary>
        internal static void cf_start(Context from, Intent intent, int ai_request)
        {
            List<string> lm = cf_resolve(intent);
            if (lm.Count == 0) throw new ActivityNotFoundException("No Activity found to handle " + intent.cf_line());
            if (lm[0] == PackageName) { Launch(intent); return; }
            string ls_line = intent.cf_line();
            if (intent.Action == Intent.ActionCreateDocument && from is Activity lo_activity)
            {
                if (PickerCancels)
                {
                    Started.Add(ls_line + " -> cancelled");
                    Post(() => lo_activity.cf_result(ai_request, Result.Canceled, null));
                    return;
                }
                // the picker saves into Download/ under the suggested title, as a person choosing "Save" would
                string ls_dir = Path.Combine(Storage, "Download"), ls_name = intent.GetStringExtra(Intent.ExtraTitle) ?? "document";
                Directory.CreateDirectory(ls_dir);
                for (int i = 1; File.Exists(Path.Combine(ls_dir, ls_name)); i++)
                    ls_name = Path.GetFileNameWithoutExtension(intent.GetStringExtra(Intent.ExtraTitle)) + $" ({i})" + Path.GetExtension(intent.GetStringExtra(Intent.ExtraTitle));
                File.Create(Path.Combine(ls_dir, ls_name)).Dispose();
                Started.Add(ls_line + " -> Download/" + ls_name);
                var lo_data = new Intent();
                lo_data.SetData(Net.Uri.Parse("content://" + DocumentsAuthority + "/document/primary%3A" + Uri.EscapeDataString("Download/" + ls_name)));
                Post(() => lo_activity.cf_result(ai_request, Result.Ok, lo_data));
                return;
            }
            if (intent.Data?.Scheme == "content") ls_line += cf_read_content(intent);
            Started.Add(ls_line);
        }

        internal const string DocumentsAuthority = "com.android.externalstorage.documents";

        /// <summary>The file of a document the picker made (content://com.android.externalstorage.documents/document/primary:PATH).</summary>
        internal static string cf_document_file(Net.Uri uri)
        {
            string ls_path = Uri.UnescapeDataString(uri.EncodedPath ?? "");
            if (uri.Authority != DocumentsAuthority || !ls_path.StartsWith("/document/primary:")) throw new FileNotFoundException("No content provider: " + uri);
            return Path.Combine(Storage, ls_path.Substring("/document/primary:".Length));
        }

        /// <summary>The other app reads the content it was given: the app's own ContentProvider opens it.</summary>
        static string cf_read_content(Intent intent)
        {
            Net.Uri uri = intent.Data;
            Type lt = AppTypes().FirstOrDefault(t => t.GetCustomAttribute<ContentProviderAttribute>()?.Authorities.Contains(uri.Authority) == true);
            if (lt == null) return " (not opened: no provider)";
            // a provider that is not exported serves another app only the address the intent grants it
            if (!lt.GetCustomAttribute<ContentProviderAttribute>().Exported && !intent.ie_flags.HasFlag(ActivityFlags.GrantReadUriPermission)) return " (not opened: no permission)";
            if (io_provider?.GetType() != lt)
            {
                io_provider = (ContentProvider)Activator.CreateInstance(lt, true);
                io_provider.OnCreate();
            }
            Android.OS.ParcelFileDescriptor lo_fd = io_provider.OpenFile(uri, "r");
            if (lo_fd == null) return " (not opened)";
            using (Stream s = lo_fd.io_stream) return $" (opened, {s.Length} bytes)";
        }

        // ---- resources

        /// <summary>A value of the shipped Resources/values: "string/NAME", "color/NAME", "style/NAME/ITEM"; "@type/name" references followed.</summary>
        internal static string Value(string key)
        {
            if (im_values == null)
            {
                im_values = new Dictionary<string, string>();
                foreach (string f in Directory.GetFiles(Path.Combine(AppDir, "Resources", "values"), "*.xml"))
                    foreach (XElement e in XDocument.Load(f).Root.Elements())
                        if (e.Name == "style")
                            foreach (XElement i in e.Elements("item")) im_values["style/" + e.Attribute("name").Value + "/" + i.Attribute("name").Value] = i.Value.Trim();
                        else im_values[e.Name.LocalName + "/" + e.Attribute("name").Value] = e.Value.Trim();
            }
            string ls = im_values.TryGetValue(key, out string v) ? v : null;
            return ls != null && ls.StartsWith("@") ? Value(ls.Substring(1)) : ls;
        }

        /// <summary>The app's resource ids ("type/name"), from its Resource class (as aapt numbered them).</summary>
        static Dictionary<int, string> Ids
        {
            get
            {
                if (im_ids != null) return im_ids;
                im_ids = new Dictionary<int, string>();
                foreach (Type t in AppTypes().Where(t => t.Name == "Resource" && t.DeclaringType == null))
                    foreach (Type n in t.GetNestedTypes())
                        foreach (FieldInfo f in n.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                            im_ids[(int)f.GetValue(null)] = n.Name.ToLowerInvariant() + "/" + f.Name;
                return im_ids;
            }
        }

        internal static string ResourceKey(int id) => Ids.TryGetValue(id, out string k) ? k : throw new InvalidOperationException($"Resource ID #0x{id:x} not found");
        internal static int ResourceId(string key) => Ids.FirstOrDefault(k => k.Value == key).Key;
    }
}
