/*
 * Builds shared header widgets: a styled label, optionally bound to a property path, and a
 * horizontal row 48 units high that holds the given views in list order.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace LanmeVo
{
    public class GUIHelper
    {
        public Label cf_get_header()
        {
            // The translation shifts the drawn text 8 right and 16 down without changing the space
            // the label takes in layout.
            Label ll = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TranslationX = 8,
                TranslationY = 16,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = cl_globals.cp_c_text,
                FontSize = 18
            };
            return ll;
        }
        public Label cf_get_header(string as_binding)
        {
            Label ll = cf_get_header();
            // The path is resolved against the label's BindingContext.
            ll.SetBinding(Label.TextProperty, as_binding);
            return ll;
        }
        public StackLayout cf_get_header_view(List<View> ali_items)
        {
            StackLayout sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 48
            };
            foreach (View lo_item in ali_items)
            {
                sl.Children.Add(lo_item);
            }
            return sl;
        }

    }
}
