/*
 * Lets the user search for a customer by name or postcode and add the chosen one. Typing calls
 * cf_search, which queries the service once the text is long enough and fills the list with
 * PageAddCell rows. Selecting a row builds a CustomerModel and passes it to cf_add. cf_add stores
 * the customer locally and, when push is initialised, registers it with the service, resetting the
 * push flag on failure, then pops back. The home icon is hidden at construction and restored when
 * the page disappears.
 */
using Xamarin.Forms;
using System;

namespace LanmeVo
{
    public class PageAdd : ContentPage
    {
        public Label l_title;
        public Entry e_search;
        public Label l_guide1;
        public ListView lv_search;


        public PageAdd()
        {
            l_title = new Label { Text = "", TextColor = cl_globals.cp_c_text };

            e_search = new Entry()
            {
                Placeholder = "Search",
                TextColor = cl_globals.cp_c_text_black,
                PlaceholderColor = cl_globals.cp_c_text_50,
                BackgroundColor = cl_globals.cp_c_list
            };

            l_guide1 = new Label { Text = "", TextColor = cl_globals.cp_c_text };

            lv_search = new ListView
            {
                RowHeight = cl_globals.cp_LV_RowHeight
            };

            l_title.FontSize = Device.GetNamedSize( NamedSize.Micro,l_title);
            l_title.Text = cl_globals.cp_title_Your + " Search";

            l_guide1.Text = "Type in the first 3 letters of your " + cl_globals.cp_title_your + " name or your " + cl_globals.cp_title_plural + " postcode / zip.";
            l_guide1.HorizontalTextAlignment = TextAlignment.Center;
            l_guide1.FontSize = Device.GetNamedSize(NamedSize.Micro, l_guide1);

            e_search.TextChanged += Search_TextChanged;
            lv_search.ItemSelected += Search_ItemSelected;
            lv_search.SeparatorColor = cl_globals.cp_c_separator_color;

            StackLayout lStackLayout = new StackLayout
            {
                Padding = new Thickness(8),
                BackgroundColor = cl_globals.cp_c_list_header
            };

            lStackLayout.Children.Add(e_search);
            lStackLayout.Children.Add(l_guide1);
            lStackLayout.Children.Add(lv_search);

            Content = lStackLayout;
            Title = l_title.Text;
            // Restored in OnDisappearing.
            DependencyService.Get<Icl_actions>().cf_set_home_icon(false);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A linked app lists all customers at once by searching with empty text; otherwise
            // keyboard focus goes to the search box.
            if (cl_globals.cp_is_linked)
            {
                cf_search("", true);
            }
            else
            {
                e_search.Focus();
            }
           
        }
        protected override void OnDisappearing()
        {
            DependencyService.Get<Icl_actions>().cf_set_home_icon(true);
            base.OnDisappearing();
        }

        void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            cf_search(e.NewTextValue, false);
        }

        protected async void cf_search(string as_search, bool ab_retrieve_all)
        {
            int li_search = 0;
            // Text that parses as a positive integer counts as a number and needs 4 characters;
            // any other text, including text that fails to parse, needs 3. Traced: abc searches,
            // 123 does not, 1234 does, and 12a fails to parse, so li_search stays 0 and it
            // searches as text. ab_retrieve_all bypasses the length test.
            int.TryParse(as_search, out li_search);
            customers lo_customers = new customers();
            EnewsData lo_db = new EnewsData();

            if (((as_search.Length >= 3 && li_search == 0) ||
                    (li_search > 0 && as_search.Length >= 4)) | ab_retrieve_all)
            {
                l_guide1.IsVisible = false;
                lv_search.IsVisible = true;
                try
                {
                    // A cl_exception is swallowed, so the previous results stay visible. A reply
                    // for text that has since changed is dropped, so a slower older search cannot
                    // overwrite the current one.
                    lo_customers = await lo_db.cf_get_customers(as_search);
                    if (as_search != (e_search.Text ?? ""))
                    {
                        return;
                    }
                    lv_search.ItemsSource = lo_customers.Items;
                    lv_search.ItemTemplate = new DataTemplate(typeof(PageAddCell));
                    lv_search.ItemTemplate.SetBinding(TextCell.TextProperty, "name");
                }
                catch (cl_exception le)
                {

                }
            }
            else
            {
                // Short text hides the list and shows the guide again; the earlier items stay in
                // ItemsSource.
                l_guide1.IsVisible = true;
                lv_search.IsVisible = false;
            }
        }
        void Search_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selected row's code and name build the new model, with the fixed values N and
            // false for the other two arguments.
            customersCustomer llt_customer = (customersCustomer)e.SelectedItem;
            CustomerModel llt_cm = new CustomerModel(llt_customer.code, llt_customer.name, "N", false);
            cf_add(llt_cm);
        }
        protected async void cf_add(CustomerModel am_new_customer)
        {
            string ls_identifier;
            // push_initiated records whether push was initialised at the moment the customer is
            // added.
            bool lb_push = App.AppPush.cf_get_push_initialised();

            if (lb_push)
            {
                am_new_customer.push_initiated = "Y";
            }
            else
            {
                am_new_customer.push_initiated = "N";
            }

            // The customer is saved locally before any service call, so it stays stored even if
            // registration fails later.
            int li_result = App.AppSettings.cf_add_customer(am_new_customer, true);
            App.AppSettings.cf_save_settings();

            EnewsData lo_db = new EnewsData();
            // The service call happens only when the local add returned 0 and push is on; every
            // other case just pops back.
            if (li_result == 0 & lb_push)
            {
                try
                {
                    // The identifier sent is Y when the push token is ready and N otherwise.
                    if (App.AppPush.cf_get_token_initialised())
                    {
                        ls_identifier = "Y";
                    }
                    else
                    {
                        ls_identifier = "N";
                    }
                    string ls_result = await lo_db.cf_set_settings_by_customer(am_new_customer, ls_identifier);
                    // Both 0 and -37 count as success; any other reply text is shown to the user
                    // unchanged, after the rollback.
                    if (ls_result != "0" && ls_result != "-37")
                    {
                        // We set push to N and remove the address book on error.
                        am_new_customer.push_initiated = "N";
                        App.AppSettings.cf_add_customer(am_new_customer, false);
                        await cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, ls_result, "ok");

                        return;
                    }

                    // Calls cf_pop_all with this page. On tablet or desktop the Detail is then
                    // rebuilt, wrapped in a NavigationPage on iOS.
                    App.AppBase.cf_pop_all(this);
                    if (Device.Idiom == TargetIdiom.Tablet  || Device.Idiom == TargetIdiom.Desktop)
                    {
                        // refresh home page to include new customer
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            cl_globals.cp_md_page.Detail = new NavigationPage(new PageSummary());
                        }
                        else
                        {
                            cl_globals.cp_md_page.Detail = new PageSummary();
                        }

                    }
                }
                catch (cl_exception ee)
                {
                    // The service could not be reached: undone and shown as for an error reply.
                    am_new_customer.push_initiated = "N";
                    App.AppSettings.cf_add_customer(am_new_customer, false);
                    await cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, ee.Message, "ok");
                }
            }
            else
            {
                // No service call is made here, because either the local add did not return 0 or
                // push was not initialised.
                App.AppBase.cf_pop_all(this);
            }
            
        }
    }
}
