/*
 * Declares the operations that shared code asks each platform to perform. They cover starting
 * outside actions such as mail, calls, web pages and maps, giving theme colours and applying them
 * to navigation, and reporting version details.
 */
using Xamarin.Forms;

namespace LanmeVo
{
    public interface Icl_actions
    {
        void cf_action_email(string as_to, string as_subject, string as_body, bool ab_html);
        /// <summary>
        /// ab_prefix_included defaults to false for numbers given without their prefix.
        /// </summary>
        void cf_action_phone(string as_number, bool ab_prefix_included = false);
        void cf_action_webpage(string as_url);
        void cf_action_map(string as_address1, string as_address2);
        void cf_action_url(string as_url);
        void cf_set_home_icon(bool ab_show);
        Color cf_get_colour_primary();
        Color cf_get_colour_secondary();
        Color cf_get_colour_button();
        /// <summary>
        /// Applies the colours to the given page itself instead of returning them, unlike the
        /// colour getters above.
        /// </summary>
        void cf_set_app_colours(NavigationPage ap_nav);
        string cf_get_version_name();
        int cf_get_api_version();
        void cf_setup_permissions();
    }
}
