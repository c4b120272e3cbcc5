using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;


namespace LanmeVo
{
	/// <summary>
	/// Push settings: one group per stored school, one switch per publication. A user's flip goes
	/// through cp_m_grouped, whose setter saves the changed rows at the service.
	/// </summary>
	public class PageSettings : ContentPage
	{
		public static ObservableCollection<SettingsCustomerModel> im_settings_grouped = new ObservableCollection<SettingsCustomerModel>();
		/// <summary>
		/// [group][row] true: that switch's next Toggled was raised by code, not by the user.
		/// </summary>
		public static Dictionary<int, Dictionary<int, bool>> id_manual_switch = new Dictionary<int, Dictionary<int, bool>>();
		/// <summary>
		/// True while code redraws the list, so the switches' Toggled events do not echo back.
		/// </summary>
		public static bool ib_master_manual_switch = false;
		public ListView lv_settings = new ListView { RowHeight = -1, HasUnevenRows = true, IsGroupingEnabled = true };
		public ActivityIndicator ai_loading = new ActivityIndicator { IsRunning = true, IsVisible = false, TranslationY = 32 };

		public ObservableCollection<SettingsCustomerModel> cp_m_grouped
		{
			get { return im_settings_grouped; }
			set { im_settings_grouped = value; cf_save_changes(); }
		}

		public PageSettings()
		{
			(new AppToolbar()).cf_set_settings_toolbar(this);
			Title = "Settings";
			lv_settings.SeparatorColor = cl_globals.cp_c_separator_color;
			lv_settings.ItemTemplate = new DataTemplate(typeof(PageSettingsCell));
			lv_settings.GroupHeaderTemplate = new DataTemplate(typeof(PageSettingsGroupHeaderCell));
			Content = new StackLayout { BackgroundColor = cl_globals.cp_c_list_header, Children = { ai_loading, lv_settings } };
			cf_reload_list();
		}

		/// <summary>
		/// A publication whose password has not been given is locked and its switch disabled; so
		/// are all switches of a school not registered for push.
		/// </summary>
		public async void cf_reload_list()
		{
			EnewsData lo_data = new EnewsData { cp_cache = false };
			ObservableCollection<SettingsCustomerModel> lm_grouped = new ObservableCollection<SettingsCustomerModel>();
			ai_loading.IsVisible = true;
			foreach (CustomerModel lo_cust in App.AppSettings.cp_customers.ToList())
			{
				SettingsCustomerModel lo_group = new SettingsCustomerModel { customer_name = lo_cust.name, customer_code = lo_cust.code, cp_group = lm_grouped.Count };
				push_settings lo_push = null;
				try
				{
					lo_push = await lo_data.cf_get_push_settings(lo_cust.code);
				}
				catch (cl_exception) { }
				push_settingsBook[] lm_books = lo_push?.Items ?? new push_settingsBook[0];
				for (int i = 0; i < lm_books.Length; i++)
				{
					bool lb_locked = lm_books[i].cp_password_id > 0 && !App.AppSettings.cf_get_password(lm_books[i].cp_address_books_id).password_ok;
					lo_group.Add(new SettingsBook_ex
					{
						customer_code = lo_cust.code,
						cp_address_books_id = lm_books[i].cp_address_books_id,
						address_book_desc = lm_books[i].address_book_desc,
						cp_password_id = lm_books[i].cp_password_id,
						push = lm_books[i].push,
						cp_selected = lm_books[i].push == "Y",
						cp_lock_icon = lb_locked ? cl_globals.cp_image_prefix + "lock.png" : "",
						cp_enabled = !lb_locked && lo_cust.push_initiated == "Y",
						cp_group = lo_group.cp_group,
						cp_row = i,
						cp_last_row = (i == lm_books.Length - 1)
					});
				}
				lm_grouped.Add(lo_group);
			}
			im_settings_grouped = lm_grouped;
			ai_loading.IsVisible = false;
			cf_redraw();
		}

		/// <summary>
		/// Sets a switch from code and saves it; ab_redraw false leaves the redraw to the caller.
		/// </summary>
		public void cf_set_switch(int group, int row, bool state, bool ab_redraw)
		{
			im_settings_grouped[group][row].cp_selected = state;
			cp_m_grouped = im_settings_grouped;
			if (ab_redraw)
			{
				cf_redraw();
			}
		}

		/// <summary>
		/// Rebinds the list so the cells show the model's values.
		/// </summary>
		public void cf_redraw()
		{
			ib_master_manual_switch = true;
			lv_settings.ItemsSource = null;
			lv_settings.ItemsSource = im_settings_grouped;
			ib_master_manual_switch = false;
		}

		/// <summary>
		/// Marks this device's unread newsletters read for one school ("" for all stored schools),
		/// then refreshes the unread count and tells the user.
		/// </summary>
		public async Task cf_reset_unread(string customer_code)
		{
			EnewsData lo_data = new EnewsData { cp_cache = false };
			string ls_result;
			try
			{
				ls_result = await lo_data.cf_reset_unread(customer_code);
			}
			catch (cl_exception le)
			{
				ls_result = le.Message;
			}
			await lo_data.cf_get_unread(cl_globals.cp_device_id, cl_globals.cp_source, "U");
			await cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, ls_result == "0" ? "Unread alerts have been marked as read." : ls_result, "ok");
		}

		/// <summary>
		/// Saves at the service each row whose switch differs from the push value the service holds;
		/// a failure puts the row back and says why.
		/// </summary>
		private async void cf_save_changes()
		{
			List<SettingsBook_ex> lm_changed = im_settings_grouped.SelectMany(g => g).Where(b => b.cp_selected != (b.push == "Y")).ToList();
			foreach (SettingsBook_ex lo_book in lm_changed)
			{
				lo_book.push = lo_book.cp_selected ? "Y" : "N";
			}
			foreach (SettingsBook_ex lo_book in lm_changed)
			{
				bool lb_on = lo_book.push == "Y";
				string ls_result;
				try
				{
					ls_result = await new EnewsData { cp_cache = false }.cf_set_push_setting(lo_book.customer_code, lo_book.cp_address_books_id, lb_on);
				}
				catch (cl_exception le)
				{
					ls_result = le.Message;
				}
				if (ls_result != "0")
				{
					lo_book.push = lb_on ? "N" : "Y";
					lo_book.cp_selected = !lb_on;
					cf_redraw();
					await cl_globals.cp_main_page.DisplayAlert(cl_globals.cp_app_name, ls_result, "ok");
				}
			}
		}
	}

	/// <summary>
	/// A stored school's publications in the settings list.
	/// </summary>
	public class SettingsCustomerModel : ObservableCollection<SettingsBook_ex>
	{
		public string customer_name { get; set; }
		public string customer_code { get; set; }
		public int cp_group { get; set; }
		public int cp_row { get; set; }
	}

	/// <summary>
	/// A publication's push setting as its settings row shows it; push is what the service holds.
	/// </summary>
	public class SettingsBook_ex : push_settingsBook
	{
		public string customer_code { get; set; }
		public string cp_lock_icon { get; set; }
		public bool cp_selected { get; set; }
		public bool cp_enabled { get; set; }
		public int cp_group { get; set; }
		public int cp_row { get; set; }
		public bool cp_last_row { get; set; }
	}

	public class PageSettingsSwitchValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return value is bool && (bool)value; }
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return value is bool && (bool)value; }
	}

	public class PageSettingsSwitchEnabledConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return value is bool && (bool)value; }
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
	}

	/// <summary>
	/// A group or row number; anything else is -1, which the cells skip.
	/// </summary>
	public class PageSettingsGroupRowIDConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return value is int ? value : -1; }
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
	}

	/// <summary>
	/// True (visible) only on a group's last row.
	/// </summary>
	public class PageSettingsLastRowIDConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return value is bool && (bool)value; }
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
	}

	#region cells
		public class PageSettingsCell : ViewCell
		{
			public PageSettingsCell()
			{
				Icl_actions actions = DependencyService.Get<Icl_actions>();

				// Columns are a 3-unit left gap, the name taking the remaining width, 38 units for
				// the lock icon and 100 for the switch.
				Grid layoutGrid = new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = cl_globals.cp_c_list,
					RowDefinitions = new RowDefinitionCollection
					{
						new RowDefinition{ Height = new GridLength(cl_globals.cp_LV_RowHeight, GridUnitType.Star) },
					},
					ColumnDefinitions = new ColumnDefinitionCollection
					{
						new ColumnDefinition{ Width = new GridLength(3, GridUnitType.Absolute) },
						new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition{ Width = new GridLength(38, GridUnitType.Absolute) },
						new ColumnDefinition{ Width = new GridLength(100, GridUnitType.Absolute) }
					}
				};

				Label l_name = new Label
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					TextColor = cl_globals.cp_c_text
				};
				l_name.SetBinding(Label.TextProperty, "address_book_desc");
				l_name.LineBreakMode = LineBreakMode.WordWrap;


				Image l_lock = new Image
				{
					HorizontalOptions = LayoutOptions.Start
				};
				l_lock.SetBinding(Image.SourceProperty, "cp_lock_icon");
				l_lock.WidthRequest = 32;
				l_lock.TranslationX = 0;

				App.AppPush.cf_get_push_initialised();
				SwitchEx sw_push = new SwitchEx();
				// TwoWay, so a user flip updates cp_selected as well as raising Toggled.
				sw_push.SetBinding(SwitchEx.IsToggledProperty, new Binding("cp_selected", BindingMode.TwoWay, new PageSettingsSwitchValueConverter(), null));
                sw_push.SetBinding(SwitchEx.IsEnabledProperty, new Binding("cp_enabled", BindingMode.OneWay, new PageSettingsSwitchEnabledConverter(), null));
                // Group and row are carried on the switch so the Toggled handler can locate its
                // model entry.
                sw_push.SetBinding(SwitchEx.ii_group, new Binding("cp_group", BindingMode.OneWay, new PageSettingsGroupRowIDConverter(), null));
                sw_push.SetBinding(SwitchEx.ii_row, new Binding("cp_row", BindingMode.OneWay, new PageSettingsGroupRowIDConverter(), null));
				sw_push.HorizontalOptions = LayoutOptions.Start;
                sw_push.Toggled += Sw_push_Toggled;
				// Vertical nudge applied on UWP only.
				if (Device.RuntimePlatform == Device.UWP)
				{
					sw_push.TranslationY = 6;
				}

                sw_push.TranslationX = -8;

                layoutGrid.Children.Add(l_name, 1, 0);
                layoutGrid.Children.Add(l_lock, 2, 0);
				layoutGrid.Children.Add(sw_push, 3, 0);

                Grid buttonGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = cl_globals.cp_c_list,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition{ Height = new GridLength(8, GridUnitType.Absolute) },
                        new RowDefinition{ Height = new GridLength(cl_globals.cp_LV_RowHeight, GridUnitType.Star) },
                        new RowDefinition{ Height = new GridLength(8, GridUnitType.Absolute) }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition{ Width = new GridLength(300, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                    }
                };


                // The reset button is created only when push is initialised. The button grid is
                // still added below, left empty otherwise.
                if (App.AppPush.cf_get_push_initialised())
                {

                    ButtonEx b_grid_reset = new ButtonEx
                    {
                        Text = "Mark Unread Alerts As Read"
                    };
                    // Visibility follows cp_last_row through the converter, so the whole button
                    // grid shows or hides with it.
                    buttonGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("cp_last_row", BindingMode.OneWay, new PageSettingsLastRowIDConverter(), null));
                    b_grid_reset.SetBinding(ButtonEx.ii_group, new Binding("cp_group", BindingMode.OneWay, new PageSettingsGroupRowIDConverter(), null));
                    b_grid_reset.SetBinding(ButtonEx.ii_row, new Binding("cp_row", BindingMode.OneWay, new PageSettingsGroupRowIDConverter(), null));
                    b_grid_reset.Clicked += B_reset_Clicked;
                    b_grid_reset.BorderColor = actions.cf_get_colour_primary();

                    buttonGrid.Children.Add(b_grid_reset, 1, 1);
                }


                StackLayout v = new StackLayout
				{
					BackgroundColor = cl_globals.cp_c_list,
					Orientation = StackOrientation.Vertical,
					Children = { layoutGrid, buttonGrid }
				};

				View = v;
			}

            /// <summary>
            /// The button stays disabled while the reset is awaited, so repeated taps cannot start
            /// overlapping resets for the same customer.
            /// </summary>
            private async void B_reset_Clicked(object sender, EventArgs e)
            {
                ButtonEx b_reset = (ButtonEx)sender;
                // The group and row bound on the button pick the settings entry whose
                // customer_code is reset.
                SettingsBook_ex lo_book = PageSettings.im_settings_grouped[b_reset.cp_group][b_reset.cp_row];
                PageSettings lp_settings = (PageSettings)cl_globals.cp_main_page.Navigation.NavigationStack.Last();
                b_reset.IsEnabled = false;

                await lp_settings.cf_reset_unread(lo_book.customer_code);

                b_reset.IsEnabled = true;
            }

            /// <summary>
            /// Writes a user toggle back to the page model. Switches whose group or row is -1 are
            /// skipped.
            /// </summary>
            private void Sw_push_Toggled(object sender, ToggledEventArgs e)
            {
                SwitchEx s = (SwitchEx)sender;
                if (s.cp_group != -1 && s.cp_row != -1)
                {
                    Dictionary<int, bool> lm_manual_rows;
                    bool manual = false;

                    // A true entry for this group and row marks a toggle raised by code, not by
                    // the user. It is cleared here, so each entry suppresses exactly one Toggled
                    // event.
                    PageSettings.id_manual_switch.TryGetValue(s.cp_group, out lm_manual_rows);
                    if (lm_manual_rows != null)
                    {
                        lm_manual_rows.TryGetValue(s.cp_row, out manual);
                        if (manual)
                        {
                            PageSettings.id_manual_switch[s.cp_group][s.cp_row] = false;
                        }
                    }

                    // Model write-back is skipped while ib_master_manual_switch is set, so bulk
                    // changes made by code do not echo back into the model.
                    if (!manual && !PageSettings.ib_master_manual_switch)
                    {
                        try
                        {

                            // Assumes the top of the navigation stack is a PageSettings. Otherwise
                            // the cast throws and the catch below swallows it.
                            PageSettings lp_settings = (PageSettings)cl_globals.cp_main_page.Navigation.NavigationStack.Last();

                            ObservableCollection<SettingsCustomerModel> lm_grouped = lp_settings.cp_m_grouped;
                            lm_grouped[s.cp_group][s.cp_row].cp_selected = e.Value;
                            // The collection is assigned back so that the cp_m_grouped setter runs
                            // after the row has changed.
                            lp_settings.cp_m_grouped = lm_grouped;

                        }
                        catch (Exception)
                        {
                            s = (SwitchEx)sender;
                        }
                    }
                }               
            }
		}

    public class PageSettingsGroupHeaderCell : ViewCell
    {
        public PageSettingsGroupHeaderCell()
        {
            GUIHelper h = new GUIHelper();
            Icl_actions actions = DependencyService.Get<Icl_actions>();

            Label l_name = h.cf_get_header("customer_name");
            l_name.TranslationX = 0;
            StackLayout v_header = h.cf_get_header_view(new List<View>() { l_name });

            ButtonEx b_toggle = new ButtonEx { Text = "Off/On", Margin = new Thickness(0, 4, 0, 4) };
            b_toggle.SetBinding(ButtonEx.ii_group, new Binding("cp_group", BindingMode.OneWay, new PageSettingsGroupRowIDConverter(), null));
            b_toggle.SetBinding(ButtonEx.ii_row, new Binding("cp_row", BindingMode.OneWay, new PageSettingsGroupRowIDConverter(), null));
            b_toggle.BorderColor = actions.cf_get_colour_primary();
            b_toggle.Clicked += B_toggle_Clicked;

            Grid layoutGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = cl_globals.cp_c_list_header,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = new GridLength(cl_globals.cp_LV_RowHeight + 6, GridUnitType.Star) },
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(3, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(90, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(15, GridUnitType.Absolute) }
                }
            };
            layoutGrid.Children.Add(v_header, 1, 0);
            // The group toggle button is added only when push is initialised. Otherwise the
            // 90-unit column stays empty.
            if (App.AppPush.cf_get_push_initialised())
            {
                layoutGrid.Children.Add(b_toggle, 2, 0);
            }

            View = layoutGrid;
        }

        /// <summary>
        /// Sets every enabled switch in the group to one state, chosen from the current mix.
        /// Disabled rows are neither counted nor changed.
        /// </summary>
        private void B_toggle_Clicked(object sender, EventArgs e)
        {
            int selected = 0;
            int deselected = 0;
            int enabled_count = 0;
            bool state_set = true;
            ButtonEx b_toggle = (ButtonEx)sender;
            SettingsCustomerModel cust = PageSettings.im_settings_grouped[b_toggle.cp_group];
            PageSettings lp_settings = (PageSettings)cl_globals.cp_main_page.Navigation.NavigationStack.Last();

            for (int i = 0; i < cust.Count; i++)
            {
                if (cust[i].cp_enabled)
                {
                    if (cust[i].cp_selected)
                    {
                        selected++;
                    }
                    else
                    {
                        deselected++;
                    }
                    enabled_count++;
                }
            }
            // Turns the group off when all enabled rows are on, or when there are more off than on
            // but at least one is on. With 3 enabled rows, 1 on and 2 off gives off. If no row is
            // enabled, 0 == 0 also picks off, but the second loop then changes nothing.
            if (selected == enabled_count || (deselected > selected && selected > 0))
            {
                state_set = false;
            }
            else if (deselected == enabled_count || (selected >= deselected && deselected > 0))
            {
                state_set = true;
            }


            for (int i = 0; i < cust.Count; i++)
            {
                if (cust[i].cp_enabled)
                {
                    // The loop index is the row within the group, so rows are addressed by
                    // position in cust.
                    lp_settings.cf_set_switch(b_toggle.cp_group, i, state_set, false);
                }
            }

            // Redraws once after the whole group is set, not once per switch.
            lp_settings.cf_redraw();
        }
    }
        #endregion
}
