/*
 * Carries out the app's external actions on Android by building implicit intents for email, phone
 * or SMS, web pages and arbitrary URLs, and map lookups. It also reads theme colours, the app
 * version and the API level, and requests runtime permissions. Every method uses the activity
 * stored in cl_push_droid.cp_context, so that property must be set before any call. Each launcher
 * first asks the package manager whether some app can handle the intent. If none can, it shows an
 * alert on cl_globals.cp_main_page instead of starting it.
 */
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using LanmeVo.Droid;
using System;
using Xamarin.Forms;
using System.Text.RegularExpressions;

[assembly: Xamarin.Forms.Dependency(typeof(cl_actions_droid))]

namespace LanmeVo.Droid {
    /// <summary>
    /// Registered with DependencyService through the assembly attribute; HybridWebViewClient
    /// obtains it through Icl_actions.
    /// </summary>
    class cl_actions_droid:Icl_actions
    {
        public void cf_action_email(string as_to, string as_subject, string as_body, bool ab_html)
        {
            string ls_uri;
            Intent laco_email_intent;
            // v6.226
            ls_uri = "mailto:" + as_to;
            // ACTION_SENDTO with a mailto: URI limits the handlers to email apps. The address is
            // appended to the scheme unencoded.
            laco_email_intent = new Intent(Intent.ActionSendto);
            laco_email_intent.SetData(Android.Net.Uri.Parse(ls_uri));
            laco_email_intent.PutExtra(Intent.ExtraSubject, as_subject);
            laco_email_intent.PutExtra(Intent.ExtraText, as_body);
            // With ab_html the same body is also sent as HTML text, alongside the plain text
            // extra.
            if (ab_html)
                laco_email_intent.PutExtra(Intent.ExtraHtmlText, as_body);

            PackageManager laco_package_manager = cl_push_droid.cp_context.PackageManager;
            // ResolveActivity returns null when no installed app handles the intent. Starting it
            // anyway would throw ActivityNotFoundException, so an alert is shown instead.
            if (laco_email_intent.ResolveActivity(laco_package_manager) != null)
            {
                cl_push_droid.cp_context.StartActivity(laco_email_intent);
            }
            else
            {
                cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "No Email app could be found.", "ok");
            }
        }

        public void cf_action_phone(string as_number, bool ab_prefix_included = false)
        {
            // v6.250
            string ls_uri = "";
            // With ab_prefix_included, the scheme is taken from the input up to and including the
            // first colon. For example, "sms:+44 (0)7700 123" gives the prefix sms:, and the digit
            // filter then turns it into sms:+4407700123.
            if(ab_prefix_included) {
                int li_pos = as_number.IndexOf(":");
                // If there is no colon, the prefix stays empty and the URI is only the filtered
                // digits.
                if(li_pos >= 0) {
                    ls_uri = as_number.Substring(0, li_pos+1);
                }
            } else {
                ls_uri = "tel:";
            }
            // Every character except digits and + is removed from the whole input, so the letters
            // and colon of a copied scheme are not repeated.
            ls_uri += Regex.Replace(as_number ?? "", @"[^\d+]", "");

            // ACTION_VIEW on a tel: URI opens the dialler with the number filled in rather than
            // placing the call.
            Intent laco_phone_intent = new Intent(Intent.ActionView);
            laco_phone_intent.SetData(Android.Net.Uri.Parse(ls_uri));
            PackageManager laco_package_manager = cl_push_droid.cp_context.PackageManager;
            if(laco_phone_intent.ResolveActivity(laco_package_manager) != null) {
                cl_push_droid.cp_context.StartActivity(laco_phone_intent);
            } else {
                cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "No phone could be found.", "ok");
            }
            return;
        }

        public void cf_action_webpage(string as_url)
        {
            // v6.219
            as_url = ((as_url.IndexOf("http") == -1) ? "http://":"") + as_url;
            Intent laco_url_intent = new Intent(Intent.ActionView);
            laco_url_intent.SetData(Android.Net.Uri.Parse(as_url));
            PackageManager laco_package_manager = cl_push_droid.cp_context.PackageManager;
            if (laco_url_intent.ResolveActivity(laco_package_manager) != null)
            {
                cl_push_droid.cp_context.StartActivity(laco_url_intent);
            }
            else
            {
                cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "No Browser could be found.", "ok");
            }
        }

        public void cf_action_map(string as_address1, string as_address2)
        {
            // v6.161
            string ls_uri;
            Intent laco_maps_intent;
            // The geo: URI with 0,0 and a q query asks for a search on the first address line
            // only. SetPackage limits the intent to that one maps app.
            ls_uri = "geo:0,0?q=" + as_address1;
            laco_maps_intent = new Intent(Intent.ActionView);
            laco_maps_intent.SetData(Android.Net.Uri.Parse(ls_uri));
            laco_maps_intent.SetPackage("com.google.android.apps.maps");
            PackageManager laco_package_manager = cl_push_droid.cp_context.PackageManager;
            if(laco_maps_intent.ResolveActivity(laco_package_manager) != null) {
                cl_push_droid.cp_context.StartActivity(laco_maps_intent);
            } else {
                // Fallback when that app is missing: a web maps search with both address lines
                // joined by a space. Here StartActivity is tried directly, and a failure shows the
                // alert.
                ls_uri = "http://maps.google.com?q=" + as_address1 + " " + as_address2;
                laco_maps_intent = new Intent(Intent.ActionView);
                laco_maps_intent.SetData(Android.Net.Uri.Parse(ls_uri));
                try {
                    cl_push_droid.cp_context.StartActivity(laco_maps_intent);
                } catch(Exception) {
                    cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "No Maps app could be found.", "ok");             
                }
            }
            return;
        }
        public void cf_action_url(string as_url)
        {
            // v6.219
            Intent laco_url_intent = new Intent(Intent.ActionView);
            // Unlike cf_action_webpage, the URL is parsed as given, with no scheme added.
            laco_url_intent.SetData(Android.Net.Uri.Parse(as_url));
            PackageManager laco_package_manager = cl_push_droid.cp_context.PackageManager;
            if (laco_url_intent.ResolveActivity(laco_package_manager) != null)
            {
                cl_push_droid.cp_context.StartActivity(laco_url_intent);
            }
            else
            {
                cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, "No external application could be found.", "ok");
            }
        }
        public void cf_set_home_icon(bool ab_show)
        {
        }
        /// <summary>
        /// Reads the theme's colorPrimary from the activity. GetColor falls back to 0 when the
        /// attribute is missing, which comes out black. Alpha is dropped by FromRgb, so a
        /// half-transparent 0x80FF0000 comes back as opaque red.
        /// </summary>
        public Color cf_get_colour_primary()
        {
            // v6.247
            // as per styles.xml
            int[] l_ints = new int[] { Android.Resource.Attribute.ColorPrimary };
            Android.Content.Res.TypedArray l_array_typedArray = cl_push_droid.cp_context.ObtainStyledAttributes(l_ints);
            int l_color = l_array_typedArray.GetColor(0, 0);
            // Recycle hands the TypedArray back to the system, so it must come after GetColor. The
            // array is not touched afterwards.
            l_array_typedArray.Recycle();

            Android.Graphics.Color l_and_col = new Android.Graphics.Color(l_color);
            Color l_forms_col = Color.FromRgb(l_and_col.R, l_and_col.G, l_and_col.B);
            return l_forms_col;
        }

        public Color cf_get_colour_secondary()
        {
            // v6.250
            // as per style.xml
            int[] l_ints = new int[] { Android.Resource.Attribute.ColorSecondary };
            // Same conversion as cf_get_colour_primary, reading colorSecondary.
            Android.Content.Res.TypedArray l_array_typedArray = cl_push_droid.cp_context.ObtainStyledAttributes(l_ints);
            int l_color = l_array_typedArray.GetColor(0, 0);
            l_array_typedArray.Recycle();

            Android.Graphics.Color l_and_col = new Android.Graphics.Color(l_color);
            Color l_forms_col = Color.FromRgb(l_and_col.R, l_and_col.G, l_and_col.B);
            return l_forms_col;
        }

        public Color cf_get_colour_button()
        {
            // v6.215
            int[] l_ints = new int[] { Android.Resource.Attribute.ColorAccent };
            // Same conversion again, reading colorAccent, so a missing attribute also yields
            // black.
            Android.Content.Res.TypedArray l_array_typedArray = cl_push_droid.cp_context.ObtainStyledAttributes(l_ints);
            int l_color = l_array_typedArray.GetColor(0, 0);
            l_array_typedArray.Recycle();

            Android.Graphics.Color l_and_col = new Android.Graphics.Color(l_color);
            Color l_forms_col = Color.FromRgb(l_and_col.R, l_and_col.G, l_and_col.B);
            return l_forms_col;
        }

        public void cf_set_app_colours(NavigationPage ap_nav)
        {
            // v6.250
        }

        public string cf_get_version_name()
        {
            // v6.247
            string ls_version;
            // The version name comes from the app's own package info; flag 0 asks for no extra
            // data.
            PackageInfo laco_info = cl_push_droid.cp_context.PackageManager.GetPackageInfo(cl_push_droid.cp_context.PackageName, 0);
            ls_version = laco_info.VersionName;
            return ls_version;
        }

        public int cf_get_api_version()
        {
            // SdkInt is cast to its API number, e.g. 33 on Android 13.
            return (int)Build.VERSION.SdkInt;
        }

        /// <summary>
        /// Request code 1 identifies the answer in the activity's permission result callback. The
        /// notification and media read permissions named here exist from API 33.
        /// </summary>
        public void cf_setup_permissions()
        {
            // make sure settings permit requests to appear
            cl_push_droid.cp_context.RequestPermissions(new string[] {
        Android.Manifest.Permission.PostNotifications,
        Android.Manifest.Permission.ReadMediaImages, Android.Manifest.Permission.ReadMediaVideo }, 1);
        }
    }
}
