using Xamarin.Forms;

namespace LanmeVo
{
    /// <summary>
    /// The stored schools; tapping one makes it the current school and goes back to the books list.
    /// </summary>
    public class PageFavourites : ContentPage
    {
        public ListView lv_customers;

        public PageFavourites()
        {
            lv_customers = new ListView
            {
                RowHeight = cl_globals.cp_LV_RowHeight,
                SeparatorColor = cl_globals.cp_c_separator_color,
                ItemsSource = App.AppSettings.cp_customers,
                ItemTemplate = new DataTemplate(typeof(PageAddCell))
            };
            lv_customers.ItemTapped += Lv_customers_ItemTapped;
            Content = new StackLayout { Padding = new Thickness(8), BackgroundColor = cl_globals.cp_c_list_header, Children = { lv_customers } };
            Title = "Favourites";
        }

        private async void Lv_customers_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Stores it again as the current school, which also asks PageBooks to reload.
            App.AppSettings.cf_add_customer((CustomerModel)e.Item, true);
            await Navigation.PopAsync();
            // As PageAdd does: tablets show the new school's information in the detail pane.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                cl_globals.cp_md_page.Detail = (Device.RuntimePlatform == Device.iOS) ? (Page)new NavigationPage(new PageSummary()) : new PageSummary();
            }
        }
    }
}
