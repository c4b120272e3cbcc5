/*
 * Row and group-header cells for the books list. Each builds its views once in the constructor and
 * fills them by binding to properties of the row or group object by name, so those names must
 * match the objects the list is given.
 */
using Xamarin.Forms;

namespace LanmeVo
{
    /// <summary>
    /// Books list row: the publication or section name, and a lock while its password is still
    /// needed (cp_lock_icon is "" once it has been given).
    /// </summary>
    public class BooksCell : ViewCell
    {
        public BooksCell()
        {
            Label l_name = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = cl_globals.cp_c_text
            };
            l_name.SetBinding(Label.TextProperty, "address_book_desc");

            Image l_lock = new Image { WidthRequest = 32, HorizontalOptions = LayoutOptions.Start };
            l_lock.SetBinding(Image.SourceProperty, "cp_lock_icon");
            // Visibility is bound to the same cp_lock_icon as the picture, through the converter
            // also used for calendar links, so the lock shows or hides as that property changes.
            l_lock.SetBinding(VisualElement.IsVisibleProperty, new Binding("cp_lock_icon", BindingMode.OneWay, new PageAppCalendarCellVisibleConverter(), null));

            // Three columns: an 8-unit gap, the name taking the rest, and 38 units for the 32-wide
            // lock. With a single row the star weight cp_LV_RowHeight has no effect; the row fills
            // the cell, and MinimumHeightRequest keeps the grid at least that tall.
            Grid layoutGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = cl_globals.cp_c_list,
                MinimumHeightRequest = cl_globals.cp_LV_RowHeight,
                RowDefinitions = { new RowDefinition { Height = new GridLength(cl_globals.cp_LV_RowHeight, GridUnitType.Star) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(8, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(38, GridUnitType.Absolute) }
                }
            };
            layoutGrid.Children.Add(l_name, 1, 0);
            layoutGrid.Children.Add(l_lock, 2, 0);

            View = layoutGrid;
        }
    }

    /// <summary>
    /// Books list group header: the list name.
    /// </summary>
    public class BooksGroupHeaderCell : ViewCell
    {
        public BooksGroupHeaderCell()
        {
            GUIHelper h = new GUIHelper();
            Label l_name = h.cf_get_header("list_name");
            StackLayout v_header = h.cf_get_header_view(new System.Collections.Generic.List<View>() { l_name });
            // Set after cf_get_header_view, so this colour wins over any background the helper
            // gave.
            v_header.BackgroundColor = cl_globals.cp_c_list_header;
            View = v_header;
        }
    }
}
