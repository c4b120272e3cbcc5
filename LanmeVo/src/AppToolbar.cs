/*
 * Fills a page's toolbar with navigation buttons chosen by platform and device type. Each public
 * method decides which item orders to fill and sets navigation-bar options, then calls a protected
 * overload once per order. That overload builds a fresh list of items, stamps each with the order
 * and appends it to the page, so on non-iOS platforms the same buttons are added twice, as Primary
 * and as Secondary. The web toolbar keeps the given web view in a field, and the Back and Forward
 * buttons read that field when pressed.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace LanmeVo
{
    class AppToolbar
    {

        /// <summary>
        /// Set by the cf_set_web_toolbar overloads and read when Back or Forward is pressed; when
        /// both are set, the HybridWebView is used. Neither field is cleared, so a view from an
        /// earlier call stays in effect.
        /// </summary>
        HybridWebView iwv_web_hwv;
        WebViewEx iwv_web_wvx;

        /// <summary>
        /// Traced: an Android phone gets Primary and Secondary items; a non-iOS tablet or desktop
        /// also has its navigation bar hidden; an iOS phone gets Primary items plus the back-button
        /// settings; an iOS tablet gets Primary items only when ab_detail is true.
        /// </summary>
        public void cf_set_toolbar(Page ap_parent, bool ab_detail = false)
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                if (Device.RuntimePlatform != Device.iOS)
                {
                    NavigationPage.SetHasNavigationBar(ap_parent, false);
                }
            }
            if (Device.RuntimePlatform != Device.iOS || Device.Idiom == TargetIdiom.Phone ||
                (Device.RuntimePlatform == Device.iOS & ab_detail))
            {
                cf_set_toolbar(ap_parent, ToolbarItemOrder.Primary);
            }
            if (Device.RuntimePlatform != Device.iOS)
            {
                cf_set_toolbar(ap_parent, ToolbarItemOrder.Secondary);
            }
            else
            {
                // On iOS no Secondary items are added; the page instead shows its navigation bar
                // with a back button whose title is empty text.
                NavigationPage.SetHasBackButton(ap_parent, true);
                NavigationPage.SetHasNavigationBar(ap_parent, true);
                NavigationPage.SetBackButtonTitle(ap_parent, "");
            }
        }
        public void cf_set_web_toolbar(Page ap_parent, bool ab_pdf,
            ref HybridWebView awv_web, bool ab_clear)
        {
            // Stored before the items are built, because the Back and Forward handlers read the
            // field rather than this argument.
            iwv_web_hwv = awv_web;
            cf_set_web_toolbar_do(ap_parent, ab_pdf, ab_clear);
        }
        public void cf_set_web_toolbar(Page ap_parent, bool ab_pdf,
            ref WebViewEx awv_web, bool ab_clear)
        {
            iwv_web_wvx = awv_web;
            cf_set_web_toolbar_do(ap_parent, ab_pdf, ab_clear);
        }
        private void cf_set_web_toolbar_do(Page ap_parent, bool ab_pdf,
            bool ab_clear)
        {
            // Without ab_clear the items are appended to what the page already shows, so a second
            // call without clearing adds the buttons again.
            if (ab_clear)
            {
                ap_parent.ToolbarItems.Clear();
            }
            cf_set_web_toolbar(ap_parent, ab_pdf, ToolbarItemOrder.Primary);
            if (Device.RuntimePlatform != Device.iOS)
            {
                cf_set_web_toolbar(ap_parent, ab_pdf, 
                ToolbarItemOrder.Secondary);
            }
        }
        /// <summary>
        /// Always clears first; on iOS nothing is added back, so the page ends with an empty
        /// toolbar.
        /// </summary>
        public void cf_set_settings_toolbar(Page ap_parent)
        {
            ap_parent.ToolbarItems.Clear();
            if (Device.RuntimePlatform != Device.iOS)
            {
                cf_set_settings_toolbar(ap_parent, ToolbarItemOrder.Secondary);
            }
        }
        /// <summary>
        /// Uses the same platform rules as cf_set_toolbar but has no detail flag, so an iOS tablet
        /// or desktop gets no Primary items, only the back-button settings. The items here are just
        /// Add and Favourites.
        /// </summary>
        public void cf_set_passwords_toolbar(Page ap_parent)
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                if (Device.RuntimePlatform != Device.iOS)
                {
                    NavigationPage.SetHasNavigationBar(ap_parent, false);
                }
            }
            if (Device.RuntimePlatform != Device.iOS || Device.Idiom == TargetIdiom.Phone)
            {
                cf_set_passwords_toolbar(ap_parent, ToolbarItemOrder.Primary);
            }
            if (Device.RuntimePlatform != Device.iOS)
            {
                cf_set_passwords_toolbar(ap_parent, ToolbarItemOrder.Secondary);
            }
            else
            {
                NavigationPage.SetHasBackButton(ap_parent, true);
                NavigationPage.SetHasNavigationBar(ap_parent, true);
                NavigationPage.SetBackButtonTitle(ap_parent, "");
            }
        }
        /// <summary>
        /// Builds, in this order: Home on tablet or desktop, otherwise Info; then Settings; then
        /// Add and Favourites when adding is allowed. Each item is created with Default order and
        /// is restamped with atio at the end.
        /// </summary>
        protected void cf_set_toolbar(Page ap_parent, ToolbarItemOrder atio)
        {
            List<ToolbarItem> ali_tbi = new List<ToolbarItem>();
            string ls_colour = "";

            // Black title icons on a non-iOS platform pick the _b image variant, so the Home image
            // becomes the prefix followed by toolbar_home_b.png instead of toolbar_home.png.
            if (cl_globals.cp_title_icon_colour.Equals("black") && Device.RuntimePlatform != Device.iOS)
            {
                ls_colour = "_b";
            }
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                ali_tbi.Add(new ToolbarItem("Home", cl_globals.cp_image_prefix + "toolbar_home" + ls_colour + ".png", () =>
                {
                    // Pops all pages, then replaces the Detail of the master-detail page with a
                    // new summary page; on iOS the summary page is wrapped in a NavigationPage.
                    App.AppBase.cf_pop_all(null, 0);
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        cl_globals.cp_md_page.Detail = new NavigationPage(new PageSummary());
                    }
                    else
                    {
                        cl_globals.cp_md_page.Detail = new PageSummary();
                    }
                }, ToolbarItemOrder.Default, 0));
            }
            else
            {
                ali_tbi.Add(new ToolbarItem("Info", cl_globals.cp_image_prefix + "toolbar_info" + ls_colour + ".png", async () =>
                {
                    // An empty cp_csc blocks the pages that need a selection and shows a prompt to
                    // add one instead; Settings and Favourites use the same check.
                    if (cl_globals.cp_csc == "")
                    {
                        await cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "No " + cl_globals.cp_title_plural + " have been selected yet. Please press the + icon to select a " + cl_globals.cp_title_single + ".", "ok");
                    }
                    else
                    {
                        PageSummary lp_page = new PageSummary();
                        await cl_globals.cp_main_page.Navigation.PushAsync(lp_page);
                    }
                }, ToolbarItemOrder.Default, 0));
            }
            ali_tbi.Add(new ToolbarItem("Settings", cl_globals.cp_image_prefix + "toolbar_settings" + ls_colour + ".png", async () =>
            {
                if (cl_globals.cp_csc == "")
                {
                    await cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "No " + cl_globals.cp_title_plural + " have been selected yet. Please press the + icon to select a " + cl_globals.cp_title_single + ".", "ok");
                }
                else
                {
                    PageSettings lp_page = new PageSettings();
                    await cl_globals.cp_main_page.Navigation.PushAsync(lp_page);
                }
            }, ToolbarItemOrder.Default, 0));
            
            // Add and Favourites come last, after Settings.
            cf_get_add_fav_toolbar_items(ref ali_tbi, ls_colour);

            foreach (ToolbarItem lo_tbi in ali_tbi)
            {
                lo_tbi.Order = atio;
                ap_parent.ToolbarItems.Add(lo_tbi);
            }
        }
        /// <summary>
        /// Builds Back and Forward, plus an open or download button when ab_pdf is true.
        /// </summary>
        protected void cf_set_web_toolbar(Page ap_parent, bool ab_pdf,
            ToolbarItemOrder atio)
        {
            List<ToolbarItem> ali_tbi = new List<ToolbarItem>();
            string ls_colour = "";

            if (cl_globals.cp_title_icon_colour.Equals("black") && Device.RuntimePlatform != Device.iOS)
            {
                ls_colour = "_b";
            }
            ali_tbi.Add(new ToolbarItem("Back", cl_globals.cp_image_prefix + "toolbar_back" + ls_colour + ".png", () =>
            {
               // lb_go_back starts true, so for a page that is neither PageWebPDF nor PageWeb the
               // web view goes back. Each cast is tried in turn. Any exception, from the cast or
               // from cf_go_back, is swallowed and leaves the flag as it was, so the page type
               // that matches decides whether the view navigates.
               bool lb_go_back = true;
                PageWebPDF lp_pdf;
                PageWeb lp_web;
                try
                {
                    lp_pdf = (PageWebPDF)ap_parent;
                    lb_go_back = lp_pdf.cf_go_back();
                }
                catch (Exception ee)
                { }
                try
                {
                    lp_web = (PageWeb)ap_parent;
                    lb_go_back = lp_web.cf_go_back();
                }
                catch (Exception ee)
                { }

                if (lb_go_back)
                {
                    if (iwv_web_hwv != null)
                    {
                        iwv_web_hwv.GoBack();
                    }
                    else if (iwv_web_wvx!=null)
                    {
                        iwv_web_wvx.GoBack();
                    }
                }
                
            }, ToolbarItemOrder.Default, 0));
            ali_tbi.Add(new ToolbarItem("Forward", cl_globals.cp_image_prefix + "toolbar_forward" + ls_colour + ".png", () =>
            {
                if (iwv_web_hwv != null)
                {
                    iwv_web_hwv.GoForward();
                }
                else if (iwv_web_wvx != null)
                {
                    iwv_web_wvx.GoForward();
                }
            }, ToolbarItemOrder.Default, 0));
            if (ab_pdf)
            {
                string ls_btn_text = "Open";
                // The label is Download on Android API level 31 or higher and Open elsewhere; the
                // action is the same in both cases.
                if (Device.RuntimePlatform == Device.Android && DependencyService.Get<Icl_actions>().cf_get_api_version() >= 31)
                {
                    ls_btn_text = "Download";
                }
                ali_tbi.Add(new ToolbarItem(ls_btn_text, cl_globals.cp_image_prefix + "toolbar_share" + ls_colour + ".png", () =>
                {
                    PageWebPDF lp_pdf;
                    PageWeb lp_web;
                    try
                    {
                        lp_pdf = (PageWebPDF)ap_parent;
                        lp_pdf.cf_pdf_download();
                        // Returns after the first cast that works, so the download runs at most
                        // once. A download that cannot start is shown, not dropped with the cast.
                        return;
                    }
                    catch (InvalidCastException)
                    { }
                    catch (Exception ee)
                    {
                        cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, ee.Message, "ok");
                        return;
                    }
                    try
                    {
                        lp_web = (PageWeb)ap_parent;
                        lp_web.cf_pdf_download();
                        return;
                    }
                    catch (InvalidCastException)
                    { }
                    catch (Exception ee)
                    {
                        cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, ee.Message, "ok");
                    }
                }, ToolbarItemOrder.Default, 0));
            }
            foreach (ToolbarItem lo_tbi in ali_tbi)
            {
                lo_tbi.Order = atio;
                ap_parent.ToolbarItems.Add(lo_tbi);
            }
        }
        protected void cf_set_settings_toolbar(Page ap_parent,
            ToolbarItemOrder atio)
        {
            List<ToolbarItem> ali_tbi = new List<ToolbarItem>();
            string ls_colour = "";

            // Unlike the other builders, this one uses the _b variant on iOS too.
            if (cl_globals.cp_title_icon_colour.Equals("black"))
            {
                ls_colour = "_b";
            }
            // The only settings item, and it reuses the settings icon. Any failure is swallowed,
            // including a parent page that is not PageSettings.
            ali_tbi.Add(new ToolbarItem("Mark Unread Alerts As Read", cl_globals.cp_image_prefix + "toolbar_settings" + ls_colour + ".png", async () =>
            {
                try
                {
                    PageSettings ps = (PageSettings)ap_parent;
                    await ps.cf_reset_unread("");
                }
                catch (Exception ee)
                {
                   
                }
            }, ToolbarItemOrder.Default, 0));
            foreach (ToolbarItem lo_tbi in ali_tbi)
            {
                lo_tbi.Order = atio;
                ap_parent.ToolbarItems.Add(lo_tbi);
            }
        }
        protected void cf_set_passwords_toolbar(Page ap_parent,
            ToolbarItemOrder atio)
        {
            List<ToolbarItem> ali_tbi = new List<ToolbarItem>();
            string ls_colour = "";

            if (cl_globals.cp_title_icon_colour.Equals("black") && Device.RuntimePlatform != Device.iOS)
            {
                ls_colour = "_b";
            }
            // Adds only Add and Favourites; when cp_can_add is false, the page gets no items from
            // this method.
            cf_get_add_fav_toolbar_items(ref ali_tbi, ls_colour);


            foreach (ToolbarItem lo_tbi in ali_tbi)
            {
                lo_tbi.Order = atio;
                ap_parent.ToolbarItems.Add(lo_tbi);
            }
        }

        /// <summary>
        /// Appends to the caller's list and adds nothing when cp_can_add is false. Add has no
        /// cp_csc check, so it can be used before anything is selected.
        /// </summary>
        protected void cf_get_add_fav_toolbar_items(ref List<ToolbarItem> ali_tbi, string as_colour)
        {
            if (cl_globals.cp_can_add)
            {
                ali_tbi.Add(new ToolbarItem("Add", cl_globals.cp_image_prefix + "toolbar_add" + as_colour + ".png", async () =>
                {
                    PageAdd lp_page = new PageAdd();
                    await cl_globals.cp_main_page.Navigation.PushAsync(lp_page);
                }, ToolbarItemOrder.Default, 0));
                ali_tbi.Add(new ToolbarItem("Favourites", cl_globals.cp_image_prefix + "toolbar_lines" + as_colour + ".png", async () =>
                {
                    if (cl_globals.cp_csc == "")
                    {
                        await cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "No " + cl_globals.cp_title_plural + " have been selected yet. Please press the + icon to select a " + cl_globals.cp_title_single + ".", "ok");
                    }
                    else
                    {
                        PageFavourites lp_page = new PageFavourites();
                        await cl_globals.cp_main_page.Navigation.PushAsync(lp_page);
                    }
                }, ToolbarItemOrder.Default, 0));
            }
            

        }

    }
}
