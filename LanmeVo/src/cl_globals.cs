using System;
using Xamarin.Forms;

namespace LanmeVo
{
    public static class cl_globals //this is a static class so no instances of it. it holds the global settings for the program that can be viewed or altered from anywhere in the code
    {
        /// <summary>
        /// Every cp_url_* and heartbeat property checks this on each read, so changing it at run
        /// time at once switches both the server addresses and which set of heartbeat values is
        /// seen.
        /// </summary>
        public static bool ib_live = true; //set this to false to point to local web service
        /// <summary>
        /// These x-prefixed addresses are used only when ib_live is false.
        /// </summary>
        static string xis_local_server = "http://192.168.15.2"; //address of the local web service (cp_local_server); add the port when not running on port 80, e.g. http://127.0.0.1:5080
        static string xis_urla { get { return xis_local_server + "/enews/action.aspx?"; } }
        static string xis_urle { get { return xis_local_server + "/enews/viewemail.aspx?"; } }
        static string xis_urlf { get { return xis_local_server + "/enews/viewfile.aspx?"; } }
        static string xis_urlp { get { return xis_local_server + "/enews/pdfjs/web/viewer.html?file="; } }
        static string xis_urlp2 = "http://localhost:50042/image/pdf?url=";
		static string xis_csn = "";
		static string xis_csi = "";
		static string xis_csc = "";
        static string xis_csc_base = "";
        static string xis_csn_base = "";

		public static string is_log = "Log: ";

		/// <summary>
		/// These addresses are used only when ib_live is true. The a, e and f addresses end in
		/// "&amp;" or "?" so that query pairs can be added straight after them.
		/// </summary>
		static string is_urla = "https://enews-host.example/ws/1.0/action.aspx?key=YOUR_API_KEY&";
        static string is_urle = "https://enews-host.example/ws/1.0/viewemail.aspx?key=YOUR_API_KEY&";
        static string is_urlf = "https://enews-host.example/ws/1.0/viewfile.aspx?key=YOUR_API_KEY&";
        static string is_urlp = "https://enews-host.example/ws/1.0/pdfjs/web/viewer.html?file=";
        static string is_urlp2 = "https://enews-host.example/ws/1.0/image/pdf?url=";

        static string is_csn = ""; //heartbeat for tablet when last contacted owsi and ownd.
		static string is_csi = "";
        static string is_csc = "";
        static string is_csc_base = "";//heartbeat for tablet used when processing books.
        static string is_csn_base = "";//heartbeat for tablet used when processing books.
        static int ii_push_unread = 0; //used to hold normal local notification count
        static bool ib_refresh_books = false; //used to see when to refresh when returning from mvf
        static bool ib_can_add = true;
        static bool ib_is_linked = false;
        static bool ib_show_about = true;
        static bool ib_show_summary_name = true;
        static bool ib_full_size_summary_logo = false;
        static string is_summary_icon_colour = "white";
        static string is_title_icon_colour = "white";

        //Colouring
        static bool ib_custom = false;

        //Local stored preferences for moving from old tokens
        static string is_old_token_preferences_found = "";

        // PUSH
        static Color ic_push_background = Color.FromRgb(140,200,255);
        static Color ic_push_text = Color.FromRgb(0,0,0);

        //LIST VIEW
        static Color ic_list = Color.FromRgb(255,255,255);
		static Color ic_list_header = Color.FromRgb(255, 255, 255);

        //TEXTS
        static Color ic_summary_title = Color.FromRgb(255, 255, 255);
        static Color ic_summary_title_dark = Color.FromRgb(204, 204, 204);
        static Color ic_summary_text = Color.FromRgb(255, 255, 255);
        static Color ic_summary_text_dark = Color.FromRgb(204, 204, 204);
        static Color ic_text = Color.FromRgb(0, 0, 0);
        static Color ic_text_black = Color.FromRgb(0,0,0);
        static Color ic_separator_color = Color.FromRgb(210, 210, 210);

        public static Page cp_main_page { get; set; } //initial page that we are on
        public static PageMD cp_md_page { get; set; } //master detail page that contains our master and detail navigation pages
        public static NavigationPage cp_nav_page { get; set; } //the first page in the detail navigation page we use to push pages on the stack
        public static bool cp_live { get { return ib_live; } } //bool to see if we are going to live uri or local uri
        public static string cp_local_server { get { return xis_local_server; } set { xis_local_server = value; } } //root of the local web service used when ib_live is false
        /// <summary>
        /// Only the live address is rewritten for the "galdetotest" app: "/1.0/" becomes
        /// "/0.0/", so ".../ws/1.0/action.aspx?" is read as ".../ws/0.0/action.aspx?". The local
        /// addresses are never rewritten. Equals throws if cp_app has been set to null.
        /// </summary>
        public static string cp_url_a { get { if (ib_live) return (cp_app.Equals("galdetotest") ? is_urla.Replace("/1.0/","/0.0/"):is_urla); else return xis_urla; } } //selects the correct root uri for the webserver depending on the setting above ib_live
        public static string cp_url_e { get { if (ib_live) return (cp_app.Equals("galdetotest") ? is_urle.Replace("/1.0/","/0.0/"):is_urle); else return xis_urle; } } //The point for processEmailRequests
        public static string cp_url_f { get { if (ib_live) return (cp_app.Equals("galdetotest") ? is_urlf.Replace("/1.0/","/0.0/"):is_urlf); else return xis_urlf; } } //The point for processFileRequests
        public static string cp_url_p { get { if (ib_live) return (cp_app.Equals("galdetotest") ? is_urlp.Replace("/1.0/","/0.0/"):is_urlp); else return xis_urlp; } } //The point for viewemail.aspx pdfs
        public static string cp_url_p2 { get { if (ib_live) return (cp_app.Equals("galdetotest") ? is_urlp2.Replace("/1.0/","/0.0/"):is_urlp2); else return xis_urlp2; } } //The point for pdfbookmarks books that are stored remotely
        public static string cp_csn { get { if (ib_live) return is_csn; else return xis_csn; } set { if (ib_live) is_csn = value; else xis_csn = value; } }
        public static string cp_csi { get { if (ib_live) return is_csi; else return xis_csi; } set { if (ib_live) is_csi = value; else xis_csi = value; } }
        public static string cp_csc { get { if (ib_live) return is_csc; else return xis_csc; } set { if (ib_live) is_csc = value; else xis_csc = value; } }
        /// <summary>
        /// One letter per platform, taken from App.AppSettings.cp_device. iOS is split by idiom, so
        /// an iPad gives "P" and an iPhone gives "I". Any string that is not known, UWP included,
        /// falls through to "M", so this is never empty.
        /// </summary>
        public static string cp_source 
        { 
            get 
            { 
                string ls_source = "";
                if (App.AppSettings.cp_device == "Android") { ls_source = "G"; }
                else if (App.AppSettings.cp_device == "iOS") 
                {
                    if (Device.Idiom == TargetIdiom.Tablet) { ls_source = "P"; }
                    else { ls_source = "I"; }
                }
                else if (App.AppSettings.cp_device == "UWP") { ls_source = "M"; }
                else {ls_source = "M";} //must have found a windows phone or other identifier. device /source will not be correct for processing book and entitlements
                return ls_source;
            } 
        } //The source. G = google, I = iOS phone, P = iOS tablet, M = Windows
        /// <summary>
        /// Unlike cp_source, this can be empty. It is empty for any idiom other than tablet,
        /// desktop or phone, for example a watch or TV.
        /// </summary>
        public static string cp_source_type //The source's device type. T = tablet, D = desktop, P = phone, otherwise empty
        {
            get
            {
                string ls_type = "";
                if (Device.Idiom == TargetIdiom.Tablet) ls_type = "T";
                else if (Device.Idiom == TargetIdiom.Desktop) ls_type = "D";
                else if (Device.Idiom == TargetIdiom.Phone) ls_type = "P";
                return ls_type;
            }
        }
        
		/// <summary>
		/// A null value is kept as "", so readers can join or compare the id without a null check.
		/// </summary>
		public static string cp_device_id { get { return is_device_id ?? ""; } set { is_device_id = value ?? ""; } } //The device id. UniqueID or playerID
		public static int cp_push_device_id { get { return ii_push_device_id; } set { ii_push_device_id = value; } }
        /// <summary>
        /// The source letter is put in front of the id, so an Android device with id "abc" gives
        /// "Gabc". With no id set the result is just the letter, because cp_device_id never returns
        /// null.
        /// </summary>
        public static string cp_source_device_id { get { return cp_source + cp_device_id;} } //the source and the device id together
        /// <summary>
        /// A negative count is clamped to 0, so lowering the count past zero can never make it go
        /// below zero.
        /// </summary>
        public static int cp_push_unread { get { return ii_push_unread; } set { if (value < 0) value = 0; ii_push_unread = value; } }
        public static bool cp_refresh_books { get { return ib_refresh_books; } set { ib_refresh_books = value; } }
        public static bool cp_full_size_summary_logo { get { return ib_full_size_summary_logo; } set { ib_full_size_summary_logo = value; } }
        public static string cp_summary_icon_colour { get { return is_summary_icon_colour; } set { is_summary_icon_colour = value; } }
        public static string cp_title_icon_colour { get { return is_title_icon_colour; } set { is_title_icon_colour = value; } }

        /// <summary>
        /// On iOS and UWP image file names need the "Images/" folder in front, so "logo.png"
        /// becomes "Images/logo.png". On other platforms the name is used as it is.
        /// </summary>
        public static string cp_image_prefix { get { if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP) return ("Images/"); return ""; } }

        //Colouring
        public static bool cp_custom { get { return ib_custom; } set { ib_custom = value; } }

        /// <summary>
        /// The three pushed values and cp_last_password turn null into "" both when set and when
        /// read, so they are never null even before the first set.
        /// </summary>
        public static string cp_pushed_cc { get { return (is_pushed_cc ?? "");} set {is_pushed_cc = value  ?? "";} } //store details of push message to be inserted into enewstoken
        public static string cp_pushed_ab { get { return (is_pushed_ab ?? "");} set {is_pushed_ab = value ?? "";} } //store details of push message to be inserted into enewstoken
        public static string cp_pushed_eid { get { return (is_pushed_eid ?? "");} set {is_pushed_eid = value ?? "";} } //store details of push message to be inserted into enewstoken
        public static string cp_last_password { get { return (is_last_password ?? ""); } set { is_last_password = value ?? ""; } } //store password for entitlement exercises
        public static int cp_push_version { get { return ii_push_version; } set { ii_push_version = value; } }

        /// <summary>
        /// Like cp_csn, cp_csi and cp_csc, this reads and writes a separate store for live and
        /// local, so a value set before ib_live changes is not seen after the change.
        /// </summary>
        public static string cp_csn_base { get { if (ib_live) return is_csn_base; else return xis_csn_base; } set { if (ib_live) is_csn_base = value; else xis_csn_base = value; } } //Hold the folder name defined when processing  a book -= normally timestamp
        public static string cp_csc_base { get { if (ib_live) return is_csc_base; else return xis_csc_base; } set { if (ib_live) is_csc_base = value; else xis_csc_base = value; } } //Hold the folder name defined when processing  a book -= normally timestamp

        //user permissions
        public static bool cp_can_add { get { return ib_can_add; } set { ib_can_add = value; } } //Can the user edit the enews tokens?
        public static bool cp_is_linked { get { return ib_is_linked; } set {ib_is_linked = value; } }
        public static bool cp_show_about { get {return ib_show_about;} set { ib_show_about = value; } }
        public static bool cp_show_summary_name { get {return ib_show_summary_name;} set { ib_show_summary_name = value; } }

        //app group that we are in
        public static string cp_app_group { get { return is_app_group; } set { is_app_group = value; } }

		/// <summary>
		/// This field is also read by cp_app_group, which is declared above it. Static field
		/// starting values run in the order they are written, not the order of use.
		/// </summary>
		static string is_app_group = "";
        /// <summary>
        /// The default is "enews". Setting this to "galdetotest" sends all live addresses to
        /// the /0.0/ path.
        /// </summary>
        static string is_app = "enews"; //Default option
        public static string cp_app { get { return is_app; } set { is_app = value; } }
        /// <summary>
        /// This follows cp_source, so it is 2 only when cp_device is "Android". Any change to the
        /// source letters must keep "G" for Android or this drops to 1.
        /// </summary>
        public static int cp_push_version_current //for now google has a newer push version and all else are one. This is determined by the device being used.
        {
            get
            {
                if (cp_source == "G") {return 2;}
                else {return 1;}
            }
        }
        public static string cp_old_preferences_found { get { return is_old_token_preferences_found; } set { is_old_token_preferences_found = value; } }

        public static Color cp_c_push_background { get { return ic_push_background; } set { ic_push_background = value; } }
        public static Color cp_c_push_text { get { return ic_push_text; } set { ic_push_text = value; } }
        
        public static Color cp_c_list { get { return ic_list; } set { ic_list = value; } }
		public static Color cp_c_list_header { get { return ic_list_header; } set { ic_list_header = value; } }
        
        //Text
        public static Color cp_c_summary_title { get { return ic_summary_title; } set { ic_summary_title = value; } }
        public static Color cp_c_summary_title_dark { get { return ic_summary_title_dark; } set { ic_summary_title_dark = value; } }
        public static Color cp_c_summary_text { get { return ic_summary_text; } set { ic_summary_text = value; } }
        public static Color cp_c_summary_text_dark { get { return ic_summary_text_dark; } set { ic_summary_text_dark = value; } }
        public static Color cp_c_text { get { return ic_text; } set { ic_text = value; } }
        public static Color cp_c_text_black { get { return ic_text_black; } set { ic_text_black = value; } }
        /// <summary>
        /// This is worked out from ic_text on each read, so it keeps up when cp_c_text changes.
        /// Black at half alpha stays black with alpha 0.5.
        /// </summary>
        public static Color cp_c_text_50 { get { return ic_text.MultiplyAlpha(0.5); } }
        public static Color cp_c_text_black_50 { get { return ic_text_black.MultiplyAlpha(0.5); } }
		public static Color cp_c_separator_color { get { return ic_separator_color; } set { ic_separator_color = value; } }

        /// <summary>
        /// The title, name, web and phone fields have no starting value, so they are null until
        /// something sets them.
        /// </summary>
        public static string cp_title_single { get { return is_title_single; } set { is_title_single = value; } }
        public static string cp_title_your { get { return is_title_your; } set { is_title_your = value; } }
        /// <summary>
        /// Only the first character is upper-cased, so "your" gives "Your". Null or "" are returned
        /// as they are, so Substring is never called on them. The setter writes the same field as
        /// cp_title_your.
        /// </summary>
        public static string cp_title_Your { get { if (string.IsNullOrEmpty(is_title_your)) return is_title_your; return is_title_your.Substring(0,1).ToUpper() + is_title_your.Substring(1); } set { is_title_your = value; } }
        public static string cp_title_plural { get { return is_title_plural; } set { is_title_plural = value; } }

        public static string cp_app_name { get { return is_app_name; } set { is_app_name = value; } }
        public static string cp_app_web { get { return is_app_web; } set { is_app_web = value; } }
        public static string cp_app_phone_au { get { return is_app_phone_au; } set { is_app_phone_au = value; } }
        public static string cp_app_phone_us { get { return is_app_phone_us; } set { is_app_phone_us = value; } }
        public static string cp_app_phone_nz { get { return is_app_phone_nz; } set { is_app_phone_nz = value; } }
        public static string cp_app_phone_uk { get { return is_app_phone_uk; } set { is_app_phone_uk = value; } }
        static string is_title_single;
        static string is_title_your;
        static string is_title_plural;
        static string is_app_name;
        static string is_app_web;
        static string is_app_phone_au;
        static string is_app_phone_us;
        static string is_app_phone_nz;
        static string is_app_phone_uk;

		//Dynamic constraints - refer to cellview. dummylabel & each page.
		static int LV_RowHeight = 44;
		static int LV_CellMiddle = 11;
		static int LV_TextNormal = 14;
		static int LV_TextSmall = 11;
		static int LV_TextSmaller = 9;

        //Makes tweaks to spacing to allow for care needed on some platforms
        public static int cp_LV_RowHeight { get { return LV_RowHeight; } }
        /// <summary>
        /// On iOS this gives 13 in place of 11. The other LV sizes are the same on every platform.
        /// </summary>
        public static int cp_LV_CellMiddle { get { if (Device.RuntimePlatform == Device.iOS) return LV_CellMiddle+2; return LV_CellMiddle; } }
        public static int cp_LV_TextSizeNormal { get { return LV_TextNormal;} }
        public static int cp_LV_TextSizeSmall { get { return LV_TextSmall;} }
        public static int cp_LV_TextSizeSmaller { get { return LV_TextSmaller;} }
        public static int cp_LV_IconOffsetY { get { if (Device.RuntimePlatform == Device.iOS) return +0; else if (Device.RuntimePlatform == Device.UWP) return 0; return 0; } }
        /// <summary>
        /// This is an extra column width used on UWP only. It is 0 everywhere else.
        /// </summary>
        public static int cp_LV_PaddingColumnWidth { get { if (Device.RuntimePlatform == Device.UWP) return 14; return 0; } }

		static string is_pushed_cc;
        static string is_pushed_ab;
        static string is_pushed_eid;
        static string is_last_password;
        static int ii_push_version;
		static string is_device_id;
		static int ii_push_device_id;
	}
}
