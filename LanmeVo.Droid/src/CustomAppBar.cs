using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace LanmeVo.Droid
{
    /// <summary>
    /// Custom AppBar that supports wrapping.
    /// </summary>
    public class CustomAppBar
    {
        /// <summary>
        /// Do not call directly.
        /// </summary>
        public CustomAppBar()
        {
        }

        /// <summary>
        /// Leaves the current title as it is for every activity and title, null included, since the
        /// method body is empty.
        /// </summary>
        public static void ChangeTitleText(Activity activity, string strTitle)
        {
        }

        /// <summary>
        /// Run At the beginning of the program
        /// </summary>
        public static void OnCreate(Activity activity, Bundle args, int layoutResID, int titleBarDrawableId, string title)
        {
        }
    }
}
