/*
 * Shows the current customer's books as a list grouped by list name, and opens a news page, a
 * calendar, an item list or a web page for the tapped entry, checking passwords before some of
 * them. The grouped collection, the logo image and a refresh flag are static, so each PageBooks
 * instance and other code reach the same state. The constructor builds the layout and sets the
 * refresh flag, so the first OnAppearing loads the list through cf_reload_list. cf_reload_list
 * stores each item's group and row in the item, and the tap handler and OnAppearing use those to
 * index back into the grouped collection. cf_reload_info loads the header logo and sets the page
 * titles from the customer details.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanmeVo
{
    /// <summary>
    /// Page holding the book list, the sign-up and no-customer messages, a loading spinner and a
    /// shared header logo.
    /// </summary>
    public class PageBooks : ContentPageEx
    {
        /// <summary>
        /// One static Image is used by every PageBooks instance. It is also passed to PageNews,
        /// resized in OnSizeAllocated and given its source in cf_reload_info.
        /// </summary>
        public static Image img_logo = new Image
        {
            Aspect = Aspect.AspectFit
        };
        public ListView lv_books;
        /// <summary>
        /// When true, the next OnAppearing reloads the list without cache, fetches unread counts
        /// and clears the flag. It is public and static, so code outside this class can request
        /// that reload.
        /// </summary>
        public static bool ib_do_refresh = false;
        public Label l_signup;
        public Label l_nocust;
        public StackLayout layout_signup;
        public StackLayout layout_nocust;
        public StackLayout layout_books;
        public ActivityIndicator ai_loading;
        /// <summary>
        /// Each BooksModel is one group of items that share a list_name. Each item's cp_group and
        /// cp_row equal its position in this collection. cf_reload_list sets it to null when the
        /// sign-up message is shown.
        /// </summary>
        public static ObservableCollection<BooksModel> im_books_grouped;
        /// <summary>
        /// Group and row of an entry whose password check failed on tap. With the row field, -1
        /// means nothing is pending. OnAppearing checks the entry again and resets both to -1.
        /// </summary>
        private int ii_password_changed_group;
        private int ii_password_changed_row;

        public PageBooks()
        {
            // RowHeight -1 together with HasUnevenRows lets each cell size itself. Pull to refresh
            // raises Refreshing, which is handled by Lv_books_Refreshing.
            this.lv_books = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = -1,
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true
            };
            this.l_signup = new Label()
            {
                Text = "Sign up for a free 30 day trial at {www}, show {apptitle} to {your} staff or phone us.",
                TextColor = cl_globals.cp_c_text
            };
            this.l_nocust = new Label()
            {
                Text = "No {plural} have been selected. Please select a {single} from the + toolbar item.",
                TextColor = cl_globals.cp_c_text
            };
            this.layout_signup = new StackLayout();
            this.layout_nocust = new StackLayout();
            this.layout_books = new StackLayout();
            this.ai_loading = new ActivityIndicator()
            {
                IsVisible = false,
                IsRunning = true,
                TranslationY = 32
            };
            // -1 means there is no pending password re-check. OnAppearing only acts when both
            // fields are 0 or more.
            this.ii_password_changed_group = -1;
            this.ii_password_changed_row = -1;
            new AppToolbar().cf_set_toolbar(this, false);
            this.l_signup.HorizontalTextAlignment = TextAlignment.Center;
            // The {www}, {apptitle} and {your} placeholders are filled from app-wide settings in
            // cl_globals.
            this.l_signup.Text = this.l_signup.Text.Replace("{www}", cl_globals.cp_app_web);
            this.l_signup.Text = this.l_signup.Text.Replace("{apptitle}", cl_globals.cp_app_name);
            this.l_signup.Text = this.l_signup.Text.Replace("{your}", cl_globals.cp_title_your);
            this.layout_signup = new StackLayout()
            {
                IsVisible = false,
                Padding = new Thickness(8, 32, 8, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            this.layout_signup.Children.Add(this.l_signup);
            this.l_nocust.HorizontalTextAlignment = TextAlignment.Center;
            // Placeholders in the no-customer message are filled the same way as in the sign-up
            // text.
            this.l_nocust.Text = this.l_nocust.Text.Replace("{plural}", cl_globals.cp_title_plural);
            this.l_nocust.Text = this.l_nocust.Text.Replace("{single}", cl_globals.cp_title_your);
            this.layout_nocust = new StackLayout()
            {
                IsVisible = false,
                Padding = new Thickness(8, 32, 8, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            this.layout_nocust.Children.Add(this.l_nocust);
            this.lv_books.SeparatorColor = cl_globals.cp_c_separator_color;
            // Children stack top to bottom: sign-up message, no-customer message, spinner, logo,
            // list. cf_reload_list only switches their visibility, so this order is what the user
            // sees.
            StackLayout l_layout = new StackLayout();
            l_layout.BackgroundColor = cl_globals.cp_c_list_header;
            l_layout.Children.Add(this.layout_signup);
            l_layout.Children.Add(this.layout_nocust);
            l_layout.Children.Add(this.ai_loading);
            l_layout.Children.Add(PageBooks.img_logo);
            l_layout.Children.Add(this.lv_books);
            this.Content = l_layout;
            this.lv_books.ItemTapped += this.Lv_books_ItemTapped;
            this.lv_books.Refreshing += this.Lv_books_Refreshing;

            // On tablet and desktop, the title is blank except on iOS. iOS and phones show cp_csi.
            // cf_reload_info applies the same rule after updating cp_csi.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                if (Device.RuntimePlatform != Device.iOS)
                {
                    this.Title = "";
                }
                else
                {
                    this.Title = cl_globals.cp_csi;
                }
            }
            else
            {
                this.Title = cl_globals.cp_csi;
            }
            // An empty grouped collection is bound so the ListView has a source before the first
            // load. Groups get BooksGroupHeaderCell headers and items get BooksCell.
            im_books_grouped = new ObservableCollection<BooksModel>();
            this.lv_books.ItemsSource = im_books_grouped;
            this.lv_books.IsGroupingEnabled = true;
            this.lv_books.ItemTemplate = new DataTemplate(typeof(BooksCell));
            this.lv_books.GroupHeaderTemplate = new DataTemplate(typeof(BooksGroupHeaderCell));
            // Makes the first OnAppearing do a full, uncached load.
            PageBooks.ib_do_refresh = true;
        }

        /// <summary>
        /// An entry with cp_app_sections_id 0 is an address book: it opens PageNews after a
        /// password check. Any other entry is an app section and is routed by app_section_type.
        /// </summary>
        private async void Lv_books_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            booksBook_ex l_books_selected = (booksBook_ex)e.Item;
            if (l_books_selected.cp_app_sections_id == 0)
            {
                // The result carries password_ok and the password, and the password is passed on
                // to PageNews.
                PasswordsModel l_password_model = await App.AppSettings.cf_check_password(l_books_selected.cp_address_books_id, l_books_selected.cp_password_id, cl_globals.cp_csc);
                if (l_password_model.password_ok)
                {
                    // cp_group and cp_row locate the tapped item in im_books_grouped. Only an item
                    // with a password id above 0 that is not yet marked ok is updated. Setting
                    // ItemsSource to null and back makes the ListView rebuild its cells from the
                    // changed item, with grouping and templates set again.
                    if (!im_books_grouped[l_books_selected.cp_group][l_books_selected.cp_row].ib_password_ok && im_books_grouped[l_books_selected.cp_group][l_books_selected.cp_row].cp_password_id > 0)
                    {
                        im_books_grouped[l_books_selected.cp_group][l_books_selected.cp_row].ib_password_ok = true;
                        this.lv_books.ItemsSource = null;
                        this.lv_books.ItemsSource = im_books_grouped;
                        this.lv_books.IsGroupingEnabled = true;
                        this.lv_books.ItemTemplate = new DataTemplate(typeof(BooksCell));
                        this.lv_books.GroupHeaderTemplate = new DataTemplate(typeof(BooksGroupHeaderCell));
                    }
                    await this.Navigation.PushAsync(new PageNews(l_books_selected, PageBooks.img_logo, l_password_model.password));
                }
                else
                {
                    // The position is stored so OnAppearing can check the stored password again
                    // when this page next appears, and open the entry if it passes.
                    this.ii_password_changed_group = l_books_selected.cp_group;
                    this.ii_password_changed_row = l_books_selected.cp_row;
                }
            }
            else
            {
                // A LINKS or INFO section with at most one item opens its url directly. For
                // example, a LINKS section with 1 item shows the url, while one with 3 items goes
                // to PageAppItems. CALENDAR sections go to PageAppCalendar whatever their count.
                if ((l_books_selected.cp_app_section_items <= 1) && (l_books_selected.app_section_type.Equals("LINKS") || l_books_selected.app_section_type.Equals("INFO")))
                {
                    await new EnewsController().cf_show_url(this, l_books_selected.address_book_desc, l_books_selected.url, false);
                }
                else
                {
                    if (l_books_selected.app_section_type.Equals("CALENDAR"))
                    {
                        await this.Navigation.PushAsync(new PageAppCalendar(l_books_selected.cp_section_id, l_books_selected.address_book_desc));
                    }
                    else
                    {
                        await this.Navigation.PushAsync(new PageAppItems(l_books_selected.cp_app_sections_id, l_books_selected.app_section_type, l_books_selected.address_book_desc));
                    }
                }
            }
        }

        /// <summary>
        /// The pull-down reload skips the cache and keeps the list on screen instead of showing the
        /// spinner. The header and titles are then reloaded without being awaited.
        /// </summary>
        private async void Lv_books_Refreshing(object sender, EventArgs e)
        {
            await this.cf_reload_list(false, true, 0);

            this.cf_reload_info(false);
        }

        /// <summary>
        /// Runs in order: device error checks, header reload, the pending password re-check, the
        /// flagged full refresh, and finally the gate for a list that starts with a -37 entry.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            EnewsData l_enews = new EnewsData();
            // The "cf_set_device" error is only checked when the "cf_ins_device" check returns 0.
            if (l_enews.cf_display_last_error("cf_ins_device") == 0)
            {
                _ = l_enews.cf_display_last_error("cf_set_device");
            }

            // While old preferences are pending, cf_reload_list handles them and calls
            // cf_reload_info itself at the end.
            if (cl_globals.cp_old_preferences_found == "")
            {
                this.cf_reload_info(false);
            }
            if (this.ii_password_changed_group >= 0 && this.ii_password_changed_row >= 0)
            {
                // cf_get_password is called without await and looks up the password already held
                // for this address book.
                PasswordsModel l_password_model = App.AppSettings.cf_get_password(PageBooks.im_books_grouped[this.ii_password_changed_group][this.ii_password_changed_row].cp_address_books_id);
                if (l_password_model.password_ok)
                {
                    PageBooks.im_books_grouped[this.ii_password_changed_group][this.ii_password_changed_row].ib_password_ok = true;
                    this.lv_books.ItemsSource = null;
                    this.lv_books.ItemsSource = im_books_grouped;
                    this.lv_books.IsGroupingEnabled = true;
                    this.lv_books.ItemTemplate = new DataTemplate(typeof(BooksCell));
                    this.lv_books.GroupHeaderTemplate = new DataTemplate(typeof(BooksGroupHeaderCell));
                    await this.Navigation.PushAsync(new PageNews(PageBooks.im_books_grouped[this.ii_password_changed_group][this.ii_password_changed_row], PageBooks.img_logo, l_password_model.password));
                }
                // The pending position is cleared whether or not the check passed, so each failed
                // tap is re-checked only once.
                this.ii_password_changed_group = -1;
                this.ii_password_changed_row = -1;
            }
            if (ib_do_refresh)
            {
                // Reloads without cache and shows the spinner. Unread counts are fetched with "U",
                // and then the flag is cleared.
                await this.cf_reload_list(false, false, 0);
                await l_enews.cf_get_unread(cl_globals.cp_device_id, cl_globals.cp_source, "U");
                PageBooks.ib_do_refresh = false;
            }

            // A first entry with cp_address_books_id -37 gates the whole list behind the customer
            // password, checked here against the stored customer password with type "CUST".
            if (PageBooks.im_books_grouped != null && PageBooks.im_books_grouped.Count > 0 && PageBooks.im_books_grouped[0][0].cp_address_books_id == -37)
            {
                booksBook_ex b_app_pwd = PageBooks.im_books_grouped[0][0];
                string s_password_ok = "N";
                CustomerModel b_custom = App.AppSettings.cf_get_customer(cl_globals.cp_csc);
                cl_globals.cp_pushed_ab = "";
                try
                {
                    // Any exception from the check leaves the result "N", so a failed call is
                    // treated as a failed password.
                    s_password_ok = await l_enews.cf_check_password(b_app_pwd.pid.ToString(), b_custom.password, "CUST");
                }
                catch (Exception) { }
                if (s_password_ok == "N")
                {
                    this.lv_books.IsVisible = false;
                    PageBooks.img_logo.IsVisible = false;
                    // If a PagePassword is already on top of the stack, this waits in 100 ms steps
                    // until its open flag clears. That way a second password page is not pushed
                    // over the first.
                    if (this.Navigation.NavigationStack.Last().GetType() == typeof(PagePassword))
                    {
                        while (PagePassword.ib_password_screen_open)
                        {
                            await Task.Delay(100);
                        }
                    }
                    // If the last password page succeeded, its flag is used up by resetting it.
                    // Otherwise a new password page is pushed without animation.
                    if (!PagePassword.ib_last_password_ok)
                    {
                        bool b_has_password = !string.IsNullOrWhiteSpace(b_custom.password);
                        PagePassword page_password = new PagePassword(b_app_pwd.cp_password_id, 0, b_has_password, cl_globals.cp_csc, "CUST");
                        await this.Navigation.PushAsync(page_password, false);
                    }
                    else
                    {
                        PagePassword.ib_last_password_ok = false;
                    }
                }
                else
                {
                    // A correct password reloads the list.
                    await this.cf_reload_list(false, false, 0);
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // The logo follows the new width, capped at 420 wide with a 4:1 ratio. For example, a
            // width of 600 gives 420 by 105, and a width of 360 gives 360 by 90.
            double d_width = width;
            base.OnSizeAllocated(width, height);

            if (d_width > 420)
            {
                d_width = 420;
            }
            PageBooks.img_logo.WidthRequest = d_width;
            PageBooks.img_logo.HeightRequest = (d_width / 4);
        }

        /// <summary>
        /// ab_use_cache false turns off the EnewsData cache. ab_pull_down true keeps the list
        /// visible instead of showing the spinner. ai_sleep is a delay in milliseconds before
        /// fetching. The method returns true on every path.
        /// </summary>
        public async Task<bool> cf_reload_list(bool ab_use_cache, bool ab_pull_down, int ai_sleep = 0)
        {
            EnewsData l_enews = new EnewsData();
            books l_books = new books();
            string s_list_name_old = "";
            BooksModel l_books_list = new BooksModel();
            bool b_books_visible = false;

            this.layout_signup.IsVisible = false;
            this.layout_nocust.IsVisible = false;

            // With no customer code nothing is fetched, and only the no-customer message is shown.
            if (cl_globals.cp_csc.Equals(""))
            {
                this.layout_books.IsVisible = false;
                this.layout_nocust.IsVisible = true;
                this.lv_books.IsVisible = false;
            }
            else
            {
                if (ab_pull_down == false)
                {
                    this.lv_books.IsVisible = false;
                    PageBooks.img_logo.IsVisible = false;
                    this.ai_loading.IsVisible = true;
                }

                if (ab_use_cache == false)
                {
                    l_enews.cp_cache = false;
                }
                // Only cl_exception is caught here. It marks the fetch as failed, and in that case
                // the list keeps its previous groups.
                bool b_exception = false;
                try
                {
                    if (ai_sleep > 0)
                    {
                        await Task.Delay(ai_sleep);
                    }
                    l_books = await l_enews.cf_get_books();
                }
                catch (cl_exception)
                {
                    b_exception = true;
                }


                if (l_books != null)
                {
                    // Items being null without a failure shows the sign-up message and clears the
                    // grouped collection. Otherwise the list area is shown, but it is only rebuilt
                    // when the fetch succeeded and returned items.
                    if ((l_books.Items == null) && (!cl_globals.cp_csc.Equals("") && !b_exception))
                    {
                        this.layout_signup.IsVisible = true;
                        this.layout_books.IsVisible = false;
                        this.layout_nocust.IsVisible = false;
                        b_books_visible = false;
                        PageBooks.im_books_grouped = null;
                    }
                    else
                    {
                        this.layout_signup.IsVisible = false;
                        this.layout_books.IsVisible = true;
                        this.layout_nocust.IsVisible = false;
                        b_books_visible = true;
                        if ((!b_exception) && (l_books.Items != null))
                        {
                            int i_row = 0;
                            int i_group = 0;
                            PageBooks.im_books_grouped = new ObservableCollection<BooksModel>();
                            // Groups are built from runs of equal list_name. For example, list
                            // names A, A, B give A at group 0 rows 0 and 1, and B at group 1 row
                            // 0. An A that comes again after B starts a third group.
                            for (int i = 0; i < l_books.Items.Count(); i++)
                            {
                                if (!s_list_name_old.Equals(l_books.Items[i].list_name))
                                {
                                    // The first item only starts a group. Later name changes first
                                    // add the finished group and move to the next group index.
                                    if (i > 0)
                                    {
                                        PageBooks.im_books_grouped.Add(l_books_list);
                                        i_group += 1;
                                        i_row = 0;
                                    }

                                    l_books_list = new BooksModel
                                    {
                                        book = new List<booksBook_ex>(),
                                        list_name = l_books.Items[i].list_name
                                    };
                                }
                                l_books.Items[i].cp_group = i_group;
                                l_books.Items[i].cp_row = i_row;
                                l_books_list.Add(l_books.Items[i]);
                                s_list_name_old = l_books.Items[i].list_name;
                                i_row += 1;
                            }
                            // The last group is added after the loop, because the loop only adds a
                            // group when the name changes.
                            PageBooks.im_books_grouped.Add(l_books_list);
                            this.lv_books.ItemsSource = PageBooks.im_books_grouped;
                            this.lv_books.IsGroupingEnabled = true;
                            this.lv_books.ItemTemplate = new DataTemplate(typeof(BooksCell));
                            this.lv_books.GroupHeaderTemplate = new DataTemplate(typeof(BooksGroupHeaderCell));
                        }
                    }
                }

                // An entry with id -37 anywhere in the items hides the list and pushes the
                // customer password page. Clearing cp_pushed_ab skips the pushed-publication step
                // below.
                if (l_books != null && l_books.Items != null)
                {
                    //filter all address_books_ids = -37
                    booksBook_ex l_settings = l_books.Items.Where(p => p.cp_address_books_id == -37).FirstOrDefault();

                    if (l_settings != null)
                    {
                        cl_globals.cp_pushed_ab = "";
                        b_books_visible = false;
                        CustomerModel l_custom = App.AppSettings.cf_get_customer(cl_globals.cp_csc);
                        await this.Navigation.PushAsync(new PagePassword(l_settings.cp_password_id, 0, !string.IsNullOrWhiteSpace(l_custom.password), cl_globals.cp_csc, "CUST"), false);
                    }
                }

                // EndRefresh stops the pull-to-refresh indicator on every path where a customer
                // code is set.
                this.lv_books.IsVisible = b_books_visible;
                PageBooks.img_logo.IsVisible = b_books_visible;
                this.lv_books.EndRefresh();

                // A pushed publication is opened once. The customer is looked up by cp_pushed_cc
                // and the item by address_book, and PageNews opens without a logo if the password
                // passes. If the customer is unknown, cp_pushed_eid is cleared. The ab and cc
                // values are cleared afterwards in every case.
                if (cl_globals.cp_pushed_ab != "")
                {
                    //select pushed publication

                    CustomerModel l_custom = App.AppSettings.cf_get_customer(cl_globals.cp_pushed_cc);

                    if (l_custom != null)
                    {
                        booksBook_ex l_pushed_book = l_books?.Items?.Where(s => s.address_book == cl_globals.cp_pushed_ab).FirstOrDefault();

                        if (l_pushed_book != null)
                        {
                            PasswordsModel l_password_model = await App.AppSettings.cf_check_password(l_pushed_book.cp_address_books_id, l_pushed_book.cp_password_id, cl_globals.cp_csc);
                            if (l_password_model.password_ok)
                            {
                                await this.Navigation.PushAsync(new PageNews(l_pushed_book, null, l_password_model.password));
                            }
                        }
                    }
                    else
                    {
                        cl_globals.cp_pushed_eid = "";
                    }

                    cl_globals.cp_pushed_ab = "";
                    cl_globals.cp_pushed_cc = "";
                }
            }
            // The spinner is hidden here on every path.
            this.ai_loading.IsVisible = false;
            // Old preferences are carried over. The stored value is sent with "DID" to get a
            // customer count. When the count is above 0, those customers are fetched, added and
            // configured, and the settings are saved once after the loop.
            if (cl_globals.cp_old_preferences_found != "")
            {
                this.layout_signup.IsVisible = false;
                this.layout_nocust.IsVisible = false;
                this.layout_books.IsVisible = false;
                this.lv_books.IsVisible = false;
                PageBooks.img_logo.IsVisible = false;
                this.ai_loading.IsVisible = true;
                int customer_records = await l_enews.cf_get_unread(cl_globals.cp_old_preferences_found, cl_globals.cp_source, "DID");

                if (customer_records > 0)
                {
                    customers l_customers = new customers();
                    try
                    {
                        // Any exception while fetching customers skips the whole import.
                        l_customers = await l_enews.cf_get_customers_by_device(customer_records);
                    }
                    catch
                    {
                        l_customers = null;
                    }
                    if (l_customers != null)
                    {
                        if (l_customers.Items != null)
                        {
                            for (int i = 0; i < l_customers.Items.Length; i++)
                            {
                                CustomerModel l_cust_model = new CustomerModel
                                (
                                    l_customers.Items[i].code,
                                    l_customers.Items[i].name,
                                    "Y",
                                    false
                                );
                                // The second argument is true only for the first customer in the
                                // result.
                                App.AppSettings.cf_add_customer(l_cust_model, i == 0);
                                string s_error = await l_enews.cf_set_settings_by_customer(l_cust_model, "Y");
                                // A result other than "0" or "-37" (the school has a password) is
                                // an error. The customer is saved again with push_initiated "N"
                                // and the message is shown.
                                if (s_error != "0" && s_error != "-37")
                                {
                                    l_cust_model.push_initiated = "N";
                                    App.AppSettings.cf_add_customer(l_cust_model, false);
                                    await cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, s_error, "ok");
                                }
                            }
                            App.AppSettings.cf_save_settings();
                        }
                    }
                }

                // The value is cleared before the recursive reload, so that call skips this block
                // and does a normal load.
                cl_globals.cp_old_preferences_found = "";
                await this.cf_reload_list(false, false, 0);

                cf_reload_info(false);

                // On tablet and desktop, the detail pane is replaced with PageSummary. On iOS it
                // is wrapped in a NavigationPage.
                if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                {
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
            return true;
        }

        /// <summary>
        /// async void, so callers cannot await it. The logo shows blank.png until the header image
        /// arrives.
        /// </summary>
        public async void cf_reload_info(bool ab_use_cache)
        {
            // Without cache, the customer details are fetched fresh. A cl_exception leaves the
            // logo blank and cp_csi unchanged.
            EnewsData l_enews = new EnewsData();
            client_details l_client_details = new client_details();
            PageBooks.img_logo.Source = "blank.png";

            if (ab_use_cache == false)
            {
                l_enews.cp_cache = false;
            }
            try
            {
                l_client_details = await l_enews.cf_get_customer_details();
            }
            catch (cl_exception)
            {
                l_client_details = null;
            }

            // When the details fail or the header is empty, no image is loaded and the titles
            // below use the current cp_csi.
            if (l_client_details != null && l_client_details.header != "")
            {
                Uri resourceUri;
                // resourceUri stays null when the header is not an absolute url, and then the
                // fallback request is skipped.
                Uri.TryCreate(l_client_details.header, UriKind.Absolute, out resourceUri);

                // The header image is first requested from the app's own endpoint for the current
                // dark or light mode. If that returns no bytes or fails, the header url from the
                // client details is used instead.
                string url = cl_globals.cp_url_f + "c=" + cl_globals.cp_csc + "&f=header&a="+ cl_globals.cp_app_group + "&mode=" + App.AppSettings.cp_dark_light;
                using var httpClient = new HttpClient();
                byte[] response;
                try
                {
                    response = await httpClient.GetByteArrayAsync(url);
                }
                catch (HttpRequestException)
                {
                    // A failed request counts the same as an empty reply, so the fallback url is
                    // tried.
                    response = new byte[0];
                }
                if (response.Length == 0 && resourceUri != null)
                {
                    try
                    {
                        response = await httpClient.GetByteArrayAsync(resourceUri);
                    }
                    catch (HttpRequestException)
                    {
                    }
                }
                // The factory makes a new MemoryStream over the same bytes each time the image
                // source is read. If both requests gave nothing, the stream is empty.
                PageBooks.img_logo.Source = ImageSource.FromStream(() => new MemoryStream(response));

                // The abbreviation from the details becomes cp_csi, which the titles below use.
                cl_globals.cp_csi = l_client_details.abbr;
            }
            // On tablet and desktop, the master-detail page carries cp_csi as its title, and its
            // detail and master titles are blanked.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                cl_globals.cp_md_page.Title = cl_globals.cp_csi;
                cl_globals.cp_md_page.Detail.Title = "";
                cl_globals.cp_md_page.Master.Title = "";
            }
            // Same title rule as the constructor, now using the updated cp_csi.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                if (Device.RuntimePlatform != Device.iOS)
                {
                    this.Title = "";
                }
                else
                {
                    this.Title = cl_globals.cp_csi;
                }
            }
            else
            {
                this.Title = cl_globals.cp_csi;
            }
        }
    }
}
