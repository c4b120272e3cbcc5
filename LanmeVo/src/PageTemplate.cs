/*
 * Builds a page whose pull-to-refresh list reloads through one method, plus a row cell showing an
 * icon beside a bound name. Both appearing and pulling call cf_reload_list with caching off. That
 * method creates an EnewsData, clears its cp_cache flag when caching is not wanted, then ends the
 * refresh spinner.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanmeVo
{
    //----------------------------------------------------------------------------------
    class PageTemplate : ContentPage
	{
        //----------------------------------------------------------------------------------
		public ListView lv_items;
        //----------------------------------------------------------------------------------
        public PageTemplate()
		{
			// RecycleElement reuses row views while scrolling, so cells must take all their state
			// from bindings. A row height of 40 matches the cell's 40-high grid row.
			lv_items = new ListView(ListViewCachingStrategy.RecycleElement) { RowHeight = 40, IsPullToRefreshEnabled = true };

            AppToolbar lt_toolbar = new AppToolbar();
            lt_toolbar.cf_set_toolbar(this, false);

			StackLayout ls_layout = new StackLayout();
			ls_layout.Children.Add(lv_items);

			Content = ls_layout;

			// Pull gestures route to the same reload used on appearing.
			lv_items.Refreshing += Lv_items_Refreshing;
		}
        //----------------------------------------------------------------------------------
        protected override void OnAppearing()
		{
			base.OnAppearing();

			// Reloads on every appearance, not only the first, and bypasses the cache.
			cf_reload_list(false);
		}
        //----------------------------------------------------------------------------------
        private void Lv_items_Refreshing(object sender, EventArgs e)
		{
			cf_reload_list(false);
		}
        //----------------------------------------------------------------------------------
        public async void cf_reload_list(bool ab_use_cache)
		{
			EnewsData lc_source = new EnewsData();

			// With true, cp_cache is left at whatever EnewsData sets by default.
			if (ab_use_cache == false)
			{
				lc_source.cp_cache = false;
			}

			// Runs on every reload, whether or not a pull started it.
			lv_items.EndRefresh();

			// --- To stop messages being shown too soon
			await Task.Delay(1);
		}
        //----------------------------------------------------------------------------------
    }

    //----------------------------------------------------------------------------------
    public class PageTemplateCell : ViewCell
	{
        //----------------------------------------------------------------------------------
        public PageTemplateCell()
		{
			// With a 6 shift, the 29-wide icon spans 6 to 35 inside the 36-wide first column.
			Image ls_image = new Image { WidthRequest = 29, HeightRequest = 29, HorizontalOptions = LayoutOptions.Start, TranslationX = 6 };

			Label ls_label = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, TranslationY = 4 };     // Want 4 to align 25 and 21
			ls_label.SetBinding(Label.TextProperty, "name");
            // Long names end in an ellipsis instead of wrapping, which keeps the row one line
            // high.
            ls_label.LineBreakMode = LineBreakMode.TailTruncation;
			ls_label.TextColor = cl_globals.cp_c_text_black;

			// Column 0 is fixed at 36 for the icon, and column 1 takes the remaining width.
			Grid ls_grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, RowDefinitions = { new RowDefinition { Height = 40 } }, ColumnDefinitions = { new ColumnDefinition { Width = 36 }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } } };

			ls_grid.Children.Add(ls_image, 0, 0);
			ls_grid.Children.Add(ls_label, 1, 0);

			StackLayout ls_stack = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { ls_grid } };

			View = ls_stack;
		}
        //----------------------------------------------------------------------------------
    }
	
}
