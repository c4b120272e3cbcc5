// Stands in for android.webkit.WebView: fetches pages for real (http(s), file:///android_asset/ from the app's Assets) and keeps their text, links and history.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;

namespace Android.Webkit
{
    public class WebView : Java.Lang.Object
    {
        const string UserAgent = "Mozilla/5.0 (Linux; Android) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/120.0 Mobile Safari/537.36";
        static readonly HttpClient ic_http = new HttpClient(new HttpClientHandler { UseCookies = false });
        const RegexOptions RX = RegexOptions.Singleline | RegexOptions.IgnoreCase;

        WebViewClient ic_client;
        WebChromeClient ic_chrome;
        IDownloadListener ic_download;
        readonly List<string> im_history = new List<string>();
        readonly List<KeyValuePair<string, string>> im_links = new List<KeyValuePair<string, string>>();
        readonly HashSet<string> im_blank = new HashSet<string>(); // links that open a new window (target=_blank)
        int ii_index = -1, ii_load;
        string is_body = "";

        public WebView(Android.Content.Context context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        /// <summary>The page's visible text: tags stripped, one line per block, whitespace collapsed.</summary>
        public string PageText { get; private set; } = "";
        /// <summary>The page's links: text -> absolute href.</summary>
        public IReadOnlyList<KeyValuePair<string, string>> Links => im_links;

        public void SetWebViewClient(WebViewClient client) => ic_client = client;
        public void SetWebChromeClient(WebChromeClient client) => ic_chrome = client;
        public void SetDownloadListener(IDownloadListener listener) => ic_download = listener;

        public void LoadUrl(string url) => cf_load(url, 0);
        public bool CanGoBack() => ii_index > 0;
        public bool CanGoForward() => ii_index < im_history.Count - 1;
        public void GoBack() { if (CanGoBack()) cf_load(im_history[ii_index - 1], -1); }
        public void GoForward() { if (CanGoForward()) cf_load(im_history[ii_index + 1], 1); }
        /// <summary>
        /// The request is not cancelled: it runs on and its result is dropped because ii_load has
        /// moved on, while Android's WebView stops the load.
        /// </summary>
        public void StopLoading() => ii_load++;

        /// <summary>Only "document.body.innerHTML" is understood (answered as a JSON string); anything else gives null.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            string ls = script.Trim().TrimEnd(';').Trim() == "document.body.innerHTML" ? JsonSerializer.Serialize(is_body) : "null";
            Phone.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.Object(ls)));
        }

        /// <summary>A tap on a link: a target=_blank link asks the chrome client for a window; the client may take the URL, else the view loads it.</summary>
        public void ClickLink(string href)
        {
            WebView lo_view = this;
            if (im_blank.Contains(href) && Settings.ib_multiple_windows)
            {
                var lo_transport = new WebViewTransport();
                bool lb_sent = false;
                var lo_msg = new Android.OS.Message { Obj = lo_transport, ia_target = () => lb_sent = true };
                if (ic_chrome == null || !ic_chrome.OnCreateWindow(this, false, true, lo_msg) || !lb_sent || lo_transport.WebView == null) return;
                lo_view = lo_transport.WebView;
            }
            if (lo_view.ic_client?.ShouldOverrideUrlLoading(lo_view, new WebResourceRequest(href)) != true) lo_view.LoadUrl(href);
        }

        public class WebViewTransport : Java.Lang.Object
        {
            public WebView WebView { get; set; }
        }

        class Reply
        {
            public string Url, Type, Disposition, Error, Note;
            public byte[] Data = new byte[0];
            public List<string> Resources = new List<string>();
        }

        void cf_load(string as_url, int ai_history)
        {
            int li_load = ++ii_load;
            Interlocked.Increment(ref Phone.Busy);
            Task.Run(async () =>
            {
                try
                {
                    Reply lo = await cf_fetch(as_url);
                    await cf_pdfjs(lo);
                    Phone.Post(() => { if (li_load == ii_load) cf_show(lo, ai_history); });
                }
                finally { Interlocked.Decrement(ref Phone.Busy); }
            });
        }

        async Task<Reply> cf_fetch(string as_url)
        {
            var lo = new Reply { Url = as_url, Type = "text/html" };
            // Only http, https, file and about are handled: data:, content: and javascript: URLs,
            // which Android's WebView loads, end as net::ERR_UNKNOWN_URL_SCHEME, and any about:
            // URL gives an empty page.
            string ls_scheme = Android.Net.Uri.Parse(as_url).Scheme?.ToLowerInvariant();
            try
            {
                if (ls_scheme == "http" || ls_scheme == "https")
                {
                    var lo_req = new HttpRequestMessage(HttpMethod.Get, as_url);
                    lo_req.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
                    CookieManager lo_cookies = CookieManager.Instance;
                    if (lo_cookies.ib_accept) lo_req.Headers.TryAddWithoutValidation("Cookie", lo_cookies.io_jar.GetCookieHeader(lo_req.RequestUri));
                    using HttpResponseMessage lo_resp = await ic_http.SendAsync(lo_req);
                    // HttpClient follows redirects itself, so only the final response's Set-Cookie
                    // headers are stored and cookies set on a redirect are lost; Android's WebView
                    // keeps them.
                    if (lo_cookies.ib_accept && lo_resp.Headers.TryGetValues("Set-Cookie", out var lm_set))
                        foreach (string c in lm_set) try { lo_cookies.io_jar.SetCookies(lo_req.RequestUri, c); } catch (CookieException) { }
                    lo.Url = lo_resp.RequestMessage.RequestUri.AbsoluteUri == new Uri(as_url).AbsoluteUri ? as_url : lo_resp.RequestMessage.RequestUri.AbsoluteUri;
                    lo.Type = lo_resp.Content.Headers.ContentType?.MediaType ?? "text/html";
                    lo.Disposition = lo_resp.Content.Headers.ContentDisposition?.ToString();
                    lo.Data = await lo_resp.Content.ReadAsByteArrayAsync();
                }
                else if (ls_scheme == "file")
                {
                    string ls_path = Uri.UnescapeDataString(Android.Net.Uri.Parse(as_url).EncodedPath);
                    if (ls_path.StartsWith("/android_asset/")) ls_path = Path.Combine(Phone.AppDir, "Assets", ls_path.Substring(15));
                    else if (!Settings.AllowFileAccess) throw new UnauthorizedAccessException("net::ERR_ACCESS_DENIED");
                    lo.Data = File.ReadAllBytes(ls_path);
                    // Other extensions, .jpg and .css among them, become application/octet-stream
                    // and so are not shown as pages, where Android's WebView knows far more MIME
                    // types.
                    lo.Type = Path.GetExtension(ls_path).ToLowerInvariant() switch { ".html" or ".htm" => "text/html", ".pdf" => "application/pdf", ".png" => "image/png", ".txt" => "text/plain", _ => "application/octet-stream" };
                }
                else if (ls_scheme != "about") lo.Error = "net::ERR_UNKNOWN_URL_SCHEME";
            }
            catch (Exception e) { lo.Error = e is FileNotFoundException or DirectoryNotFoundException ? "net::ERR_FILE_NOT_FOUND" : e.Message; }
            return lo;
        }

        /// <summary>The bundled pdf.js viewer (…/pdfjs/web/viewer.html?file=URL) fetches its file as pdf.js does, with the view's settings.</summary>
        async Task cf_pdfjs(Reply lo)
        {
            Match m = Regex.Match(lo.Url, @"^file:///android_asset/.*pdfjs/web/viewer\.html\?(?:.*&)?file=([^&#]*)", RegexOptions.IgnoreCase);
            if (lo.Error != null || !m.Success) return;
            string ls_file = WebUtility.UrlDecode(m.Groups[1].Value);
            lo.Resources.Add(ls_file);
            if (!Settings.JavaScriptEnabled) { lo.Note = ""; return; }
            if (Android.Net.Uri.Parse(ls_file).Scheme?.StartsWith("http") == true && !Settings.AllowUniversalAccessFromFileURLs) { lo.Note = "PDF not loaded: cross-origin request from file:// blocked"; return; }
            Reply lo_pdf = await cf_fetch(ls_file);
            lo.Note = lo_pdf.Error != null ? "PDF not loaded: " + lo_pdf.Error
                : lo_pdf.Data.Length < 5 || Encoding.ASCII.GetString(lo_pdf.Data, 0, 5) != "%PDF-" ? "PDF not loaded: Invalid PDF structure."
                : $"PDF {lo_pdf.Data.Length} bytes";
        }

        void cf_show(Reply lo, int ai_history)
        {
            bool lb_page = lo.Error != null || lo.Disposition?.StartsWith("attachment", StringComparison.OrdinalIgnoreCase) != true
                && (lo.Type.StartsWith("text/") || lo.Type.StartsWith("image/") || lo.Type == "application/xhtml+xml");
            if (!lb_page && ic_download != null)
            {
                // Android's WebView calls this from the response headers without fetching the
                // body; here the whole body was fetched and its byte count is the length.
                ic_download.OnDownloadStart(lo.Url, UserAgent, lo.Disposition, lo.Type, lo.Data.Length);
                return;
            }
            ic_client?.OnPageStarted(this, lo.Url, null);
            Url = lo.Url;
            if (ai_history == 0)
            {
                im_history.RemoveRange(ii_index + 1, im_history.Count - ii_index - 1);
                im_history.Add(lo.Url);
                ii_index++;
            }
            else ii_index += ai_history;
            im_links.Clear();
            im_blank.Clear();
            is_body = "";
            if (lo.Error != null) PageText = "Webpage not available: " + lo.Error;
            else if (!lb_page) PageText = $"[file {lo.Type}, {lo.Data.Length} bytes]";
            else if (lo.Type.StartsWith("image/")) PageText = $"[image {lo.Type}, {lo.Data.Length} bytes]";
            else if (lo.Type != "text/html" && lo.Type != "application/xhtml+xml") PageText = cf_shorten(Encoding.UTF8.GetString(lo.Data).Trim());
            else
            {
                string ls_html = Encoding.UTF8.GetString(lo.Data);
                Match lo_body = Regex.Match(ls_html, @"<body\b[^>]*>(.*?)(</body\s*>|$)", RX);
                is_body = lo_body.Success ? lo_body.Groups[1].Value : ls_html;
                PageText = lo.Note ?? cf_shorten(cf_text(is_body, true));
                if (lo.Note == null) cf_links();
            }
            if (lo.Error != null) ic_client?.OnReceivedError(this, new WebResourceRequest(lo.Url), new WebResourceError());
            foreach (string r in lo.Resources) ic_client?.OnLoadResource(this, r);
            ic_client?.OnPageFinished(this, Url);
        }

        void cf_links()
        {
            foreach (Match m in Regex.Matches(is_body, @"<a\b([^>]*)>(.*?)</a\s*>", RX))
            {
                Match h = Regex.Match(m.Groups[1].Value, @"\bhref\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
                if (!h.Success) continue;
                string ls_href = WebUtility.HtmlDecode(h.Groups[1].Value + h.Groups[2].Value + h.Groups[3].Value).Trim();
                if (Android.Net.Uri.Parse(ls_href).Scheme == null && Uri.TryCreate(Url, UriKind.Absolute, out Uri lo_base) && Uri.TryCreate(lo_base, ls_href, out Uri lo_abs)) ls_href = lo_abs.AbsoluteUri;
                string ls_text = cf_text(m.Groups[2].Value, false);
                if (ls_text == "") ls_text = WebUtility.HtmlDecode(Regex.Match(m.Groups[2].Value, @"\balt\s*=\s*[""']([^""']*)", RegexOptions.IgnoreCase).Groups[1].Value);
                if (Regex.IsMatch(m.Groups[1].Value, @"\btarget\s*=\s*[""']?_blank", RegexOptions.IgnoreCase)) im_blank.Add(ls_href);
                im_links.Add(new KeyValuePair<string, string>(ls_text == "" ? ls_href : ls_text, ls_href));
            }
        }

        static string cf_text(string as_html, bool ab_lines)
        {
            string s = Regex.Replace(as_html, @"<(script|style|noscript|template|head)\b.*?</\1\s*>|<!--.*?-->", " ", RX);
            s = Regex.Replace(s, @"<(br|/?(p|div|tr|li|ul|ol|table|h[1-6]|hr|blockquote|section|article|header|footer|nav|form|pre))\b[^>]*>", ab_lines ? "\n" : " ", RX);
            s = Regex.Replace(s, @"</?(td|th)\b[^>]*>", " ", RX);
            s = WebUtility.HtmlDecode(Regex.Replace(s, @"<[^>]*>", ""));
            return string.Join("\n", s.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l != ""));
        }

        static string cf_shorten(string s) => s.Length > 4000 ? s.Substring(0, 4000) + " …" : s;
    }

    public class WebSettings : Java.Lang.Object
    {
        internal bool ib_multiple_windows;
        public bool JavaScriptEnabled { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        /// <summary>
        /// False by default here at every SDK level, where Android's default depends on the app's
        /// target SDK.
        /// </summary>
        public bool AllowFileAccess { get; set; }
        /// <summary>
        /// WebView never reads this or the settings below it, while on Android each changes loading
        /// or display.
        /// </summary>
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowContentAccess { get; set; } = true;
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool DomStorageEnabled { get; set; }
        public bool DatabaseEnabled { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public CacheModes CacheMode { get; set; } = CacheModes.Default;
        public MixedContentHandling MixedContentMode { get; set; } = MixedContentHandling.NeverAllow;
        public int DefaultFontSize { get; set; } = 16;
        public int TextZoom { get; set; } = 100;
        internal bool ib_zoom = true;
        public void SetSupportZoom(bool support) => ib_zoom = support;
        public void SetSupportMultipleWindows(bool support) => ib_multiple_windows = support;
    }

    public enum CacheModes { Default = -1, NoCache = 2 }

    public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1, CompatibilityMode = 2 }

    public class CookieManager : Java.Lang.Object
    {
        internal bool ib_accept = true;
        internal readonly CookieContainer io_jar = new CookieContainer();
        public static CookieManager Instance { get; } = new CookieManager();
        public void SetAcceptCookie(bool accept) => ib_accept = accept;
        /// <summary>
        /// Ignored here; on Android it decides whether this WebView sends and keeps third-party
        /// cookies.
        /// </summary>
        public void SetAcceptThirdPartyCookies(WebView webview, bool accept) { }
    }

    public static class URLUtil
    {
        public static bool IsNetworkUrl(string url) => url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    class WebResourceRequest : IWebResourceRequest
    {
        public WebResourceRequest(string url) { Url = Android.Net.Uri.Parse(url); }
        public Android.Net.Uri Url { get; }
    }

    /// <summary>
    /// Carries no error code or description, unlike Android's WebResourceError.
    /// </summary>
    public class WebResourceError : Java.Lang.Object { }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IDownloadListener
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnLoadResource(WebView view, string url) { }
        /// <summary>
        /// There is no OnReceivedHttpError: a 4xx or 5xx reply shows as a normal page with no error
        /// callback, where Android also calls OnReceivedHttpError.
        /// </summary>
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg) => false;
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
        public virtual void OnPermissionRequest(PermissionRequest request) { }
        public virtual void OnPermissionRequestCanceled(PermissionRequest request) { }

        public abstract class FileChooserParams : Java.Lang.Object { }
    }

    public abstract class PermissionRequest : Java.Lang.Object
    {
        public abstract Android.Net.Uri Origin { get; }
        public abstract string[] GetResources();
        public abstract void Grant(string[] resources);
        public abstract void Deny();
    }
}
