/*
 * Shows a newsletter item in an embedded web view. It uses a hybrid view on iOS and UWP and an
 * extended web view elsewhere, as chosen by cp_hybrid. The constructor builds a relative layout
 * holding a title, a download bar, the web view and a spinner. In news mode it appends stats,
 * source and device id parameters to the address, then wires the navigation callbacks. Navigating
 * hands mailto, sms and tel links to a platform service, rewrites attachment links so images show
 * inline, and passes PDFs to a controller. cf_pdf_download, cf_pdf_downloaded and cf_go_back
 * switch between the web view and a download status view, using the web view's visibility as the
 * page state.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanmeVo
{
    public class PageWeb : ContentPage
    {
        AppToolbar itoolbar;
        /// <summary>
        /// Address the web view loads; in news mode it carries the appended query parameters, and
        /// cf_pdf_download sends this same value to the PDF service.
        /// </summary>
        string is_url;
	    /// <summary>
	    /// Attachment subject with file extensions removed and percent-escapes decoded, used both
	    /// as the title and as the base of the download status text.
	    /// </summary>
	    string is_title;
	    public Label l_title;
	    /// <summary>
	    /// Only one of the two web views is placed and wired, depending on cp_hybrid, though both
	    /// are created.
	    /// </summary>
	    HybridWebView wv_htmlHWV;
	    WebViewEx wv_html;
	    NewsLetter_ex iNewsLetter_ex = null;
	    /// <summary>
	    /// In news mode the address gets query parameters and falls back to the attachment when the
	    /// url is empty; direct loads the url unchanged.
	    /// </summary>
	    public enum e_mode {
		    direct,news}
	    e_mode mode;
	    ActivityIndicator ai_loading;
        ProgressBar pb_download;
	    /// <summary>
	    /// The address is built only in the constructor, so setting this afterwards does not change
	    /// what is already loaded.
	    /// </summary>
	    public e_mode cp_mode{set{mode = value;}}

	    public PageWeb(NewsLetter_ex anews_item,e_mode amode)
	    {
		    l_title = new Label { Text = "" };
            l_title.TranslationY = 8;
            l_title.IsVisible = false;
            l_title.TextColor = cl_globals.cp_c_text;
		    wv_htmlHWV = new HybridWebView();
		    wv_html = new WebViewEx ();
		    // Overwritten by amode further down, before mode is read.
		    mode = e_mode.news;
		    // The spinner starts visible and is hidden by Wv_html_Navigated once the page body has
		    // content.
		    ai_loading = new ActivityIndicator { IsRunning=true};
            ai_loading.IsVisible = true;
            ai_loading.TranslationY = 32;
            // The progress bar stays hidden until cf_pdf_download shows it.
            pb_download = new ProgressBar { Progress = 0 };
            pb_download.TranslationY = 64;
            pb_download.IsVisible = false;

            itoolbar = new AppToolbar();
            // iOS gets the general toolbar as well as the web toolbar; the two branches pass the
            // web view by ref and differ in the last argument.
            if (cp_hybrid)
            {
                if (Device.RuntimePlatform == Device.iOS)
                    itoolbar.cf_set_toolbar(this, true);
                itoolbar.cf_set_web_toolbar(this, false, ref wv_htmlHWV, false);
            }
            else
                itoolbar.cf_set_web_toolbar(this, false, ref wv_html, true);

            iNewsLetter_ex = anews_item;
		    mode = amode;
		    l_title.FontSize = Device.GetNamedSize (NamedSize.Small, l_title);
		    l_title.HorizontalOptions = LayoutOptions.Center;

		    // Every occurrence of each extension is removed, ignoring case and not just at the
		    // end, e.g. "Report%20Q1.PDF" becomes "Report%20Q1" and then "Report Q1" after
		    // unescaping.
		    is_title = anews_item.cp_subject_attachment.Replace (".pdf", "", StringComparison.OrdinalIgnoreCase).Replace (".png", "", StringComparison.OrdinalIgnoreCase).Replace (".jpeg", "", StringComparison.OrdinalIgnoreCase).Replace (".gif", "", StringComparison.OrdinalIgnoreCase).Replace (".bmp", "", StringComparison.OrdinalIgnoreCase).Replace (".jpg", "", StringComparison.OrdinalIgnoreCase);
            is_title = Uri.UnescapeDataString(is_title);
            l_title.Text = is_title;

            var mainLayout = new RelativeLayout{BackgroundColor = cl_globals.cp_c_list_header };
            // Title and bar both sit at the origin; their TranslationY values of 8 and 64 stack
            // them vertically.
            mainLayout.Children.Add(l_title,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0));
            mainLayout.Children.Add(pb_download,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0));

            if (cp_hybrid)
            {
                wv_htmlHWV.WidthRequest = 300;
                wv_htmlHWV.HeightRequest = 300;
                wv_htmlHWV.HorizontalOptions = LayoutOptions.FillAndExpand;
                wv_htmlHWV.VerticalOptions = LayoutOptions.FillAndExpand;

                // The web view is bound to the parent's position and full size, so it tracks every
                // resize of the page.
                mainLayout.Children.Add(wv_htmlHWV,
                   xConstraint: Constraint.RelativeToParent((RelativeLayout parent) =>
                   {
                       return parent.X;
                   }),
                   yConstraint: Constraint.RelativeToParent((RelativeLayout parent) =>
                   {
                       return parent.Y;
                   }),
                    widthConstraint: Constraint.RelativeToParent((RelativeLayout parent) =>
                    {
                        return parent.Width;
                    }),
                    heightConstraint: Constraint.RelativeToParent((RelativeLayout parent) =>
                    {
                        return parent.Height;
                    })
               );

            }
            else {
                wv_html.WidthRequest = 300;
                wv_html.HeightRequest = 300;
                wv_html.HorizontalOptions = LayoutOptions.FillAndExpand;
                wv_html.VerticalOptions = LayoutOptions.FillAndExpand;

                mainLayout.Children.Add(wv_html,
                    xConstraint: Constraint.RelativeToParent((RelativeLayout parent) =>
                    {
                        return parent.X;
                    }),
                    yConstraint: Constraint.RelativeToParent((RelativeLayout parent) =>
                    {
                        return parent.Y;
                    }),
                     widthConstraint: Constraint.RelativeToParent((RelativeLayout parent) =>
                     {
                         return parent.Width;
                     }),
                     heightConstraint: Constraint.RelativeToParent((RelativeLayout parent) =>
                     {
                         return parent.Height;
                     })
                );

            }

            // Centres the spinner horizontally by subtracting 24 from half the width, e.g. a 400
            // wide page puts it at x 176, with its TranslationY of 32 added to the y of 20.
            mainLayout.Children.Add(ai_loading,
                xConstraint: Constraint.RelativeToParent((RelativeLayout p) => { return (p.Width / 2) - 24; }),
                yConstraint: Constraint.RelativeToParent((RelativeLayout p) => { return p.Y + 20; })
            );

            Content = mainLayout;

            is_url = iNewsLetter_ex.url;
            if (mode == e_mode.news) {
			    if (String.IsNullOrEmpty (is_url))
					is_url = iNewsLetter_ex.attachment;

                // The device id is URL-encoded so any reserved characters in it cannot break the
                // query string.
                string ls_did = System.Net.WebUtility.UrlEncode(cl_globals.cp_device_id);

                if (is_url.IndexOf("?") >= 0)
                    is_url += "&stats=Y&src=" + cl_globals.cp_source + cl_globals.cp_source_type+"&did=" + ls_did;
                else
                    is_url += "?stats=Y&src=" + cl_globals.cp_source + cl_globals.cp_source_type+"&did=" + ls_did;

            }

            // The hybrid view takes single delegates, which replace any earlier ones, while the
            // extended view uses events; its download start also goes through Wv_html_Navigating,
            // so downloads get the same link handling.
            if (cp_hybrid)
            {
                wv_htmlHWV.Uri = is_url;
                wv_htmlHWV.PDF = false;

                wv_htmlHWV.Navigated = Wv_html_Navigated;
                wv_htmlHWV.Navigating = Wv_html_Navigating;
            }
            else {
                wv_html.Uri = is_url;
                wv_html.PDF = false;
                wv_html.Navigated += Wv_html_Navigated;
                wv_html.Navigating += Wv_html_Navigating;
                wv_html.OnDownloadStart = Wv_html_Navigating;
            }
            // Android and UWP tablets and desktops get an empty title and return early; every
            // other case shows cp_csi.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                if (Device.RuntimePlatform != Device.iOS)
                {
                    Title = "";
                    return;
                }

            Title = cl_globals.cp_csi;
        }
	    /// <summary>
	    /// Adapts the Forms event arguments to the string-based handler.
	    /// </summary>
	    void Wv_html_Navigated_ex (object sender, WebNavigatedEventArgs e)
	    {
		    Wv_html_Navigated (e.Url);
	    }
	    /// <summary>
	    /// Reads the page body through JavaScript and hides the spinner only when it is longer than
	    /// 2 characters, so an empty or near-empty body keeps it spinning; about:blank is skipped.
	    /// </summary>
	    async void Wv_html_Navigated (string as_url)
	    {
		    if (!as_url.Equals ("about:blank")) {
                string ls_body;
                if (cp_hybrid)
                    ls_body = await this.wv_htmlHWV.EvaluateJavascript("document.body.innerHTML;");
                else
                    ls_body = await this.wv_html.EvaluateJavascript("document.body.innerHTML;");

                if (ls_body.Length > 2)
                    ai_loading.IsVisible = false;
            }
	    }
	    void Wv_html_Navigating_ex (object sender, WebNavigatingEventArgs e)
	    {
		    Wv_html_Navigating (e.Url);
	    }
	    /// <summary>
	    /// Sorts each address into an action link, an attachment link, a PDF link or an ordinary
	    /// page; only ordinary pages show the spinner.
	    /// </summary>
	    void Wv_html_Navigating (string as_url)
	    {
		    bool lb_pdf;
		    int li_attachment;
		    int li_amp;
		    string ls_payload;
		    string ls_url;
		    string ls_encrypted;
		    string ls_escaped;
		    string ls_rest;
		    string ls_title_pdf;

		    // Matches these schemes at the start of the address, ignoring case.
		    if (as_url.StartsWith ("mailto:", StringComparison.OrdinalIgnoreCase) ||
				    as_url.StartsWith ("sms:", StringComparison.OrdinalIgnoreCase) ||
				    as_url.StartsWith ("tel:", StringComparison.OrdinalIgnoreCase)) {
                // The link goes to the platform action service, and the method returns without
                // touching the web view.
                var lcl_action = DependencyService.Get<Icl_actions>(DependencyFetchTarget.GlobalInstance);
                lcl_action.cf_action_url (as_url);
			    return;
		    }

		    li_attachment = as_url.IndexOf ("Image/Attachment?a=");
		    // The check is > 0 rather than >= 0, so a match at index 0 counts as not found.
		    // li_attachment > 0 is checked again later to mean "is an attachment link".
		    if (li_attachment > 0) 
		    {
			    cl_encrypt lo_encrypt = new cl_encrypt ();

			    // 19 is the length of "Image/Attachment?a=". ls_escaped is the encrypted value;
			    // everything after the first '&' is kept so it can be appended later.
			    ls_escaped = as_url.Substring (li_attachment + 19);
			    li_amp = ls_escaped.IndexOf ('&');
			    if (li_amp >= 0) {
				    ls_rest = ls_escaped.Substring (li_amp + 1);
				    ls_escaped = ls_escaped.Substring (0, li_amp);
			    } else
				    ls_rest = "";

			    // The encrypted value is unescaped before decrypting; the payload is read as
			    // tab-separated fields.
			    ls_encrypted = Uri.UnescapeDataString (ls_escaped);
			    ls_payload = lo_encrypt.Decrypt (ls_encrypted);

			    // lb_pdf is set when the decrypted payload mentions application/pdf anywhere,
			    // ignoring case.
			    lb_pdf = ls_payload.IndexOf ("application/pdf", StringComparison.OrdinalIgnoreCase) >= 0;

			    // The last tab-separated field becomes the PDF title; with no tab it stays empty
			    // and the &f= fallback below may fill it.
			    int li_pos3 = ls_payload.LastIndexOf ("\t");

			    if (li_pos3 >= 0)
				    ls_title_pdf = ls_payload.Substring(li_pos3+1);
                else
                    ls_title_pdf = "";

                // Image types are matched with tabs on both sides, so only whole fields count.
                if (ls_payload.IndexOf ("\timage/jpeg\t", StringComparison.OrdinalIgnoreCase) >= 0 ||
				    ls_payload.IndexOf ("\timage/jpg\t", StringComparison.OrdinalIgnoreCase) >= 0 ||
				    ls_payload.IndexOf ("\timage/bmp\t", StringComparison.OrdinalIgnoreCase) >= 0 ||
				    ls_payload.IndexOf ("\timage/png\t", StringComparison.OrdinalIgnoreCase) >= 0 ||
				    ls_payload.IndexOf ("\timage/gif\t", StringComparison.OrdinalIgnoreCase) >= 0) {
				    // For images, the "stream" field is switched to "inline" and the payload is
				    // encrypted again. The URL is rebuilt as prefix + payload + remaining query.
				    ls_payload = ls_payload.Replace ("\tstream\t", "\tinline\t");
				    ls_payload = lo_encrypt.Encrypt (ls_payload);
				    // Example: ".../Image/Attachment?a=XYZ&f=doc" gives ls_escaped "XYZ" and
				    // ls_rest "f=doc", and the new address is ".../Image/Attachment?a=" followed
				    // by the re-encrypted value and "&f=doc".
				    ls_encrypted = System.Net.WebUtility.UrlEncode (ls_payload);
				    ls_url = as_url.Substring (0, li_attachment + 19) + ls_encrypted + (ls_rest == "" ? "" : "&" + ls_rest);
			    } else
				    ls_url = as_url;
		    } else {
			    // Outside attachments, an address counts as a PDF only if it mentions
			    // application/pdf and does not contain the /pdfjs/ path.
			    lb_pdf = as_url.IndexOf ("application/pdf", StringComparison.OrdinalIgnoreCase) >= 0 && (as_url.IndexOf("/pdfjs/") == -1);
			    ls_url = as_url;
			    ls_title_pdf= "";
		    }

		    if (lb_pdf || li_attachment > 0) {
                // Example: an address ending in "&f=My%20File" gives the title "My File";
                // everything after the last "&f=" is taken, including any later parameters.
                if (ls_title_pdf == "")
                {
                    int i = as_url.LastIndexOf("&f=");
                    if (i >= 0)
                    {
                        ls_title_pdf = Uri.UnescapeDataString(as_url.Substring(i + 3));
                    }
                }
                // PDFs go to the controller and stop here, while other attachments reload the view
                // with the rewritten address, which starts a new navigation that passes through
                // this method again.
                if (lb_pdf) {
				    EnewsController lo_controller = new EnewsController ();
                    lo_controller.cf_show_url(this, ls_title_pdf, ls_url, lb_pdf);
				    return;
			    } else {
                    if (cp_hybrid)
                        wv_htmlHWV.Uri = ls_url;
                    else
                        wv_html.Uri = ls_url;
                }

		    } else
                ai_loading.IsVisible = true;
	    }

	    protected override void OnAppearing()
	    {
		    base.OnAppearing ();
        }
        public double idb_last_width = 0;
        public double idb_last_height = 0;

        protected override void OnSizeAllocated(double width, double height)
	    {
		    base.OnSizeAllocated (width, height);
        }
	    /// <summary>
	    /// The "Downloading" check stops a second start while a download is running; "Downloaded"
	    /// text does not match, so a finished download can be started again.
	    /// </summary>
	    public void cf_pdf_download()
	    {
		    if(!l_title.Text.Contains("Downloading")) {
			    if (cp_hybrid)
                    wv_htmlHWV.IsVisible = false;
                else
				    wv_html.IsVisible = false;
			    pb_download.IsVisible = true;
			    l_title.IsVisible = true;
			    l_title.Text = "Downloading " + is_title;
			    ai_loading.IsVisible = true;

                var lcl_pdf = DependencyService.Get<Icl_pdf>(DependencyFetchTarget.GlobalInstance);

                // The page is passed as the third argument, whereas PageWebPDF passes itself as
                // the second.
                lcl_pdf.cf_open_pdf(is_url, null, this);

            }
	    }

	    /// <summary>
	    /// Percent maps to the bar's 0 to 1 range, e.g. 45 becomes 0.45; the completion text is
	    /// added only once, because the first 100 hides the spinner that the check requires.
	    /// </summary>
	    public void cf_pdf_downloaded(long ai_percent)
	    {
		    pb_download.Progress = (double)ai_percent / 100;
		    if(ai_percent == 100 && ai_loading.IsVisible == true) {
			    ai_loading.IsVisible = false;
			    l_title.Text = l_title.Text.Replace("Downloading ","Downloaded ");
			    l_title.Text += "\n\nPlease see your PDF viewer for results.\n";
		    }
	    }
	    /// <summary>
	    /// Returns false after restoring the web view from the download view, and true when the web
	    /// view was already visible and nothing changed; the title text is left as it was.
	    /// </summary>
	    public bool cf_go_back()
	    {
		    bool lb_vis;
		
		    if (cp_hybrid)
                lb_vis = wv_htmlHWV.IsVisible;
            else
                lb_vis = wv_html.IsVisible;

            if (!lb_vis) {
                if (cp_hybrid)
                    wv_htmlHWV.IsVisible = true;
                else
                    wv_html.IsVisible = true;
			    pb_download.IsVisible = false;
			    l_title.IsVisible = false;
			    return false;
		    }
		    return true;
	    }
        /// <summary>
        /// Worked out from the platform on every read: true on iOS and UWP, false elsewhere.
        /// </summary>
        public bool cp_hybrid
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP)
                    return true;
                else
                    return false;
            }
        }
    }
}
