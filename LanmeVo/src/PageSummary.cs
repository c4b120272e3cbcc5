/*
 * A Xamarin.Forms page that shows a summary screen: a logo or name header, three summary values
 * with icons, and contact details laid out in a grid, all over a full-screen background. The
 * constructor builds the layout once and wires tap gestures that pass the current label text to
 * the platform action service. Each time the page appears, OnAppearing calls cf_load_info and
 * cf_load_summary, which fetch data without the cache and fill the labels and logo asynchronously.
 * OnSizeAllocated re-centres the children on each resize, records orientation in b_landscape and
 * shrinks the logo on short screens.
 */
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanmeVo
{
    public class PageSummary : ContentPage
    {
        public Grid grid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            IsVisible = false
        };

        public Label l_24 = new Label
        {
            Text = "",
            TranslationY = 10,
            TextColor = cl_globals.cp_c_summary_text
        };

        public Label l_7 = new Label
        {
            Text = "", TranslationY = 10,
            TextColor = cl_globals.cp_c_summary_text
        };

        public Label l_14 = new Label
        {
            Text = "",
            TranslationY = 10,
            TextColor = cl_globals.cp_c_summary_text
        };

        public Label l_phone = new Label
        {
            Text = "",
            TranslationY = 10,
            TextColor = cl_globals.cp_c_summary_text
        };

        public Label l_email = new Label
        {
            Text = "",
            TranslationY = 10,
            TextColor = cl_globals.cp_c_summary_text
        };

        public Label l_web = new Label
        {
            Text = "",
            TranslationY = 10,
            TextColor = cl_globals.cp_c_summary_text
        };

        public Label l_addr1 = new Label
        {
            Text = "",
            TranslationY = 10,
            TextColor = cl_globals.cp_c_summary_text
        };

        public Label l_addr2 = new Label
        {
            Text = "",
            TranslationY = 10,
            TextColor = cl_globals.cp_c_summary_text
        };

        /// <summary>
        /// Shown only when cl_globals.cp_csc is empty and the page is in portrait; the placeholders
        /// are filled in the constructor.
        /// </summary>
        public Label l_nocust = new Label
        {
            Text = "No {plural} have been selected. Please select " +
                   "a {single} from the + toolbar item.",
            TextColor = cl_globals.cp_c_summary_text,
            HorizontalTextAlignment = TextAlignment.Center,
            IsVisible = false
        };

        public ActivityIndicator ai_loading = new ActivityIndicator
        {
            IsRunning = true,
            IsVisible = false
        };

        /// <summary>
        /// Starts true, so l_nocust stays hidden on the first OnAppearing until OnSizeAllocated has
        /// measured the real orientation.
        /// </summary>
        public bool b_landscape = true;

        public Image img_logo = new Image
        {
            Aspect = Aspect.AspectFit,
            WidthRequest = 500,
            HeightRequest = 250
        };

        public Image img_name = new Image
        {
            Aspect = Aspect.AspectFit,
            WidthRequest = 650,
            HeightRequest = 82,
            IsVisible = false
        };

        private Label l_name = new Label
        {
            Text = "",
            FontSize = 36,
            TextColor = cl_globals.cp_c_summary_title,
            HorizontalTextAlignment = TextAlignment.Center
        };

        private Label l_dev = new Label
        {
            Text = "Developed by {app} ({www})",
            FontSize = 12,
            TextColor = cl_globals.cp_c_summary_text.MultiplyAlpha(0.4),
            HorizontalTextAlignment = TextAlignment.Center
        };


        /// <summary>
        /// Child order matters: OnSizeAllocated reaches the summary stack as Children[2] and
        /// l_nocust as Children[1], by index.
        /// </summary>
        private RelativeLayout layout_summary = new RelativeLayout();


        public PageSummary()
        {
            // The AppToolbar is set up only on iOS tablets; every other device and platform skips
            // it.
            if (Device.Idiom == TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS)
            {
                AppToolbar lt_toolbar = new AppToolbar();
                lt_toolbar.cf_set_toolbar(this, true);
            }

            // The placeholder tokens in the label text are swapped for global titles once, at
            // construction.
            l_nocust.Text = l_nocust.Text.Replace("{plural}", cl_globals.cp_title_plural);
            l_nocust.Text = l_nocust.Text.Replace("{single}", cl_globals.cp_title_your);

            // One specific app identifier gets a fixed developer name and web address; every other
            // app uses its configured name and web address.
            if (cl_globals.cp_app.Equals("primaryoshcare"))
            {
                l_dev.Text = l_dev.Text.Replace("{app}", "Kids Bulletin");
                l_dev.Text = l_dev.Text.Replace("{www}", "www.kidsbulletin.example");
            }
            else
            {
                l_dev.Text = l_dev.Text.Replace("{app}", cl_globals.cp_app_name);
                l_dev.Text = l_dev.Text.Replace("{www}", cl_globals.cp_app_web);
            }

            // This one service instance is captured by all four tap handlers below, so each tap
            // reuses it rather than resolving it again.
            Icl_actions lcl_action = DependencyService.Get<Icl_actions>();

            l_dev.Text += " v" + lcl_action.cf_get_version_name();

            // Five fixed 36-unit rows make a grid 180 units tall, and the four columns total 477
            // units (29+128+64+256). Column 0 holds icons, column 1 the summary values, column 2
            // captions and column 3 contact values.
            var rowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition {Height = new GridLength(36)},
                new RowDefinition {Height = new GridLength(36)},
                new RowDefinition {Height = new GridLength(36)},
                new RowDefinition {Height = new GridLength(36)},
                new RowDefinition {Height = new GridLength(36)}
            };

            var colDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(29)},
                new ColumnDefinition {Width = new GridLength(128)},
                new ColumnDefinition {Width = new GridLength(64)},
                new ColumnDefinition {Width = new GridLength(256)}
            };
            grid.RowDefinitions = rowDefinitions;
            grid.ColumnDefinitions = colDefinitions;

            ImageCR img_24 = new ImageCR
            {
                Tint = cl_globals.cp_c_summary_text,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 32,
                HeightRequest = 32,
                TranslationY = 4
            };
            ImageCR img_7 = new ImageCR
            {
                Tint = cl_globals.cp_c_summary_text,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 32,
                HeightRequest = 32,
                TranslationY = 3
            };
            ImageCR img_14 = new ImageCR
            {
                Tint = cl_globals.cp_c_summary_text,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 32,
                HeightRequest = 32,
                TranslationY = 3
            };

            // A "black" setting picks the icon files with a "b" suffix; any other value uses the
            // plain files.
            if (cl_globals.cp_summary_icon_colour.Equals("black"))
            {
                img_24.Source = cl_globals.cp_image_prefix + "summary_24b.png";
                img_7.Source = cl_globals.cp_image_prefix + "summary_7b.png";
                img_14.Source = cl_globals.cp_image_prefix + "summary_14b.png";
            }
            else
            {
                img_24.Source = cl_globals.cp_image_prefix + "summary_24.png";
                img_7.Source = cl_globals.cp_image_prefix + "summary_7.png";
                img_14.Source = cl_globals.cp_image_prefix + "summary_14.png";
            }

            // Icons and summary values use rows 0, 2 and 4 only, leaving a blank row between each
            // pair.
            grid.Children.Add(img_24, 0, 0);
            grid.Children.Add(img_7, 0, 2);
            grid.Children.Add(img_14, 0, 4);

            grid.Children.Add(l_24, 1, 0);
            grid.Children.Add(l_7, 1, 2);
            grid.Children.Add(l_14, 1, 4);


            grid.Children.Add(new Label
            {
                Text = "Phone:",
                TranslationY = 10,
                TextColor = cl_globals.cp_c_summary_text
            }, 2, 0);

            grid.Children.Add(new Label
            {
                Text = "Email:",
                TranslationY = 10,
                TextColor = cl_globals.cp_c_summary_text
            }, 2, 1);

            grid.Children.Add(new Label
            {
                Text = "Website:",
                TranslationY = 10,
                TextColor = cl_globals.cp_c_summary_text
            }, 2, 2);

            grid.Children.Add(new Label
            {
                Text = "Address:",
                TranslationY = 10,
                TextColor = cl_globals.cp_c_summary_text
            }, 2, 3);

            grid.Children.Add(l_phone, 3, 0);
            grid.Children.Add(l_email, 3, 1);
            grid.Children.Add(l_web, 3, 2);
            grid.Children.Add(l_addr1, 3, 3);
            // The second address line sits in row 4 with no caption, directly under the first line
            // in row 3.
            grid.Children.Add(l_addr2, 3, 4);

            StackLayout grid_sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = {grid}
            };


            Image background = new Image
            {
                Source = cl_globals.cp_image_prefix + "background.png",
                Aspect = Aspect.AspectFill
            };

            StackLayout summary_sl = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 32, 0, 0),
                Children = {img_logo, img_name, l_name, grid_sl}
            };

            // The background is pinned at the origin and sized to the parent's full width and
            // height, so it sits behind the later children.
            layout_summary.Children.Add(background, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            layout_summary.Children.Add(l_nocust, Constraint.Constant(0), Constraint.Constant(32));

            layout_summary.Children.Add(summary_sl, Constraint.Constant(0), Constraint.Constant(16));
            layout_summary.Children.Add(ai_loading, Constraint.Constant(0), Constraint.Constant(32));
            // The developer line is centred from its own measured width and sits 20 units above
            // the bottom. Example: parent width 1000 and label width 300 give X = 350.
            layout_summary.Children.Add(l_dev,
                Constraint.RelativeToParent((p) => { return p.Width / 2 - l_dev.Width / 2; }),
                Constraint.RelativeToParent((p) => { return (p.Height) - 20; }));

            TapGestureRecognizer tap_email = new TapGestureRecognizer();
            // Each handler reads the label's Text when the tap happens, so it acts on whatever
            // cf_load_info last wrote, and on an empty string before any load.
            tap_email.Tapped += (object s, EventArgs e) =>
            {
                lcl_action.cf_action_email(l_email.Text, "", "", false);
            };
            l_email.GestureRecognizers.Add(tap_email);

            TapGestureRecognizer tap_phone = new TapGestureRecognizer();
            tap_phone.Tapped += (object s, EventArgs e) =>
            {
                lcl_action.cf_action_phone(l_phone.Text, false);
            };
            l_phone.GestureRecognizers.Add(tap_phone);

            TapGestureRecognizer tap_web = new TapGestureRecognizer();
            tap_web.Tapped += (object s, EventArgs e) =>
            {
                lcl_action.cf_action_webpage(l_web.Text);
            };
            l_web.GestureRecognizers.Add(tap_web);

            TapGestureRecognizer tap_map = new TapGestureRecognizer();
            // One recognizer is shared by both address labels, and both lines are always passed
            // together.
            tap_map.Tapped += (object s, EventArgs e) =>
            {
                lcl_action.cf_action_map(l_addr1.Text, l_addr2.Text);
            };
            l_addr1.GestureRecognizers.Add(tap_map);
            l_addr2.GestureRecognizers.Add(tap_map);

            this.Content = layout_summary;
            this.BackgroundColor = cl_globals.cp_c_list_header;
            if (Device.RuntimePlatform == Device.iOS)
            {
                NavigationPage.SetHasBackButton(this, true);
                NavigationPage.SetHasNavigationBar(this, true);
            }

            // Phones, and tablets or desktops on iOS, show cp_csi as the title; tablets and
            // desktops on other platforms get an empty title.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    this.Title = cl_globals.cp_csi;
                }
                else
                {
                    this.Title = "";

                }

            }
            else
            {

                this.Title = cl_globals.cp_csi;
            }

        }

        /// <summary>
        /// Sends the current email label text to the platform email action, the same call the email
        /// tap handler makes.
        /// </summary>
        private void L_email_Focused(object sender, FocusEventArgs e)
        {
            Icl_actions lcl_action = DependencyService.Get<Icl_actions>();
            lcl_action.cf_action_email(l_email.Text, "", "", false);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // When cp_csc is empty, visibility follows portrait orientation; otherwise the label
            // is hidden.
            l_nocust.IsVisible = cl_globals.cp_csc.Equals("") ? b_landscape == false : false;

            // Both loaders are async void and start without being awaited, so they run
            // concurrently and this method returns at once. Passing false makes every appearance
            // bypass the cache.
            cf_load_info(false);
            cf_load_summary(false);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            //centre the image on the screen
            double d_width = layout_summary.Children[2].Width;
            // Width is 0 before the first layout pass, so the request is set only after the stack
            // has been measured. Giving it the full page width lets its Center options centre the
            // content.
            if (d_width > 0)
            {
                layout_summary.Children[2].WidthRequest = width;
            }

            b_landscape = width > height;

            if (cl_globals.cp_csc.Equals(""))
            {
                // Same rule as OnAppearing, re-evaluated on each resize so rotating the device
                // shows or hides the label.
                l_nocust.IsVisible = b_landscape == false;

                d_width = layout_summary.Children[1].Width;
                if (d_width > 0)
                {
                    // Centres the label by offset. Example: page width 800 and label width 300
                    // give TranslationX = 250.
                    layout_summary.Children[1].TranslationX = width / 2 - d_width / 2;
                }


            }
            else
            {
                l_nocust.IsVisible = false;
            }

            d_width = ai_loading.Width;
            if (d_width > 0)
            {
                ai_loading.TranslationX = width / 2 - d_width / 2;
            }

            // Below 560 units of height, 310 units are kept for the rest of the content and the
            // logo takes what is left, floored at 2. Example: height 500 gives 190, and height 300
            // gives max(-10, 2) = 2.
            if (height < 560)
            {
                img_logo.HeightRequest = Math.Max(height - 310, 2);
            }
            else
            {
                img_logo.HeightRequest = 250;
            }

        }

        /// <summary>
        /// Fills the contact labels from the customer details. If the fetch throws cl_exception, or
        /// returns null, the labels keep their previous text.
        /// </summary>
        public async void cf_load_info(bool ab_use_cache)
        {
            EnewsData ed = new EnewsData();

            client_details cd;

            // Caching is switched off only when asked. When true is passed, EnewsData keeps its
            // own cp_cache setting.
            if (ab_use_cache == false)
            {
                ed.cp_cache = false;
            }

            try
            {
                cd = await ed.cf_get_customer_details();
            }
            catch (cl_exception)
            {
                cd = null;
            }

            if (cd != null)
            {
                string ls_addr1;
                string ls_addr2;

                // The address splits at the first newline only. Example: "1 Main St\nTown 1234"
                // gives "1 Main St" and "Town 1234". Any later newlines stay inside the second
                // line, and with no newline the second line is empty.
                int li_pos = cd.address.IndexOf("\n");

                if (li_pos == -1)
                {
                    ls_addr1 = cd.address;
                    ls_addr2 = "";
                }
                else
                {
                    ls_addr1 = cd.address.Substring(0, li_pos);
                    ls_addr2 = cd.address.Substring(li_pos + 1);
                }

                l_phone.Text = cd.phone;
                l_email.Text = cd.email;
                l_web.Text = cd.web;
                l_addr1.Text = ls_addr1;
                l_addr2.Text = ls_addr2;

            }
        }

        /// <summary>
        /// Loads the three summary values and then the header logo, showing the spinner meanwhile.
        /// Visibility of the grid and logo is decided at the end, from cp_csc, whatever happened to
        /// the fetches.
        /// </summary>
        public async void cf_load_summary(bool ab_use_cache)
        {
            EnewsData ed = new EnewsData();

            summaries ss;

            // Clears any previous logo first, so a stale image is not shown while loading or after
            // a failed download.
            img_logo.Source = "blank.png";

            ai_loading.IsVisible = true;

            if (ab_use_cache == false)
            {
                ed.cp_cache = false;
            }

            try
            {
                ss = await ed.cf_get_summary();
            }
            catch (cl_exception)

            {
                ss = null;
            }

            // On a null result or a cl_exception, the summary labels keep their previous values.
            // Only the first item's three fields are read.
            if (ss != null)
            {
                l_24.Text = ss.Items[0].cp_24d;
                l_7.Text = ss.Items[0].cp_7d;
                l_14.Text = ss.Items[0].cp_14d;
            }


            // Custom builds use the bundled logo and name images instead of downloading. Android
            // takes the bare resource name, and other platforms take a path under Images/.
            if (cl_globals.cp_custom)
            {
                // Either the text name is shown, or it is blanked and hidden and the bundled name
                // image is shown in its place.
                if (cl_globals.cp_show_summary_name)
                {
                    l_name.Text = cl_globals.cp_csn;
                    img_name.IsVisible = false;
                }
                else
                {
                    l_name.Text = "";
                    l_name.IsVisible = false;
                    img_name.IsVisible = true;
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    img_logo.Source = "logo";
                    img_name.Source = "name";
                }
                else
                {
                    img_logo.Source = "Images/logo";
                    img_name.Source = "Images/name";
                }
            }
            else
            {

                l_name.Text = cl_globals.cp_csn;

                try
                {
                    // The query carries the cp_csc value, f=logo, the app group and the current
                    // dark or light mode, so the server can return a mode-specific logo.
                    string ls_url = cl_globals.cp_url_f +
                                    "c=" +
                                    cl_globals.cp_csc +
                                    "&f=logo" + "&a=" +
                                    cl_globals.cp_app_group +
                                    "&mode=" +
                                    App.AppSettings.cp_dark_light;

                    using var httpClient = new System.Net.Http.HttpClient();
                    var response = await httpClient.GetByteArrayAsync(ls_url);

                    // An empty body falls back to the bundled logo, using the same per-platform
                    // naming as the custom branch.
                    if (response.Length == 0)

                    {
                        if (Device.RuntimePlatform == Device.Android)
                            {
                                img_logo.Source = "logo";
                            }
                            else
                            {
                            img_logo.Source = "Images/logo";
                            }
                    }
                    else
                    {
                        // The factory builds a new MemoryStream over the same byte array each time
                        // it runs, so the image can be read again if needed.
                        img_logo.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(response));
                    }
                        

                }
                catch (Exception)
                {
                }

            }

            // With an empty cp_csc, the grid and logo stay hidden even if the data loaded.
            grid.IsVisible = cl_globals.cp_csc != "";

            img_logo.IsVisible = cl_globals.cp_csc != "";

            // The spinner is hidden only after all awaits above have finished, including the logo
            // download.
            ai_loading.IsVisible = false;


        }
    }
}
