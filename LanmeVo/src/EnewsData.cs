using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace LanmeVo
{
    /// <summary>
    /// Requests to the eNews web service: GETs on cl_globals.cp_url_a + "a=action&amp;...", each with
    /// the school (c), device id (did), push device id (pdid) and source (src). Replies are XML; a
    /// reply whose root is "error", or a failed request, throws cl_exception.
    /// </summary>
    public class EnewsData
    {
        static readonly HttpClient io_http = new HttpClient();
        static readonly Dictionary<string, string> im_cache = new Dictionary<string, string>();
        static readonly Dictionary<string, string> im_last_error = new Dictionary<string, string>();

        /// <summary>
        /// true: a list already fetched from the same address is reused; false: asks again.
        /// </summary>
        public bool cp_cache { get; set; } = true;

        public Task<customers> cf_get_customers(string as_search) { return cf_get<customers>("get_customers", "&s=" + cf_escape(as_search)); }
        /// <summary>
        /// The schools linked to the old device id in cl_globals.cp_old_preferences_found.
        /// </summary>
        public Task<customers> cf_get_customers_by_device(int ai_records) { return cf_get<customers>("get_customers_by_device", "&odid=" + cf_escape(cl_globals.cp_old_preferences_found) + "&n=" + ai_records); }
        /// <summary>
        /// Registers the push device for the school's publications: "0", "-37" (the school has a
        /// password) or an error text.
        /// </summary>
        public Task<string> cf_set_settings_by_customer(CustomerModel am_customer, string as_token_identifier) { return cf_result(cf_url("set_settings_by_customer", "&t=" + cf_escape(as_token_identifier), am_customer.code)); }
        /// <summary>
        /// Sends the stored school password; without the right one the reply is only the -37 entry.
        /// </summary>
        public Task<books> cf_get_books() { return cf_get<books>("get_books", "&pw=" + cf_escape(App.AppSettings.cf_get_customer(cl_globals.cp_csc)?.password)); }
        public Task<calendar> cf_get_app_section_calendar(int ai_section_id) { return cf_get<calendar>("get_app_section_calendar", "&s=" + ai_section_id); }
        public Task<client_details> cf_get_customer_details() { return cf_get<client_details>("get_customer_details", ""); }
        public Task<summaries> cf_get_summary() { return cf_get<summaries>("get_summary", ""); }

        /// <summary>
        /// "U": this device's unread count, kept in cp_push_unread and shown on the badge; "DID":
        /// how many schools the old device id as_id has. 0 when the service does not answer.
        /// </summary>
        public async Task<int> cf_get_unread(string as_id, string as_source, string as_type)
        {
            int li_count;
            try
            {
                int.TryParse(await cf_result(cf_url("get_unread", "&id=" + cf_escape(as_id) + "&t=" + cf_escape(as_type), null, as_source)), out li_count);
            }
            catch (cl_exception)
            {
                return 0;
            }
            if (as_type == "U")
            {
                cl_globals.cp_push_unread = li_count;
                App.AppPush.cf_set_badge(li_count);
            }
            return li_count;
        }

        /// <summary>
        /// "Y" or "N"; as_pid is the password id, as_type "CUST" (school) or "AB" (publication).
        /// </summary>
        public Task<string> cf_check_password(string as_pid, string as_password, string as_type) { return cf_result(cf_url("check_password", "&pid=" + cf_escape(as_pid) + "&pw=" + cf_escape(as_password) + "&t=" + cf_escape(as_type))); }
        public Task<Dictionary<string, string>> cf_ins_device(string as_token, string as_source) { return cf_device("cf_ins_device", cf_url("ins_device", "&token=" + cf_escape(as_token), null, as_source)); }
        public Task<Dictionary<string, string>> cf_set_device(int ai_push_device_id, string as_token, string as_source) { return cf_device("cf_set_device", cf_url("set_device", "&id=" + ai_push_device_id + "&token=" + cf_escape(as_token), null, as_source)); }

        /// <summary>
        /// Shows the error the method last recorded (a service that could not be reached) and clears
        /// it: 1 when shown, else 0.
        /// </summary>
        public int cf_display_last_error(string as_method)
        {
            string ls_error;
            lock (im_last_error)
            {
                if (!im_last_error.TryGetValue(as_method, out ls_error) || string.IsNullOrEmpty(ls_error)) return 0;
                im_last_error.Remove(as_method);
            }
            _ = cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, ls_error, "ok");
            return 1;
        }

        // For the screens
        /// <summary>
        /// Newest first; a protected publication with a wrong password throws cl_exception.
        /// </summary>
        public Task<newsletters> cf_get_newsletters(int ai_address_books_id, string as_password) { return cf_get<newsletters>("get_newsletters", "&ab=" + ai_address_books_id + "&pw=" + cf_escape(as_password)); }
        public Task<app_items> cf_get_app_section_items(int ai_app_sections_id) { return cf_get<app_items>("get_app_section_items", "&s=" + ai_app_sections_id); }
        /// <summary>
        /// Always asks the service, so a change just saved is seen.
        /// </summary>
        public async Task<push_settings> cf_get_push_settings(string as_customer_code) { return cf_read<push_settings>(await cf_fetch(cf_url("get_push_settings", "", as_customer_code), false)); }
        /// <summary>
        /// "0" or an error text (also when the service does not answer).
        /// </summary>
        public Task<string> cf_set_push_setting(string as_customer_code, int ai_address_books_id, bool ab_push) { return cf_result_text(cf_url("set_push_setting", "&ab=" + ai_address_books_id + "&push=" + (ab_push ? "Y" : "N"), as_customer_code)); }
        /// <summary>
        /// Marks this device's unread newsletters of the school read ("" = every school): "0" or an
        /// error text (also when the service does not answer).
        /// </summary>
        public Task<string> cf_reset_unread(string as_customer_code) { return cf_result_text(cf_url("reset_unread", "", as_customer_code)); }

        static string cf_escape(string as_value) { return Uri.EscapeDataString(as_value ?? ""); }

        static string cf_url(string as_action, string as_params, string as_code = null, string as_source = null)
        {
            return cl_globals.cp_url_a + "a=" + as_action + "&c=" + cf_escape(as_code ?? cl_globals.cp_csc) + "&did=" + cf_escape(cl_globals.cp_device_id) +
                "&pdid=" + cl_globals.cp_push_device_id + "&src=" + cf_escape(as_source ?? cl_globals.cp_source) + as_params;
        }

        async Task<T> cf_get<T>(string as_action, string as_params)
        {
            return cf_read<T>(await cf_fetch(cf_url(as_action, as_params), true));
        }

        static T cf_read<T>(string as_xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(as_xml));
        }

        /// <summary>
        /// The reply's text; lists (ab_list) go through the cache.
        /// </summary>
        async Task<string> cf_fetch(string as_url, bool ab_list)
        {
            string ls_xml;
            XElement lx_root;
            lock (im_cache)
            {
                if (ab_list && cp_cache && im_cache.TryGetValue(as_url, out ls_xml)) return ls_xml;
            }
            try
            {
                ls_xml = await io_http.GetStringAsync(as_url);
                lx_root = XElement.Parse(ls_xml);
            }
            catch (Exception le)
            {
                throw new cl_exception(le.Message);
            }
            if (lx_root.Name.LocalName == "error") throw new cl_exception(lx_root.Value);
            if (ab_list)
                lock (im_cache) { im_cache[as_url] = ls_xml; }
            return ls_xml;
        }

        async Task<string> cf_result(string as_url)
        {
            return XElement.Parse(await cf_fetch(as_url, false)).Value;
        }

        async Task<string> cf_result_text(string as_url)
        {
            try
            {
                return await cf_result(as_url);
            }
            catch (cl_exception le)
            {
                return le.Message;
            }
        }

        /// <summary>
        /// Keys did, error ("" when none) and ws_ok ("Y" when the service answered). A new did is
        /// kept in cp_push_device_id and saved; a request failure is recorded for as_method.
        /// </summary>
        static async Task<Dictionary<string, string>> cf_device(string as_method, string as_url)
        {
            Dictionary<string, string> lm_result = new Dictionary<string, string> { { "did", "" }, { "error", "" }, { "ws_ok", "N" } };
            XElement lx_reply;
            try
            {
                lx_reply = XElement.Parse(await io_http.GetStringAsync(as_url));
            }
            catch (Exception le)
            {
                lm_result["error"] = le.Message;
                lock (im_last_error) { im_last_error[as_method] = le.Message; }
                return lm_result;
            }
            lock (im_last_error) { im_last_error.Remove(as_method); }
            lm_result["ws_ok"] = "Y";
            lm_result["did"] = (string)lx_reply.Element("did") ?? "";
            lm_result["error"] = lx_reply.Name.LocalName == "error" ? lx_reply.Value : ((string)lx_reply.Element("error") ?? "");
            int li_did;
            if (lm_result["error"] == "" && int.TryParse(lm_result["did"], out li_did) && li_did > 0)
            {
                cl_globals.cp_push_device_id = li_did;
                App.AppSettings.cf_save_settings();
            }
            return lm_result;
        }
    }
}
