/*
 * Xamarin.Forms application root. The constructor records the instance in AppBase and shows a
 * temporary MainPage. OnStart then builds the books list inside a NavigationPage and publishes
 * both through cl_globals. It sets up permissions and colours through the platform's Icl_actions,
 * then picks a master-detail or plain layout by device idiom.
 */
using Xamarin.Forms;

namespace LanmeVo
{
    public class App : Application
    {
        public static cl_settings AppSettings { get; } = new cl_settings(); //the stored settings; MainActivity loads them before any App exists
        public static Icl_push AppPush { get { return DependencyService.Get<Icl_push>(); } } //the platform's push service
        public static App AppBase { get; private set; } //the running app

        public App()
        {
            AppBase = this;
            MainPage = new MainPage(); //start page shown until OnStart builds the navigation
        }

        protected override void OnStart()
        {
            PageBooks lp_books = new PageBooks();
            NavigationPage lp_nav = new NavigationPage(lp_books);
            cl_globals.cp_main_page = lp_books;
            cl_globals.cp_nav_page = lp_nav;
            DependencyService.Get<Icl_actions>().cf_setup_permissions();
            DependencyService.Get<Icl_actions>().cf_set_app_colours(lp_nav);
            // Tablets and desktops get PageMD, with the navigation as master and PageSummary as
            // detail. Phones show the navigation page alone, and cp_md_page is cleared to null;
            // other pages test it before placing content in a detail pane.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                lp_nav.Title = cl_globals.cp_app_name; //the master page must have a title
                cl_globals.cp_md_page = new PageMD(lp_nav, new PageSummary());
                MainPage = cl_globals.cp_md_page;
            }
            else
            {
                cl_globals.cp_md_page = null;
                MainPage = lp_nav;
            }
        }

        /// <summary>
        /// Takes the navigation of ap_page (null: the main page's) back to its first page;
        /// ai_animated not 0 animates the pops.
        /// </summary>
        public void cf_pop_all(Page ap_page, int ai_animated = 0)
        {
            (ap_page ?? cl_globals.cp_main_page).Navigation.PopToRootAsync(ai_animated != 0);
        }
    }
}
