/*
 * Contract for opening a PDF, optionally passing the page that asked.
 */
namespace LanmeVo
{
    public interface Icl_pdf
    {
        void cf_open_pdf(string as_pdf, PageWebPDF ap_source_p = null, PageWeb ap_source_w = null);
    }
}
