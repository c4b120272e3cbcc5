/*
 * Lists one publication's newsletters and opens a tapped one in PageWeb. The constructor lays out
 * an optional logo, a loading spinner, the title, a notice and the list, then starts the first
 * load. Each load fetches with the cache off, using the book's id and the password handed in. It
 * shows the notice when the fetch fails or returns nothing. The static is_push_email_id is set
 * from the pushed id so that row backgrounds can mark that newsletter.
 */
using System;
using Xamarin.Forms;

namespace LanmeVo
{
    /// <summary>
    /// A publication's newsletters, newest first; the pushed one (cl_globals.cp_pushed_eid) is
    /// highlighted. Tapping one opens it in PageWeb.
    /// </summary>
    public class PageNews : ContentPage
    {
        /// <summary>
        /// The pushed newsletter id as a boxed int, or "" which matches no id. Never null: the
        /// cells' background converter calls Equals on it.
        /// </summary>
        public static object is_push_email_id = "";
        /// <summary>
        /// RowHeight -1 with HasUnevenRows lets each row take its content's height, so long
        /// subjects wrap onto more lines. RecycleElement reuses cells, so rows must get everything
        /// from their bindings.
        /// </summary>
        public ListView lv_news = new ListView(ListViewCachingStrategy.RecycleElement) { RowHeight = -1, IsPullToRefreshEnabled = true, HasUnevenRows = true };
        public Label l_title;
        public Label l_notice = new Label { TextColor = cl_globals.cp_c_text, HorizontalTextAlignment = TextAlignment.Center };
        public StackLayout sl_notice;
        public ActivityIndicator ai_loading = new ActivityIndicator { IsRunning = true, IsVisible = false, TranslationY = 32 };

        private booksBook_ex io_book;
        private string is_password;

        public PageNews(booksBook_ex ap_book, Image ap_logo, string as_password)
        {
            (new AppToolbar()).cf_set_toolbar(this, false);
            io_book = ap_book;
            is_password = as_password;

            int li_eid;
            // TryParse accepts only an integer string: "42" stores a boxed 42, which Equals a
            // boxed int id of 42, while null or "abc" stores "". The field is static, so the
            // latest PageNews decides the highlight for every newsletter cell.
            is_push_email_id = int.TryParse(cl_globals.cp_pushed_eid, out li_eid) ? (object)li_eid : "";

            l_title = new GUIHelper().cf_get_header();
            l_title.Text = ap_book.address_book_desc;
            l_title.TranslationY = 2;

            sl_notice = new StackLayout { IsVisible = false, Padding = new Thickness(8, 32, 8, 0), Children = { l_notice } };
            lv_news.SeparatorColor = cl_globals.cp_c_separator_color;

            StackLayout ls_layout = new StackLayout { BackgroundColor = cl_globals.cp_c_list_header };
            // The books page's logo stays in its own layout; this page shows the same picture, following it as it loads.
            if (ap_logo != null)
            {
                Image l_logo = new Image { Aspect = Aspect.AspectFit, WidthRequest = ap_logo.WidthRequest, HeightRequest = ap_logo.HeightRequest };
                // The binding follows ap_logo.Source, so a picture still loading on the books page
                // appears here when it arrives. The size is copied only once, at construction.
                l_logo.SetBinding(Image.SourceProperty, new Binding(nameof(Image.Source), BindingMode.OneWay, source: ap_logo));
                ls_layout.Children.Add(l_logo);
            }
            ls_layout.Children.Add(ai_loading);
            ls_layout.Children.Add(l_title);
            ls_layout.Children.Add(sl_notice);
            ls_layout.Children.Add(lv_news);
            Content = ls_layout;

            lv_news.ItemTemplate = new DataTemplate(typeof(PageNewsCell));
            lv_news.ItemTapped += Lv_news_ItemTapped;
            lv_news.Refreshing += Lv_news_Refreshing;
            // The first load starts from the constructor, not OnAppearing, so coming back to this
            // page does not reload it. The load runs without being awaited.
            cf_reload_list(false, false);
        }

        void Lv_news_Refreshing(object sender, EventArgs e)
        {
            // Passing ab_pull_down as true leaves the list shown with its own refresh spinner,
            // instead of swapping it for ai_loading.
            cf_reload_list(false, true);
        }

        private async void Lv_news_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            PageWeb lp_web = new PageWeb((NewsLetter_ex)e.Item, PageWeb.e_mode.news);
            // As EnewsController does: tablets show the page in the detail pane.
            if ((Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop) && cl_globals.cp_md_page != null)
            {
                cl_globals.cp_md_page.Detail = (Device.RuntimePlatform == Device.iOS) ? (Page)new NavigationPage(lp_web) : lp_web;
            }
            else
            {
                await Navigation.PushAsync(lp_web);
            }
        }

        public async void cf_reload_list(bool ab_use_cache, bool ab_pull_down)
        {
            EnewsData lo_data = new EnewsData();
            newsletters lo_news = null;

            sl_notice.IsVisible = false;
            if (!ab_pull_down)
            {
                lv_news.IsVisible = false;
                ai_loading.IsVisible = true;
            }
            if (!ab_use_cache)
            {
                lo_data.cp_cache = false;
            }
            try
            {
                lo_news = await lo_data.cf_get_newsletters(io_book.cp_address_books_id, is_password);
                // This text is set before the count is known; it is shown only when the result has
                // no items.
                l_notice.Text = "There are no newsletters.";
            }
            catch (cl_exception le)
            {
                // On failure lo_news stays null, so the list empties and the notice shows this
                // message.
                l_notice.Text = le.Message;
            }
            lv_news.ItemsSource = lo_news?.Items;
            // Null Items and a zero-length array both show the notice. For example, 3 newsletters
            // hide it, and 0 show "There are no newsletters."
            sl_notice.IsVisible = lo_news?.Items == null || lo_news.Items.Length == 0;
            ai_loading.IsVisible = false;
            lv_news.IsVisible = true;
            lv_news.EndRefresh();
        }
    }

    /// <summary>
    /// Newsletter row: subject and date on a background that marks the pushed newsletter.
    /// </summary>
    public class PageNewsCell : ViewCell
    {
        public PageNewsCell()
        {
            Label l_subject = new Label { LineBreakMode = LineBreakMode.WordWrap, TextColor = cl_globals.cp_c_text };
            l_subject.SetBinding(Label.TextProperty, "subject");

            Label l_date = new Label { FontSize = cl_globals.cp_LV_TextSizeSmall, TextColor = cl_globals.cp_c_text_50 };
            l_date.SetBinding(Label.TextProperty, "date");

            Grid layoutGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8, 4, 8, 4),
                RowSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }
            };
            // The row colour comes from the newsletter id through the converter, which compares it
            // with is_push_email_id.
            layoutGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("id", BindingMode.OneWay, new PageNewsCellGridBackgroundColourConverter(), null));
            layoutGrid.Children.Add(l_subject, 0, 0);
            layoutGrid.Children.Add(l_date, 0, 1);

            View = layoutGrid;
        }
    }
}
