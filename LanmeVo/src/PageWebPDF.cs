/*
 * Shows a PDF attachment in a hybrid web view flagged for PDF. It also offers the same download
 * status view as PageWeb. The constructor takes the attachment address, can append stats, source
 * and device id parameters, lays out the view, title, bar and spinner, and wires navigation so the
 * spinner tracks loading. Size changes resize the web view, narrowing it by 320 in landscape.
 * cf_pdf_download starts the platform PDF download, cf_pdf_downloaded reports progress and
 * completion, and cf_go_back brings the web view back, using its visibility as the page state.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanmeVo
{
    public class PageWebPDF : ContentPage
    {
        AppToolbar itoolbar;
        string is_url;
        string is_title;
        public Label l_title;
        /// <summary>
        /// Public and passed by ref to the toolbar setup, so the toolbar works on this same
        /// instance.
        /// </summary>
        public HybridWebView wv_html;

        public NewsLetter_ex iNewsLetter_ex = null;
        ActivityIndicator ai_loading;
        ProgressBar pb_download;

        public PageWebPDF(NewsLetter_ex anews_item, bool ab_include_stats)
        {
            l_title = new Label { Text = "" };
            l_title.TranslationY = 8;
            l_title.IsVisible = false;
            l_title.TextColor = cl_globals.cp_c_text;
            wv_html = new HybridWebView();
            ai_loading = new ActivityIndicator { IsRunning = true };
            ai_loading.IsVisible = true;
            ai_loading.TranslationY = 32;
            pb_download = new ProgressBar { Progress = 0 };
            pb_download.TranslationY = 80;
            pb_download.IsVisible = false;

            itoolbar = new AppToolbar();

            // iOS gets the general toolbar as well as the web toolbar; the web toolbar calls
            // differ only in their last argument.
            if (Device.RuntimePlatform == Device.iOS)
            {
                itoolbar.cf_set_toolbar(this, true);
                itoolbar.cf_set_web_toolbar(this, true, ref wv_html, false);
            }
            else
                itoolbar.cf_set_web_toolbar(this, true, ref wv_html, true);

            iNewsLetter_ex = anews_item;

            l_title.FontSize = Device.GetNamedSize(NamedSize.Small, l_title);
            l_title.HorizontalOptions = LayoutOptions.Center;
            // Word wrap lets the long completion text appended by cf_pdf_downloaded fit under the
            // title.
            l_title.LineBreakMode = LineBreakMode.WordWrap;

            is_title = anews_item.cp_subject_attachment.Replace(".pdf", "", StringComparison.OrdinalIgnoreCase).Replace(".png", "", StringComparison.OrdinalIgnoreCase).Replace(".jpeg", "", StringComparison.OrdinalIgnoreCase).Replace(".gif", "", StringComparison.OrdinalIgnoreCase).Replace(".bmp", "", StringComparison.OrdinalIgnoreCase).Replace(".jpg", "", StringComparison.OrdinalIgnoreCase);
            is_title = Uri.UnescapeDataString(is_title);

            l_title.Text = is_title;

            is_url = iNewsLetter_ex.attachment;

            string ls_did = System.Net.WebUtility.UrlEncode(cl_globals.cp_device_id);

            // Parameters are joined with "&", continuing an existing query, e.g.
            // ".../Attachment?a=XYZ" becomes ".../Attachment?a=XYZ&stats=Y&src=...&did=...".
            if (ab_include_stats)
                is_url += "&stats=Y&src=" + cl_globals.cp_source + cl_globals.cp_source_type + "&did=" + ls_did;

            // These handlers only toggle the spinner; unlike PageWeb, no links are intercepted or
            // rewritten.
            wv_html.Navigated += Wv_html_Navigated;
            wv_html.Navigating += Wv_html_Navigating;

            // This StackLayout is replaced below by mainLayout, which is what the page actually
            // shows.
            var outerLayout = new StackLayout { BackgroundColor = cl_globals.cp_c_list_header, Children = { l_title, ai_loading, pb_download, wv_html } };
            Content = outerLayout;

            var mainLayout = new RelativeLayout { BackgroundColor = cl_globals.cp_c_list_header };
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
            mainLayout.Children.Add(l_title, xConstraint: Constraint.Constant(0), yConstraint: Constraint.Constant(0));
            // The bar is stretched to the full page width, and its TranslationY of 80 places it
            // below the title's 8.
            mainLayout.Children.Add(pb_download,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent((RelativeLayout p) => { return p.Width; }), heightConstraint: null
            );
            mainLayout.Children.Add(ai_loading,
                xConstraint: Constraint.RelativeToParent((RelativeLayout p) => { return (p.Width / 2) - 24; }),
                yConstraint: Constraint.RelativeToParent((RelativeLayout p) => { return p.Y + 20; })
            );

            Content = mainLayout;



            wv_html.Uri = is_url;
            // The PDF flag is set to true here, where PageWeb sets it to false.
            wv_html.PDF = true;

            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                if (Device.RuntimePlatform != Device.iOS)
                {
                    Title = "";
                    return;
                }

            Title = cl_globals.cp_csi;
        }
        void Wv_html_Navigating(string as_url)
        {
            ai_loading.IsVisible = true;
        }

        void Wv_html_Navigated(string as_url)
        {
            if (!as_url.Equals("about:blank"))
                ai_loading.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The web view size is matched to the page each time it appears, alongside the
            // relative layout constraints.
            wv_html.WidthRequest = this.Width;
            wv_html.HeightRequest = this.Height;
            wv_html.HorizontalOptions = LayoutOptions.FillAndExpand;
            wv_html.VerticalOptions = LayoutOptions.FillAndExpand;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Landscape leaves 320 units unused beside the view, e.g. a 1024 by 768 page gives a
            // width of 704, while portrait uses the full width.
            if (width > height) 
                wv_html.WidthRequest = this.Width - 320;
            else
                wv_html.WidthRequest = this.Width;
            wv_html.HeightRequest = this.Height;
        }
        public void cf_pdf_download()
        {
            if (!l_title.Text.Contains("Downloading"))
            {
                wv_html.IsVisible = false;
                pb_download.IsVisible = true;
                l_title.IsVisible = true;
                l_title.Text = "Downloading " + is_title;
                ai_loading.IsVisible = true;

                var lcl_pdf = DependencyService.Get<Icl_pdf>(DependencyFetchTarget.GlobalInstance);

                // The page is passed as the second argument with null as the third, the reverse of
                // PageWeb.
                lcl_pdf.cf_open_pdf(is_url, this, null);


            }
        }

        public void cf_pdf_downloaded(long ai_percent)
        {
            // Percent maps to the bar's 0 to 1 range; the completion text is added only on the
            // first 100, because that call hides the spinner the check needs.
            pb_download.Progress = (double)ai_percent / 100;
            if (ai_percent == 100 && ai_loading.IsVisible == true)
            {
                ai_loading.IsVisible = false;
                l_title.Text = l_title.Text.Replace("Downloading ", "Downloaded ");
                string ls_append = "\n\nPlease see your PDF viewer for results.\n";
                // On Android API level 31 and above the message points to the downloads folder,
                // e.g. API 30 keeps the PDF viewer message.
                if (Device.RuntimePlatform == Device.Android && DependencyService.Get<Icl_actions>(DependencyFetchTarget.GlobalInstance).cf_get_api_version() >= 31)
                        ls_append = "\n\nPlease see your downloads folder.";

                l_title.Text += ls_append;
            }
        }
        /// <summary>
        /// Returns false after leaving the download view to show the web view again, and true when
        /// the web view was already showing.
        /// </summary>
        public bool cf_go_back()
        {
            if (!wv_html.IsVisible)
            {
                wv_html.IsVisible = true;
                pb_download.IsVisible = false;
                l_title.IsVisible = false;
                return false;
            }
            return true;
        }
    }
}
