/*
 * Row and group-header cells for calendar events. The row binds the subject, cp_date_time and url
 * of its event, and the header shows the group's date on the list-header colour.
 */
using Xamarin.Forms;

namespace LanmeVo
{
    /// <summary>
    /// Calendar event row: subject, date and time, and a link mark when the event has a url.
    /// </summary>
    public class PageAppCalendarCell : ViewCell
    {
        public PageAppCalendarCell()
        {
            Label l_subject = new Label { LineBreakMode = LineBreakMode.WordWrap, TextColor = cl_globals.cp_c_text };
            l_subject.SetBinding(Label.TextProperty, "subject");

            Label l_date = new Label { FontSize = cl_globals.cp_LV_TextSizeSmall, TextColor = cl_globals.cp_c_text_50 };
            l_date.SetBinding(Label.TextProperty, "cp_date_time");

            // U+203A, a single right-pointing angle quote, is drawn as the link mark; url decides
            // through the converter whether it is visible.
            Label l_link = new Label { Text = "\u203a", FontSize = 24, VerticalOptions = LayoutOptions.Center, TextColor = cl_globals.cp_c_text };
            l_link.SetBinding(VisualElement.IsVisibleProperty, new Binding("url", BindingMode.OneWay, new PageAppCalendarCellVisibleConverter(), null));

            // RowSpacing 0 keeps the date directly under the subject, and the second column is a
            // fixed 20 units for the mark.
            Grid layoutGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = cl_globals.cp_c_list,
                Padding = new Thickness(8, 4, 8, 4),
                RowSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) } }
            };
            layoutGrid.Children.Add(l_subject, 0, 0);
            layoutGrid.Children.Add(l_date, 0, 1);
            // Add(view, left, right, top, bottom) places the mark in column 1 only and rows 0 to
            // 1. It therefore spans both text rows and centres between them.
            layoutGrid.Children.Add(l_link, 1, 2, 0, 2);

            View = layoutGrid;
        }
    }

    /// <summary>
    /// Calendar group header: the month.
    /// </summary>
    public class PageAppCalendarHeaderCell : ViewCell
    {
        public PageAppCalendarHeaderCell()
        {
            GUIHelper h = new GUIHelper();
            StackLayout v_header = h.cf_get_header_view(new System.Collections.Generic.List<View>() { h.cf_get_header("date") });
            v_header.BackgroundColor = cl_globals.cp_c_list_header;
            View = v_header;
        }
    }
}
