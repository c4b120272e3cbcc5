/*
 * Declares a push-notification contract: availability and initialisation flags, sending a
 * registration token to an app server, and setting the badge count.
 */
using System.Threading.Tasks;

namespace LanmeVo
{
    //----------------------------------------------------------------------------------
    public interface Icl_push
    {
        bool cf_is_push_available();
        /// <summary>
        /// The initialised flag is set and read separately, so callers decide when it changes.
        /// </summary>
        void cf_set_push_initialised(bool ab_push_initialised);
        bool cf_get_push_initialised();
        bool cf_get_token_initialised();
        Task<int> cf_send_registration_to_appserver(string token);
        void cf_init(string as_token);
        void cf_set_badge(int ai_badge);
    }
}
