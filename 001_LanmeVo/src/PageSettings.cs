using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Essentials;
using Xamarin.Forms;


namespace LanmeVo
{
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
					BackgroundColor = (Color)cl_globals.cp_c_list,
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
					TextColor = (Color)cl_globals.cp_c_text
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
				SwitchEx Sw_push = new SwitchEx();
				// TwoWay, so a user flip updates cp_selected as well as raising Toggled.
				Sw_push.SetBinding(SwitchEx.IsToggledProperty, new Binding("cp_selected", BindingMode.TwoWay, new PageSettingsSwitchValueConverter(), null));
                Sw_push.SetBinding(SwitchEx.IsEnabledProperty, new Binding("cp_enabled", BindingMode.OneWay, new PageSettingsSwitchEnabledConverter(), null));
                // Group and row are carried on the switch so the Toggled handler can locate its
                // model entry.
                Sw_push.SetBinding(SwitchEx.ii_group, new Binding("cp_group", BindingMode.OneWay, new PageSettingsGroupRowIDConverter(), null));
                Sw_push.SetBinding(SwitchEx.ii_row, new Binding("cp_row", BindingMode.OneWay, new PageSettingsGroupRowIDConverter(), null));
				Sw_push.HorizontalOptions = LayoutOptions.Start;
                Sw_push.Toggled += Sw_push_Toggled;
				// Vertical nudge applied on UWP only.
				if (Device.RuntimePlatform == "UWP")
				{
					Sw_push.TranslationY = 6;
				}

                Sw_push.TranslationX = -8;

                layoutGrid.Children.Add(l_name, 1, 0);
                layoutGrid.Children.Add(l_lock, 2, 0);
				layoutGrid.Children.Add(Sw_push, 3, 0);

                Grid buttonGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = (Color)cl_globals.cp_c_list,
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
                    b_grid_reset.BorderColor = (Color)actions.cf_get_colour_primary();

                    buttonGrid.Children.Add(b_grid_reset, 1, 1);
                }


                StackLayout v = new StackLayout
				{
					BackgroundColor = (Color)cl_globals.cp_c_list,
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
                SettingsBook_ex cust = PageSettings.im_settings_grouped[b_reset.cp_group][b_reset.cp_row];
                PageSettings pg = (PageSettings)cl_globals.cp_main_page.Navigation.NavigationStack.Last();
                b_reset.IsEnabled = false;

                await pg.cf_reset_unread(cust.customer_code);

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
                    Dictionary<int, bool> temp;
                    bool manual = false;

                    // A true entry for this group and row marks a toggle raised by code, not by
                    // the user. It is cleared here, so each entry suppresses exactly one Toggled
                    // event.
                    PageSettings.id_manual_switch.TryGetValue(s.cp_group, out temp);
                    if (temp != null)
                    {
                        temp.TryGetValue(s.cp_row, out manual);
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
                            PageSettings cust = (PageSettings)cl_globals.cp_main_page.Navigation.NavigationStack.Last();

                            ObservableCollection<SettingsCustomerModel> tmp = cust.cp_m_grouped;
                            tmp[s.cp_group][s.cp_row].cp_selected = e.Value;
                            // The collection is assigned back so that the cp_m_grouped setter runs
                            // after the row has changed.
                            cust.cp_m_grouped = tmp;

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
            b_toggle.BorderColor = (Color)actions.cf_get_colour_primary();
            b_toggle.Clicked += B_toggle_Clicked;

            Grid Original = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)cl_globals.cp_c_list_header,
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
            Original.Children.Add(v_header, 1, 0);
            // The group toggle button is added only when push is initialised. Otherwise the
            // 90-unit column stays empty.
            if (App.AppPush.cf_get_push_initialised())
            {
                Original.Children.Add(b_toggle, 2, 0);
            }

            View = Original;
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
            PageSettings c = (PageSettings)cl_globals.cp_main_page.Navigation.NavigationStack.Last();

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
                    c.cf_set_switch(b_toggle.cp_group, i, state_set, false);
                }
            }

            // Redraws once after the whole group is set, not once per switch.
            c.cf_redraw();
        }
    }
        #endregion
}
