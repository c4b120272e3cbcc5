/*
 * Shows one calendar section as a list grouped by month. The constructor builds the layout, binds
 * an empty grouped collection and starts a fresh load. cf_reload_list fetches the section's items,
 * splits runs of consecutive items with the same month_year into CalendarModel groups, and sets
 * which of the spinner, title, list and notices are visible. Pull-to-refresh reruns the same
 * loader with the pull-down flag, and a tapped item opens its url.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;

namespace LanmeVo
{
    class PageAppCalendar: ContentPage
    {
        public ListView lv_calendar = new ListView(ListViewCachingStrategy.RecycleElement){ RowHeight = -1, IsPullToRefreshEnabled = true, HasUnevenRows = true };
        public Label l_title = new Label();
        public Label l_noevents = new Label { Text = "There are no upcoming events.", TextColor = cl_globals.cp_c_text, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
        public Label l_nosignin = new Label { Text = "Feature available for use but not yet configured on account.", TextColor = cl_globals.cp_c_text, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
        /// <summary>
        /// Holds both notices; only cf_reload_list makes it visible, and each load hides it first.
        /// </summary>
        public StackLayout sl_error;
        public ActivityIndicator ai_loading = new ActivityIndicator { IsRunning = true, IsVisible = false, TranslationY = 32 };

        /// <summary>
        /// Passed to the data fetch on every reload.
        /// </summary>
        private int ii_calendar_section_id;
        /// <summary>
        /// Static, so every page instance shares this field; each constructor and each successful
        /// load replace it with a new collection.
        /// </summary>
        private static ObservableCollection<CalendarModel> im_calendar_grouped;

        public PageAppCalendar(int ai_section_id, string as_name)
        {
            (new AppToolbar()).cf_set_toolbar(this, false);

            ii_calendar_section_id = ai_section_id;

            GUIHelper guiHelper = new GUIHelper();
            l_title = guiHelper.cf_get_header();
            l_title.Text = as_name;
            l_title.TranslationY = 2;

            sl_error = new StackLayout {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8,32,8,0),
                Children = { l_noevents, l_nosignin }
            };

            lv_calendar.SeparatorColor = cl_globals.cp_c_separator_color;

            Content = new StackLayout
            {
                Children = {
                    new StackLayout { BackgroundColor = cl_globals.cp_c_list_header,
                                      Children = { ai_loading, l_title, sl_error, lv_calendar }
                    }
                }
            };

            lv_calendar.ItemTapped += Lv_calendar_ItemTapped;
            lv_calendar.Refreshing += Lv_calendar_Refreshing;
            im_calendar_grouped = new ObservableCollection<CalendarModel>();
            lv_calendar.ItemsSource = im_calendar_grouped;
            lv_calendar.IsGroupingEnabled = true;
            lv_calendar.ItemTemplate = new DataTemplate(typeof(PageAppCalendarCell));
            lv_calendar.GroupHeaderTemplate = new DataTemplate(typeof(PageAppCalendarHeaderCell));
            // The loader is async void and not awaited, so the constructor returns before any data
            // arrives; passing false for the cache flag forces a fresh fetch.
            cf_reload_list(false, false);
        }

        /// <summary>
        /// Nothing reloads here, so the list only refreshes on construction or when the user pulls
        /// down.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void Lv_calendar_Refreshing(object sender, EventArgs e)
        {
            cf_reload_list(false, true);
        }

        private async void Lv_calendar_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            calendarItem lo_item = (calendarItem)e.Item;
            await (new EnewsController()).cf_show_url(this, lo_item.subject, lo_item.url, false); 
        }

        /// <summary>
        /// Being async void, callers cannot await it; only cl_exception from the fetch is caught,
        /// and any other exception escapes this method.
        /// </summary>
        public async void cf_reload_list(bool ab_use_cache, bool ab_pull_down)
        {
            EnewsData lo_data = new EnewsData();
            calendar lo_calendar = new calendar();
            CalendarModel lo_cal_group = new CalendarModel();

            sl_error.IsVisible = false;

            // A pull-down already shows the ListView's own refresh indicator, so the spinner and
            // the list and title hiding are skipped.
            if (!ab_pull_down)
            {
                lv_calendar.IsVisible = false;
                l_title.IsVisible = false;
                ai_loading.IsVisible = true;
            }

            if (!ab_use_cache)
            {
                lo_data.cp_cache = false;
            }

            // If cl_exception is thrown, the failure is shown and no notice appears; otherwise the
            // checks below decide which notice appears.
            try
            {
                lo_calendar = await lo_data.cf_get_app_section_calendar(ii_calendar_section_id);
            }
            catch (cl_exception le)
            {
                // The alert is not awaited, so the method goes on and hides the notices while the
                // alert is shown.
                _ = cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, le.Message, "ok");
                lo_calendar = null;
            }

            if (lo_calendar != null && lo_calendar.Items != null)
            {
                // Only the first item's signin flag is checked. "0" means the feature is not set
                // up on the account. An empty Items list also lands in the else branch, where it
                // shows the no-events notice.
                if ((lo_calendar.Items.Count() > 0) && (lo_calendar.Items[0].signin != "0"))
                {
                    // Starts empty so the first item with a non-empty month_year always opens a
                    // new group.
                    string ls_cur_month_year = "";

                    // This replaces the collection bound in the constructor, so the list must be
                    // rebound to it below or it would keep showing the old collection.
                    im_calendar_grouped = new ObservableCollection<CalendarModel>();

                    for (int i = 0; i < lo_calendar.Items.Count(); i++)
                    {
                        if (!(ls_cur_month_year.Equals(lo_calendar.Items[i].month_year)))
                        {
                            // Skips the placeholder group made before the loop; a group is pushed
                            // only when the next month starts. For months A, A, B: i=0 opens A,
                            // i=1 joins A, i=2 pushes A and opens B, and the push after the loop
                            // adds B, giving two groups.
                            if (i > 0)
                            {
                                // Grouping only joins adjacent items, so unsorted input such as A,
                                // B, A gives three groups.
                                im_calendar_grouped.Add(lo_cal_group);
                            }
                            lo_cal_group = new CalendarModel();
                            lo_cal_group.calendar = new List<CalendarItem_ex>();
                            lo_cal_group.date = lo_calendar.Items[i].month_year;
                        }
                        lo_cal_group.Add(lo_calendar.Items[i]);
                        ls_cur_month_year = lo_calendar.Items[i].month_year;
                    }
                    im_calendar_grouped.Add(lo_cal_group);
                    lv_calendar.ItemsSource = im_calendar_grouped;
                    lv_calendar.IsGroupingEnabled = true;
                    // Group headers read the month_year string stored in each group's date.
                    lv_calendar.GroupDisplayBinding = new Binding("date");
                    lv_calendar.ItemTemplate = new DataTemplate(typeof(PageAppCalendarCell));
                    lv_calendar.GroupHeaderTemplate = new DataTemplate(typeof(PageAppCalendarHeaderCell));
                }
                else
                {
                    // Reaching here with items means the first one has signin "0", so the setup
                    // notice shows; an empty list shows the no-events notice.
                    l_nosignin.IsVisible = lo_calendar.Items.Count() > 0;
                    l_noevents.IsVisible = lo_calendar.Items.Count() == 0;
                    sl_error.IsVisible = true;
                }
            }
            else
            {
                l_nosignin.IsVisible = false;
                l_noevents.IsVisible = true;
                sl_error.IsVisible = lo_calendar != null;
            }

            // Undoes only what the matching step at the top changed.
            if (!ab_pull_down)
            {
                ai_loading.IsVisible = false;
                lv_calendar.IsVisible = true;
                l_title.IsVisible = true;
            }

            // Runs on every path to stop the pull-to-refresh indicator, even on the first load
            // when no refresh started.
            lv_calendar.EndRefresh();
        }
    }

    /// <summary>
    /// Gives false only when the value is a string equal to ""; null or non-string values give
    /// true.
    /// </summary>
    public class PageAppCalendarCellVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value as string == "")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same test as the culture overload, for callers that pass a language name instead of a
        /// CultureInfo.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value as string == "")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Throws, so this converter works only with bindings that never write back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
