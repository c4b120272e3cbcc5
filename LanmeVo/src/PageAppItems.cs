/*
 * Shows one app section's items in a pull-to-refresh list and opens a tapped item's url through
 * EnewsController. The list reloads, with the cache off, each time the page appears and on each
 * pull.
 */
using System;
using Xamarin.Forms;

namespace LanmeVo
{
    /// <summary>
    /// An app section's items, in PageTemplate's pattern; tapping one shows its url.
    /// </summary>
    public class PageAppItems : ContentPage
    {
        public ListView lv_items;
        public Label l_title;
        private int ii_app_sections_id;

        public PageAppItems(int app_sections_id, string type, string name)
        {
            // RowHeight 40 fixes every row. RecycleElement reuses cells, so PageTemplateCell must
            // take all its content from bindings.
            lv_items = new ListView(ListViewCachingStrategy.RecycleElement) { RowHeight = 40, IsPullToRefreshEnabled = true };
            (new AppToolbar()).cf_set_toolbar(this, false);
            ii_app_sections_id = app_sections_id;

            l_title = new GUIHelper().cf_get_header();
            l_title.Text = name;
            l_title.TranslationY = 2;

            lv_items.SeparatorColor = cl_globals.cp_c_separator_color;
            lv_items.ItemTemplate = new DataTemplate(typeof(PageTemplateCell));
            Content = new StackLayout { BackgroundColor = cl_globals.cp_c_list_header, Children = { l_title, lv_items } };

            lv_items.Refreshing += Lv_items_Refreshing;
            lv_items.ItemTapped += Lv_items_ItemTapped;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            cf_reload_list(false);
        }

        private void Lv_items_Refreshing(object sender, EventArgs e)
        {
            cf_reload_list(false);
        }

        private async void Lv_items_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            app_itemsItem lo_item = (app_itemsItem)e.Item;
            await (new EnewsController()).cf_show_url(this, lo_item.name, lo_item.url, false);
        }

        /// <summary>
        /// When ab_use_cache is true, EnewsData keeps its own cp_cache setting; false turns it off.
        /// A cl_exception leaves the previous ItemsSource in place, and EndRefresh runs either way
        /// so the pull spinner stops.
        /// </summary>
        public async void cf_reload_list(bool ab_use_cache)
        {
            EnewsData lc_source = new EnewsData();
            if (ab_use_cache == false)
            {
                lc_source.cp_cache = false;
            }
            try
            {
                lv_items.ItemsSource = (await lc_source.cf_get_app_section_items(ii_app_sections_id)).Items;
            }
            catch (cl_exception)
            {
            }
            lv_items.EndRefresh();
        }
    }
}
