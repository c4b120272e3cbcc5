/*
 * Renders the shared HybridWebView as an Android WebView. The renderer builds and configures one
 * native view and loads the element's address, going through the bundled pdf.js viewer when the
 * element is marked as PDF. It also wires the element's EvaluateJavascript, GoBack, GoForward and
 * StopLoading members to that view. Page start and finish events flow from HybridWebViewClient
 * back through the renderer's io_navigating and io_navigated delegates to the element's handlers.
 * Link taps are routed by scheme: mail, phone and SMS links go to the Icl_actions dependency
 * service, web links load in place, and other schemes are left to the WebView.
 */
using Android.Webkit;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using LanmeVo;
using LanmeVo.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]
namespace LanmeVo.Droid
{
    // v6.250
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, global::Android.Webkit.WebView>
    {
        // each renderer keeps its own element's handlers, so two views do not share them
        public Action<string> io_navigated;
        public Action<string> io_navigating;
        /// <summary>
        /// Kept from the constructor because the native WebView is created later, in
        /// OnElementChanged, not here.
        /// </summary>
        Context _context;

        public HybridWebViewRenderer(Context context) : base(context)
        {
            _context = context;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            // The native view is built only once per renderer; later element changes reuse it and
            // only reload content and rebind handlers.
            if (Control == null)
            {
                var version = Build.VERSION.SdkInt;
                var webView = new Android.Webkit.WebView(_context);
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.AllowUniversalAccessFromFileURLs = false;
                webView.Settings.SetSupportZoom(true);
                webView.Settings.BuiltInZoomControls = true;
                webView.Settings.DisplayZoomControls = false;
                webView.Settings.DomStorageEnabled = true;
                webView.Settings.DatabaseEnabled = true;
                // With no HTTP cache, each load fetches the page from the server again.
                webView.Settings.CacheMode = CacheModes.NoCache;
                CookieManager cookieManager = CookieManager.Instance;
                cookieManager.SetAcceptCookie(true);
                // Mixed-content mode and third-party cookie acceptance are set only on Lollipop
                // (API 21) and later.
                if (version >= BuildVersionCodes.Lollipop)
                {
                    // Compatibility mode lets an https page load some http subresources the way
                    // older WebViews did.
                    webView.Settings.MixedContentMode = MixedContentHandling.CompatibilityMode;
                    cookieManager.SetAcceptThirdPartyCookies(webView, true);
                    cookieManager.SetAcceptCookie(true);
                }
                // v6.240
                webView.SetWebViewClient(new HybridWebViewClient { mRenderer = this });
                SetNativeControl(webView);
            }
            if (e.OldElement != null)
            {
                e.OldElement.Cleanup();
            }
            if (e.NewElement != null)
            {
                // v6.230
                // the bundled pdf.js viewer runs from a file:// page and fetches the remote PDF
                Control.Settings.AllowUniversalAccessFromFileURLs = e.NewElement.PDF;
                if (e.NewElement.PDF)
                {
                    Control.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file={WebUtility.UrlEncode(e.NewElement.Uri)}");
                }
                else
                {
                    Control.LoadUrl(e.NewElement.Uri);
                }

                // These are copied per element so the client's callbacks reach the current
                // element's handlers.
                io_navigated = e.NewElement.Navigated;
                io_navigating = e.NewElement.Navigating;
                // EvaluateJavascript must run on the UI thread, so the script is posted there. The
                // returned task waits on a pool thread (Task.Run) until the callback or the null
                // check signals the event, so the caller's thread is not blocked. The result is
                // the WebView's JSON-encoded value as text: a script returning "ok" yields
                // "\"ok\"", and one returning nothing yields "null".
                e.NewElement.EvaluateJavascript = async (js) =>
                {
                    using var reset = new ManualResetEvent(false);
                    var response = string.Empty;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // no view: the caller gets an empty answer
                        if (Control == null)
                        {
                            reset.Set();
                            return;
                        }
                        Control.EvaluateJavascript(js, new JavascriptCallback(r =>
                        {
                            response = r;
                            reset.Set();
                        }));
                    });
                    await Task.Run(() => reset.WaitOne());
                    return response;
                };
                // Handlers are added with +=. GoBack and GoForward do nothing when the history has
                // no page in that direction.
                e.NewElement.GoBack += () =>
                {
                    if (Control.CanGoBack())
                    {
                        Control.GoBack();
                    }
                };
                e.NewElement.GoForward += () =>
                {
                    if (Control.CanGoForward())
                    {
                        Control.GoForward();
                    }
                };
                e.NewElement.StopLoading += () =>
                {
                    Control.StopLoading();
                };
            }
        }
    }

    /// <summary>
    /// Adapts the WebView's Java value callback to a .NET delegate. The result arrives as a Java
    /// object and is handed on as its string form, and a null callback is ignored.
    /// </summary>
    class JavascriptCallback : Java.Lang.Object, IValueCallback
    {
        private Action<string> _callback;

        public JavascriptCallback(Action<string> callback)
        {
            _callback = callback;
        }

        public void OnReceiveValue(Java.Lang.Object value)
        {
            _callback?.Invoke(Convert.ToString(value));
        }
    }

    /// <summary>
    /// Forwards page load events to the renderer that created it and decides how tapped links are
    /// handled.
    /// </summary>
    public class HybridWebViewClient : WebViewClient
    {
        public Android.App.Activity mActivity;
        public HybridWebViewRenderer mRenderer;

        public HybridWebViewClient()
        {

        }

        public HybridWebViewClient(Android.App.Activity mActivity)
        {
            this.mActivity = mActivity;
        }

        public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
        {
            // Called when a main-frame load starts, before any content shows; the URL goes to the
            // renderer's io_navigating.
            base.OnPageStarted(view, url, favicon);
            // v6.232
            mRenderer?.io_navigating?.Invoke(url);
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // Runs after the page finishes loading, so io_navigated sees the final URL of the
            // load.
            mRenderer?.io_navigated?.Invoke(url);
        }

        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // Order matters: mailto and tel/sms are checked before the scheme test, because that
            // test would otherwise return false for them and leave them to the WebView.
            string ls_url = request.Url.ToString();
            // v6.240 - mailto/tel links as specified in school-data fields
            if(ls_url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) {
                ls_url = ls_url.ToLower().Replace("mailto:", "");
                Icl_actions lco_action = Xamarin.Forms.DependencyService.Get<Icl_actions>();
                lco_action.cf_action_email(ls_url, "", "", true);
            } else if(ls_url.StartsWith("tel:", StringComparison.OrdinalIgnoreCase) || ls_url.StartsWith("sms:", StringComparison.OrdinalIgnoreCase)) {
                Icl_actions lco_action = Xamarin.Forms.DependencyService.Get<Icl_actions>();
                // The URL is passed with its scheme, so cf_action_phone keeps tel: or sms: and
                // strips everything else except digits and +.
                lco_action.cf_action_phone(ls_url, true);
            } else {
                // A null scheme is treated as empty, which is not http(s), so it falls through to
                // return false.
                string ls_scheme = request.Url.Scheme ?? "";
                if(!ls_scheme.Equals("http", StringComparison.OrdinalIgnoreCase) && !ls_scheme.Equals("https", StringComparison.OrdinalIgnoreCase)) {
                    // let the WebView apply its own rules to other schemes
                    return false;
                }
                // http and https links load in this same view and true is returned, so the link
                // never leaves the app. The new load fires OnPageStarted again.
                view.LoadUrl(ls_url);
            }
            return true;
        }

    }
}
