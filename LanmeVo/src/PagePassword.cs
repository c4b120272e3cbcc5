/*
 * Password page for a publication or a whole customer. OK sends the typed password to
 * cf_check_password with the cache off, and only a "Y" answer counts as correct. An accepted
 * password is saved into App.AppSettings, on the customer entry for "CUST" and as a PasswordsModel
 * otherwise. Then ib_last_password_ok is set and the page pops. The static ib_password_screen_open
 * follows the page's lifetime so that another page can wait for it to close.
 */
using System;
using Xamarin.Forms;

namespace LanmeVo
{
    /// <summary>
    /// Asks for the password of a publication (type "AB") or of the whole school (type "CUST").
    /// A good one is stored and the page closes; otherwise the user is told and the page stays.
    /// </summary>
    public class PagePassword : ContentPage
    {
        /// <summary>
        /// True while this page is open; PageBooks waits for it to close before reading
        /// ib_last_password_ok.
        /// </summary>
        public static bool ib_password_screen_open = false;
        /// <summary>
        /// This page only ever sets it, to true, after a password is accepted.
        /// </summary>
        public static bool ib_last_password_ok = false;
        public Label l_guide;
        public Label l_error;
        public Entry e_password;
        public Button b_ok;

        private int ii_password_id;
        private int ii_address_books_id;
        private string is_customer_code;
        private string is_type;

        public PagePassword(int password_id, int address_books_id, bool has_password, string customer_code, string type)
        {
            // Set already at construction, so the flag is true from the moment the page is
            // created, before it is pushed and appears.
            ib_password_screen_open = true;
            (new AppToolbar()).cf_set_passwords_toolbar(this);
            ii_password_id = password_id;
            ii_address_books_id = address_books_id;
            is_customer_code = customer_code;
            is_type = type;

            l_guide = new Label { TextColor = cl_globals.cp_c_text, HorizontalTextAlignment = TextAlignment.Center };
            l_guide.Text = (type == "CUST" ? "This " + cl_globals.cp_title_single : "This publication") + " is protected by a password. "
                + (has_password ? "The stored password is no longer correct. Please enter the new password." : "Please enter the password.");
            l_error = new Label { TextColor = cl_globals.cp_c_text, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
            e_password = new Entry
            {
                Placeholder = "Password",
                IsPassword = true,
                TextColor = cl_globals.cp_c_text_black,
                PlaceholderColor = cl_globals.cp_c_text_50,
                BackgroundColor = cl_globals.cp_c_list
            };
            b_ok = new Button { Text = "OK" };
            b_ok.Clicked += B_ok_Clicked;

            Content = new StackLayout
            {
                Padding = new Thickness(8, 32, 8, 0),
                BackgroundColor = cl_globals.cp_c_list_header,
                Children = { l_guide, e_password, b_ok, l_error }
            };
            Title = "Password";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ib_password_screen_open = true;
        }

        protected override void OnDisappearing()
        {
            ib_password_screen_open = false;
            base.OnDisappearing();
        }

        private async void B_ok_Clicked(object sender, EventArgs e)
        {
            string ls_password = e_password.Text ?? "";
            // Starts as "N", so a check that throws is still treated as a wrong password.
            string ls_result = "N";
            if (ls_password == "")
            {
                l_error.Text = "Please enter the password.";
                l_error.IsVisible = true;
                return;
            }
            EnewsData lo_data = new EnewsData { cp_cache = false };
            // Disabled while the check runs so a second tap cannot start another one; it is
            // re-enabled whether the check answered or threw.
            b_ok.IsEnabled = false;
            // The default error, replaced by the exception's message when the check fails with
            // cl_exception.
            l_error.Text = "The password is not correct.";
            try
            {
                ls_result = await lo_data.cf_check_password(ii_password_id.ToString(), ls_password, is_type);
            }
            catch (cl_exception le)
            {
                l_error.Text = le.Message;
            }
            b_ok.IsEnabled = true;
            if (ls_result != "Y")
            {
                l_error.IsVisible = true;
                return;
            }
            if (is_type == "CUST")
            {
                App.AppSettings.cf_get_customer(is_customer_code).password = ls_password;
                App.AppSettings.cf_save_settings();
            }
            else
            {
                App.AppSettings.cf_save_password(new PasswordsModel { address_books_id = ii_address_books_id, password_id = ii_password_id, password_ok = true, password = ls_password, customer_code = is_customer_code });
            }
            // Set before PopAsync, so the result is already true by the time OnDisappearing clears
            // ib_password_screen_open for a page waiting on that flag.
            ib_last_password_ok = true;
            await Navigation.PopAsync();
        }
    }
}
