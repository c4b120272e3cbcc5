/*
 * A row view for the customer search list: one label bound to the item's name, cut off at the end
 * when it is too long and nudged down by cp_LV_CellMiddle, inside a horizontal stack.
 */
using Xamarin.Forms;

namespace LanmeVo
{
    public class PageAddCell : ViewCell
    {
        public PageAddCell()
        {
            Label ll_name = new Label {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = cl_globals.cp_c_text
            };
            ll_name.SetBinding(Label.TextProperty, "name");
            ll_name.LineBreakMode = LineBreakMode.TailTruncation;
            ll_name.TranslationY = cl_globals.cp_LV_CellMiddle;
         
            StackLayout lsl_user = new StackLayout {
                Orientation = StackOrientation.Horizontal,
            };
            lsl_user.Children.Add(ll_name);

            View = lsl_user;
        }
    }
}
