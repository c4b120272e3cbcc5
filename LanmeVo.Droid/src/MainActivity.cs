/*
 * Runs the Android side of a Xamarin.Forms app whose pages are web views. The activity copies
 * launch extras into globals, starts push registration, creates the notification channel and then
 * loads the shared App. A custom renderer sets up each WebViewEx's Android WebView and stores
 * static callbacks, so page starts, page finishes and downloads reach the Forms element. The
 * WebViewClient hands mail, phone, intent and non-web links to other handlers and sends PDF links
 * to a bundled pdf.js viewer; the chrome client handles popups, file choosing and permission
 * prompts. File choosing passes through static fields: the chrome client stores the callback and
 * starts a chooser, and the activity's OnActivityResult answers and clears it.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Content.PM;
using Android.Graphics;
using LanmeVo;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using Android.Util;
using Xamarin.Forms;
using Android.Widget;
using Android.Webkit;
using Android.Net;
using System.Security.Cryptography;
using System.IO;
using System.Net;
using System.Threading;

[assembly: ExportRenderer(typeof(WebViewEx), typeof(LanmeVo.Droid.WebViewExRenderer))]
namespace LanmeVo.Droid
{
    [Activity(Name = "com.galdeto.renmelin.MainActivity", Label = "@string/ApplicationName", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false,  Exported = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] { "MainActivity" })]
    [IntentFilter(new[] { "OPEN_MAIN_ACTIVITY" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class MainActivity : FormsAppCompatActivity
    {
        // Id given to the channel created below; on API 26 and later, notifications posted under
        // another id have no channel from this code.
        internal static readonly string CHANNEL_ID = "ENEWSCHANNEL";
        internal static readonly int NOTIFICATION_ID = 100;

        // Assigned elsewhere; OnActivityResult calls its DownloadPDF for request code 2, and the
        // null-conditional skips the call when nothing was assigned.
        public static cl_pdf_droid icl_pdf;
        protected override void OnCreate(Bundle bundle)
        {
            // Both layouts are assigned before base.OnCreate and LoadApplication, which build the
            // tab bar and toolbar from them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Init app settings
            var appID = this.ApplicationContext.PackageName;
            // The default theme applies unless the configuration's UiMode has the NightYes bit
            // set.
            var appTheme = cl_settings.AppTheme.AppTheme_Default;
            if (this.Resources.Configuration.UiMode.HasFlag(Android.Content.Res.UiMode.NightYes))
            {
                appTheme = cl_settings.AppTheme.AppTheme_Dark;
            }
            // Settings are initialised with the package name, the platform label and the chosen
            // theme before the App is constructed at the end of OnCreate.
            App.AppSettings.cf_init(appID, "Android", appTheme);

            // Check for push
            var param_cc = this.Intent.GetSerializableExtra("cc");
            // Extras are read under the keys "cc", "eid" and "abid"; each is null when the
            // launching intent lacks it.
            var param_eid = this.Intent.GetSerializableExtra("eid");
            var param_ab = this.Intent.GetSerializableExtra("abid");


            // Set globals
            if (param_cc != null && param_eid != null && param_ab != null)
            {
                // The globals are set only when all three extras are present, so if any is
                // missing, none of the three globals changes.
                var param_cc_val = param_cc.ToString();
                var param_eid_val = param_eid.ToString();
                var param_ab_val = param_ab.ToString();

                cl_globals.cp_pushed_cc = param_cc_val;
                cl_globals.cp_pushed_eid = param_eid_val;
                cl_globals.cp_pushed_ab = param_ab_val;
            }


            // Setup the Push notifications 
            var cl_push_droid = new cl_push_droid();
            // The URL client later reads cp_context to resolve and start activities for non-web
            // links, so it must be set before any page loads.
            cl_push_droid.cp_context = this;  // Set the current activity

            // if push is not available, register without a token
            if (cl_push_droid.cf_is_push_available() == false)
            {
                // The returned task is discarded and not awaited, so OnCreate continues at once
                // and this code never observes a failure of the task. The argument is "na" when
                // push is unavailable and an empty string otherwise.
                _ = new FirebaseListenerService().SendRegistrationToAppServer("na");

            }
            // if push is available, register with an empty value
            else
            {
                _ = new FirebaseListenerService().SendRegistrationToAppServer("");
            }

            CreateNotificationChannel();


            // Setup complete
            cl_push_droid.cf_set_push_initialised(true);

            // Essentials and Forms are initialised after base.OnCreate and before LoadApplication,
            // which needs both to build the shared App.
            base.OnCreate(bundle);

            // Other setup
            Xamarin.Essentials.Platform.Init(this, bundle);
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());

        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding the result lets Xamarin.Essentials complete any permission request it is
            // waiting on.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        void CreateNotificationChannel()
        {
            // Older Android versions have no NotificationChannel type, so the method returns
            // before building one.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            var channel = new NotificationChannel(CHANNEL_ID,
                                                  "FCM Notifications",
                                                  NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Request code 2 goes only to the PDF save; the return keeps it out of the
            // file-chooser handling below.
            if (requestCode == 2)
            {
                // a cancelled save answers with no data: nothing to download
                if (resultCode == Result.Ok)
                    icl_pdf?.DownloadPDF(data.Data);
                return;
            }

            // Other request codes, and chooser results that arrive with no stored callback, are
            // left to the base class.
            if (requestCode != WebViewExRenderer.INPUT_FILE_REQUEST_CODE || WebViewExRenderer.mFilePathCallback == null)
            {
                base.OnActivityResult(requestCode, resultCode, data);
                return;
            }

            // Results stay null when the chooser succeeds but returns nothing usable, and the page
            // then receives null.
            Android.Net.Uri[] results = null;
            // Check that the response is a good one
            if (resultCode == Result.Ok)
            {
                // With no data, the code falls back to mCameraPhotoPath if it is set.
                if (data == null || data.DataString == null)
                {
                    if (WebViewExRenderer.mCameraPhotoPath != null)
                    {
                        results = new Android.Net.Uri[] { Android.Net.Uri.Parse(WebViewExRenderer.mCameraPhotoPath) };
                    }
                }
                else
                {
                    string dataString = data.DataString;
                    if (dataString != null)
                    {
                        results = new Android.Net.Uri[] { Android.Net.Uri.Parse(dataString) };
                    }
                }
            }
            else
            {
                // A cancelled or failed chooser gives an empty array, so the page sees that no
                // files were chosen.
                results = new Android.Net.Uri[0];
            }

            // pass the url back to the view
            WebViewExRenderer.mFilePathCallback.OnReceiveValue(results);
            // Clearing the callback means the next OnShowFileChooser does not answer a callback
            // that has already received its value.
            WebViewExRenderer.mFilePathCallback = null;
        }
    }
    // Fix for file access in webview
    public class WebViewExRenderer : WebViewRenderer
    {
        /// <summary>
        /// OnActivityResult checks this value to recognise chooser results; it differs from the 2
        /// used for the PDF save.
        /// </summary>
        public static int INPUT_FILE_REQUEST_CODE = 1;
        public static int FILECHOOSER_RESULTCODE = 1;
        // Event for when the page is completely navigated
        public static Action<string> ia_OnDownloadStart;
        /// <summary>
        /// These static fields hold the handlers of the most recently attached element and are
        /// shared by every renderer and client, so with several web views the latest
        /// OnElementChanged wins.
        /// </summary>
        public static Action<string> io_navigated;
        public static Action<string> io_navigating;
        public static Activity ic_context;
        public static IValueCallback mFilePathCallback;
        public static string mCameraPhotoPath;

        public WebViewExRenderer(Android.Content.Context context) : base(context)
        {
            // ic_context is null when the context is not an Activity; the chrome client relies on
            // it to start the chooser and to run permission prompts.
            ic_context = context as Activity;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            WebViewEx webViewElement = Element as WebViewEx;
            // Both casts give null when the element is not a WebViewEx.
            WebViewEx webView = e.NewElement as WebViewEx;

            // If the new element exists
            if (e.NewElement != null)
            {
                // What version is the device?
                var OsVersion = Build.VERSION.SdkInt;

                // Enable JavaScript
                Control.Settings.JavaScriptEnabled = true;
                // allows accessing contents from any origin.
                Control.Settings.AllowUniversalAccessFromFileURLs = true;
                Control.Settings.SetSupportZoom(true);
                // support zooming, calls the onScale method when zooming
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.DisplayZoomControls = false;
                Control.Settings.DomStorageEnabled = true; // We need cookies for insite awards

                Control.Settings.DatabaseEnabled = true;

                // NoCache makes every load come from the network rather than from the WebView
                // cache.
                Control.Settings.CacheMode = CacheModes.NoCache;
                Control.Settings.DefaultFontSize = 10;
                // A TextZoom of 100 keeps page text at the page's own size, whatever the system
                // font scale is.
                Control.Settings.TextZoom = 100;

                // Multiple-window support is required for WebViewExChromeClient.OnCreateWindow to
                // be called.
                Control.Settings.SetSupportMultipleWindows(true);

                Control.Settings.AllowFileAccess = true;   // Allow access to files
                Control.Settings.AllowFileAccessFromFileURLs = true;
                Control.Settings.AllowUniversalAccessFromFileURLs = true;
                Control.Settings.AllowContentAccess = true;
                Control.Settings.MediaPlaybackRequiresUserGesture = false;


                CookieManager cookieManager = CookieManager.Instance;
                cookieManager.SetAcceptCookie(true);

                // The mixed-content setting and the third-party cookie call exist only from API 21
                // (Lollipop).
                if (OsVersion >= BuildVersionCodes.Lollipop)
                {
                    Control.Settings.MixedContentMode = MixedContentHandling.AlwaysAllow;
                    cookieManager.SetAcceptThirdPartyCookies(Control, true);
                }

                io_navigated = webView.Navigated;
                io_navigating = webView.Navigating;

                ia_OnDownloadStart = webView.OnDownloadStart;

                // The main view's client is not a popup, so it loads links into the view that
                // raised them.
                Control.SetWebViewClient(new WebViewExRendererClient(false, null));

                Control.SetDownloadListener(new WebViewExRendererDownloadListener());
                Control.SetWebChromeClient(new WebViewExChromeClient(ic_context));


                if (webViewElement.PDF == true)
                {
                    Control.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file={WebUtility.UrlEncode(webViewElement.Uri)}");
                }
                else
                {
                    Control.LoadUrl(webViewElement.Uri);
                }
            }

            if (webView != null)
            {
                // Gives the Forms element an async script call. The script runs on the main
                // thread, a pool thread waits for its callback, and the callback's string is
                // returned.
                webView.EvaluateJavascript = async (js) =>
                {
                    using ManualResetEvent reset = new ManualResetEvent(false);
                    // The empty string is returned when the script cannot be started.
                    string response = string.Empty;
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            Control.EvaluateJavascript(js, new JavascriptCallback((r) =>
                            {
                                response = r;
                                // response is assigned before Set, so the waiting task resumes
                                // with the script's result already stored.
                                reset.Set(); //unlock
                            }));
                        }
                        catch (Exception)
                        {
                            // no view, or the script could not run: the caller gets an empty answer
                            reset.Set();
                        }
                    });

                    // The wait runs on a pool thread because the main thread has to stay free to
                    // deliver the JavaScript callback; blocking it would deadlock.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        reset.WaitOne(); //lock until r
                    });

                    return response;
                };
            }
        }

        // A new Uri (e.g. an attachment image re-encrypted to show inline) is loaded in place
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // When the Uri property changes, the new address is loaded directly, without the
            // pdf.js wrapping that OnElementChanged applies.
            if (e.PropertyName == WebViewEx.UriProperty.PropertyName)
            {
                Control.LoadUrl(((WebViewEx)Element).Uri);
            }
        }
    }
    public class WebViewExRendererDownloadListener : Java.Lang.Object, IDownloadListener
    {
        public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
        {
            // Only the URL is forwarded; the MIME type, length and content disposition are
            // dropped.
            WebViewExRenderer.ia_OnDownloadStart?.Invoke(url);
        }
    }
    public class WebViewExRendererClient : WebViewClient
    {
        /// <summary>
        /// Popup clients load their links into iwv_parent instead of into the popup view.
        /// </summary>
        private bool ib_popup = false;
        private Android.Webkit.WebView iwv_parent;


        public WebViewExRendererClient(bool ab_popup, Android.Webkit.WebView awv_viewParent)
        {
            this.ib_popup = ab_popup;
            this.iwv_parent = awv_viewParent;
        }

        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
        {
            var url = request.Url.ToString();

            // Mail to links
            if (url.StartsWith("mailto:", StringComparison.CurrentCultureIgnoreCase))
            {
                url = url.ToLower().Replace("mailto:", "");
                Icl_actions input_actions = DependencyService.Get<Icl_actions>();
                input_actions.cf_action_email(url, "", "", true);
            }

            // phone or sms link
            else if (url.StartsWith("tel:", StringComparison.CurrentCultureIgnoreCase)
                || url.StartsWith("sms:", StringComparison.CurrentCultureIgnoreCase))
            {
                var input_actions = DependencyService.Get<Icl_actions>();
                // The full URL, scheme included, is passed to the phone action.
                input_actions.cf_action_phone(url, true);
            }

            else if (url.StartsWith("intent:", StringComparison.CurrentCultureIgnoreCase))
            {
                Intent intent;
                try
                {
                    intent = Intent.ParseUri(url, IntentUriType.Scheme);
                }
                catch (Java.Net.URISyntaxException)
                {
                    // When the intent URI cannot be parsed, false lets the WebView handle the URL
                    // itself.
                    return false;
                }

                if (intent != null)
                {
                    // Only the intent's browser_fallback_url is used and loaded in this view;
                    // without it the method returns false.
                    url = intent.GetStringExtra("browser_fallback_url");
                    if (url != null)
                    {
                        view.LoadUrl(url);
                        return true;
                    }
                    return false;
                }
            }
            else if (!URLUtil.IsNetworkUrl(url))
            {
                // Other non-network schemes are offered to other apps through ACTION_VIEW.
                // ResolveActivity is null when no installed app can handle the link, and an alert
                // is shown instead. In both cases the method returns true.
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(url));
                var packageManager = cl_push_droid.cp_context.PackageManager;

                if (intent.ResolveActivity(packageManager) != null)
                {
                    cl_push_droid.cp_context.StartActivity(intent);
                }
                else
                {
                    cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "No app could be found for this link.", "ok");
                }

                // return true to override url
            }

            //  Plain web link, use webview
            else
            {
                var is_pdf = (url.IndexOf("application/pdf", StringComparison.OrdinalIgnoreCase) >= 0);
                if (is_pdf == false)
                    is_pdf = (url.LastIndexOf(".pdf", StringComparison.CurrentCultureIgnoreCase) >= 0);

                if (is_pdf == true)
                {
                    url = $"file:///android_asset/pdfjs/web/viewer.html?file={WebUtility.UrlEncode(url)}";
                }

                // In a popup the link goes to the parent view, so the popup view itself never
                // shows the page.
                if (this.ib_popup == true)
                {
                    // popup window
                    this.iwv_parent.LoadUrl(url);
                }
                else
                {
                    view.LoadUrl(url);
                }
            }

            // Returning true covers every branch that reaches this point, so the WebView never
            // loads those URLs on its own.
            return true;
        }

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            WebViewExRenderer.io_navigating?.Invoke(url);
        }
        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            WebViewExRenderer.io_navigated?.Invoke(url);
        }
        public override void OnLoadResource(Android.Webkit.WebView view, string url)
        {
            base.OnLoadResource(view, url);
        }
        public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
        }
    }

    public class WebViewExChromeClient : WebChromeClient
    {
        private Activity mContext;

        public WebViewExChromeClient(Activity context)
        {
            this.mContext = context;
        }


        //This allows support for popup windows (as long as <code>settings.setSupportMultipleWindows(true)</code> is set).

        public override bool OnCreateWindow(Android.Webkit.WebView view, bool dialog, bool userGesture, Android.OS.Message resultMsg)
        {
            // The popup view uses the application context and is never added to a layout; its
            // client sends navigations on to the view that opened it.
            Android.Webkit.WebView newWebView = new Android.Webkit.WebView(Android.App.Application.Context);

            // resultMsg.Obj carries the transport; assigning the new view and sending the message
            // hands it back to the WebView that asked for the window.
            Android.Webkit.WebView.WebViewTransport transport = (Android.Webkit.WebView.WebViewTransport)resultMsg.Obj;
            // Setup the new window
            newWebView.SetWebViewClient(new WebViewExRendererClient(true, view));

            transport.WebView = newWebView;
            resultMsg.SendToTarget();
            return true;
        }

        //OnShowFileChooser
        public override bool OnShowFileChooser(
                Android.Webkit.WebView webView, IValueCallback filePathCallback,
                FileChooserParams fileChooserParams)
        {
            // A chooser request that is still pending is answered with null, so the page's earlier
            // request completes before the new callback is stored.
            if (WebViewExRenderer.mFilePathCallback != null)
            {
                WebViewExRenderer.mFilePathCallback.OnReceiveValue(null);
            }
            WebViewExRenderer.mFilePathCallback = filePathCallback;

            Intent contentSelectionIntent = new Intent(Intent.ActionGetContent);
            contentSelectionIntent.AddCategory(Intent.CategoryOpenable);
            contentSelectionIntent.SetType("*/*");
            contentSelectionIntent.PutExtra(Intent.ExtraMimeTypes, new String[] { "image/*", "application/pdf", "application/msword", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" });

            // The empty array adds no extra sources beside the content picker.
            Intent[] intentArray = new Intent[0];

            Intent chooserIntent = new Intent(Intent.ActionChooser);
            chooserIntent.PutExtra(Intent.ExtraIntent, contentSelectionIntent);
            chooserIntent.PutExtra(Intent.ExtraTitle, "Please select an attachment");
            chooserIntent.PutExtra(Intent.ExtraInitialIntents, intentArray);
            // The answer arrives in MainActivity.OnActivityResult under INPUT_FILE_REQUEST_CODE,
            // which delivers it to the stored callback.
            mContext.StartActivityForResult(
                chooserIntent, WebViewExRenderer.INPUT_FILE_REQUEST_CODE);

            // Returning true tells the WebView that the callback will be answered.
            return true;
        }



        public override void OnPermissionRequest(PermissionRequest request)
        {
            // the person decides whether the page's origin may use what it asks for
            mContext.RunOnUiThread(async () =>
            {
                // The prompt runs on the UI thread and lists every requested resource; the answer
                // grants all of them or denies the whole request.
                if (await cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, request.Origin + " asks to use " + string.Join(", ", request.GetResources()), "Allow", "Deny"))
                    request.Grant(request.GetResources());
                else
                    request.Deny();
            });
        }

        public override void OnPermissionRequestCanceled(PermissionRequest request)
        {
            base.OnPermissionRequestCanceled(request);
        }
    }

    /// <summary>
    /// The provider is not exported; GrantUriPermissions lets other apps open specific URIs only
    /// when an intent grants them.
    /// </summary>
    [ContentProvider(new string[] { "com.galdeto.renmelin" }, GrantUriPermissions = true, Enabled = true, Exported = false)]
    public class PDFProvider : ContentProvider
    {
        public override bool OnCreate()
        {
            return true;
        }

        public override ParcelFileDescriptor OpenFile(Android.Net.Uri uri, string mode)
        {
            ParcelFileDescriptor parcel = null;
            try
            {
                var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                string path = folder + uri.EncodedPath;
                var file = new Java.IO.File(path);
                // Paths that canonicalise outside the folder, such as one containing "/../",
                // return null before anything is opened.
                if (!IsWithinFolder(folder, file))
                {
                    return null;
                }
                parcel = ParcelFileDescriptor.Open(file, ParcelFileMode.ReadOnly);
            }
            catch (Exception e)
            {

            }
            // The result is null when the path was rejected or when opening threw, because the
            // exception is swallowed above.
            return parcel;
        }

        private static bool IsWithinFolder(string folder, Java.IO.File file)
        {
            var basePath = new Java.IO.File(folder).CanonicalPath;
            var filePath = file.CanonicalPath;
            // The trailing slash stops a sibling folder from matching; for example, ".../files2/x"
            // does not start with ".../files/".
            var prefix = basePath.EndsWith("/") ? basePath : basePath + "/";
            return filePath.StartsWith(prefix, StringComparison.Ordinal);
        }

        public override string GetType(Android.Net.Uri uri)
        {
            // Every URI is reported as a PDF, whatever the file actually contains.
            return "application/pdf";
        }

        public override Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // Queries return no cursor, and the insert, update and delete calls below throw, so
            // the provider only opens files for reading.
            return null;
        }

        public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            throw new NotSupportedException();
        }

        public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            throw new NotSupportedException();
        }

        public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            throw new NotSupportedException();
        }
    }
}
