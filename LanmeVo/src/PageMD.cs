using Xamarin.Forms;

namespace LanmeVo
{
    /// <summary>
    /// Tablet and desktop start page: the books list in the master, the school information (or
    /// whatever replaces it through cl_globals.cp_md_page.Detail) in the detail.
    /// </summary>
    public class PageMD : MasterDetailPage
    {
        public PageMD(Page ap_master, Page ap_detail)
        {
            Master = ap_master;
            Detail = ap_detail;
        }
    }
}
