/*
 * Opens a newsletter link inside the app: a PDF goes to a PageWebPDF viewer, and any other URL
 * goes to a PageWeb in e_mode.direct after certain hosts get source and device parameters. Tablets
 * and desktops replace the Detail of the shared master-detail page in cl_globals.cp_md_page. Other
 * idioms push the page onto the caller's navigation stack.
 */
namespace LanmeVo
{
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    class EnewsController
    {

        //******************************************************************
        public async Task<int> cf_show_url(ContentPage acp_page, string as_name, string as_url, bool ab_pdf)
        {
            NewsLetter_ex lo_news = new NewsLetter_ex();
            PageWeb lp_pw;
            PageWebPDF lp_pdf;
            lo_news.subject = as_name;
            lo_news.url = as_url;

            // The single | evaluates both sides, and ab_pdf forces the PDF path. IndexOf > 0 needs
            // ".pdf" after the first character, so "a/Report.PDF" matches after lowering.
            if ((as_url.ToLower().IndexOf(".pdf") > 0) | ab_pdf)
            {
                lo_news.attachment = as_url;
                lo_news.attachment_desc = as_name;
                // PDFs open only on these three platforms; on any other the method returns without
                // showing anything.
                if ((Device.RuntimePlatform == Device.Android) || (Device.RuntimePlatform == Device.UWP) || (Device.RuntimePlatform == Device.iOS) )
                {
                    if ((Device.Idiom == TargetIdiom.Tablet) || (Device.Idiom == TargetIdiom.Desktop))
                    {
                        PageMD lp_page = cl_globals.cp_md_page;
                        if (lp_page != null)
                        {
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                lp_pdf = new PageWebPDF(lo_news, false);
                                lp_page.Detail = new NavigationPage(lp_pdf);
                            }
                            else
                            {
                                lp_pdf = new PageWebPDF(lo_news, false);
                                lp_page.Detail = lp_pdf;
                            }
                        }
                    }
                    else
                    {
                        lp_pdf = new PageWebPDF(lo_news, false);
                        await acp_page.Navigation.PushAsync(lp_pdf);
                    }
                }
            }
            else
            {
                // The cp_local_server test runs only when the first two fail, and new Uri throws
                // if that setting is not an absolute URI.
                if ( (as_url.Contains("newsletter-host.example")) || (as_url.Contains("bulletin-app.example")) || (as_url.Contains(new Uri(cl_globals.cp_local_server).Host)) )
                {
                   
                    if ( as_url.Contains("?") )
                    {
                        as_url = as_url + "&";
                    }
                    else
                    {
                        as_url = as_url + "?";
                    }
                    string ls_id = System.Net.WebUtility.UrlEncode(cl_globals.cp_source_device_id);
                    as_url = as_url + "src=" + cl_globals.cp_source + "&did=" + ls_id;
                    // lo_news.url still holds the untouched URL from above, so it is refreshed for
                    // PageWeb to load the tagged one.
                    lo_news.url = as_url; 
                    
                }
                lp_pw = new PageWeb(lo_news, PageWeb.e_mode.direct);
                if ((Device.Idiom == TargetIdiom.Tablet) || (Device.Idiom == TargetIdiom.Desktop))
                {
                    PageMD lp_page = cl_globals.cp_md_page;
                    if (lp_page != null)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            lp_page.Detail = new NavigationPage(lp_pw);
                        }
                        else
                        {
                            lp_page.Detail = lp_pw;
                        }
                    }
                }
                else
                {
                    await acp_page.Navigation.PushAsync(lp_pw);
                }
            }

            return 0;
        }
    }
}
