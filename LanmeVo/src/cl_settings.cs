using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace LanmeVo
{
    /// <summary>
    /// The app's stored settings (sqlite-net in the personal folder): the AppSettingsModel row
    /// (ID 1), the stored schools (CustomerModel) and publication passwords (PasswordsModel).
    /// </summary>
    public class cl_settings
    {
        public enum AppTheme { AppTheme_Default, AppTheme_Dark }

        SQLiteConnection io_db;
        List<CustomerModel> im_customers = new List<CustomerModel>();

        public string cp_device { get; set; } = ""; //"Android", "iOS" or "UWP"; cl_globals.cp_source reads it
        public string cp_dark_light { get; set; } = "light"; //"dark" or "light", sent as mode= for logos and headers
        public List<CustomerModel> cp_customers { get { return im_customers; } } //the stored schools; selected marks the current one

        public void cf_init(string appID, string device, AppTheme theme)
        {
            cp_device = device;
            cp_dark_light = (theme == AppTheme.AppTheme_Dark) ? "dark" : "light";
            cl_globals.cp_title_single = "school";
            cl_globals.cp_title_your = "school";
            cl_globals.cp_title_plural = "schools";
            cl_globals.cp_app_name = "LanmeVo";
            cl_globals.cp_app_web = "www.lanmevo.example";
            cl_globals.cp_app_phone_au = "03 9876 5432";
            cl_globals.cp_app_phone_us = "555 0100";
            cl_globals.cp_app_phone_nz = "09 876 5432";
            cl_globals.cp_app_phone_uk = "020 7946 0000";

            io_db = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "lanmevo.db3"));
            io_db.CreateTable<AppSettingsModel>();
            io_db.CreateTable<CustomerModel>();
            io_db.CreateTable<PasswordsModel>();

            AppSettingsModel lo_row = io_db.Find<AppSettingsModel>(1);
            if (lo_row == null)
            {
                // First start: a new device id, stored at once.
                cl_globals.cp_device_id = Guid.NewGuid().ToString();
                cf_save_settings();
                return;
            }
            cl_globals.cp_csc = lo_row.csc ?? "";
            cl_globals.cp_csn = lo_row.csn ?? "";
            cl_globals.cp_device_id = lo_row.did;
            cl_globals.cp_push_unread = lo_row.unread;
            cl_globals.cp_push_device_id = lo_row.push_device_id;
            cl_globals.cp_last_password = lo_row.last_password;
            cl_globals.cp_push_version = lo_row.push_version;
            // An older install's device id: PageBooks moves its schools across.
            if (lo_row.push_version < cl_globals.cp_push_version_current && !string.IsNullOrEmpty(lo_row.did))
            {
                cl_globals.cp_old_preferences_found = lo_row.did;
            }
            im_customers = io_db.Table<CustomerModel>().ToList();
        }

        /// <summary>
        /// Writes cl_globals' values and the stored schools.
        /// </summary>
        public void cf_save_settings()
        {
            cl_globals.cp_push_version = cl_globals.cp_push_version_current;
            io_db.InsertOrReplace(new AppSettingsModel
            {
                ID = 1,
                csc = cl_globals.cp_csc,
                csn = cl_globals.cp_csn,
                did = cl_globals.cp_device_id,
                unread = cl_globals.cp_push_unread,
                push_device_id = cl_globals.cp_push_device_id,
                last_password = cl_globals.cp_last_password,
                push_version = cl_globals.cp_push_version
            });
            io_db.RunInTransaction(() =>
            {
                io_db.DeleteAll<CustomerModel>();
                io_db.InsertAll(im_customers);
            });
        }

        /// <summary>
        /// ab_select: stores the school (replacing one with its code) and makes it current.
        /// Otherwise push_initiated "N" withdraws it (the first remaining school, or none, becomes
        /// current if it was), and anything else stores it leaving the current school as it is.
        /// Saves; returns 0.
        /// </summary>
        public int cf_add_customer(CustomerModel am_customer, bool ab_select)
        {
            CustomerModel lo_old = cf_get_customer(am_customer.code);
            if (!ab_select && am_customer.push_initiated == "N")
            {
                im_customers.Remove(lo_old);
                if (am_customer.code == cl_globals.cp_csc)
                {
                    cf_select(im_customers.FirstOrDefault());
                }
            }
            else
            {
                if (lo_old != null)
                {
                    am_customer.password = am_customer.password ?? lo_old.password;
                    am_customer.selected = lo_old.selected;
                    im_customers[im_customers.IndexOf(lo_old)] = am_customer;
                }
                else
                {
                    am_customer.selected = false;
                    im_customers.Add(am_customer);
                }
                if (ab_select)
                {
                    cf_select(am_customer);
                }
            }
            cf_save_settings();
            return 0;
        }

        void cf_select(CustomerModel am_customer)
        {
            foreach (CustomerModel lo_cust in im_customers)
            {
                lo_cust.selected = (lo_cust == am_customer);
            }
            cl_globals.cp_csc = am_customer?.code ?? "";
            cl_globals.cp_csn = am_customer?.name ?? "";
            PageBooks.ib_do_refresh = true; //the books list shows the new current school when it next appears
        }

        public CustomerModel cf_get_customer(string as_code)
        {
            return im_customers.FirstOrDefault(p => p.code == as_code);
        }

        /// <summary>
        /// The stored password row of a publication, or a new not-ok one.
        /// </summary>
        public PasswordsModel cf_get_password(int address_books_id)
        {
            return io_db.Find<PasswordsModel>(address_books_id) ?? new PasswordsModel { address_books_id = address_books_id, password = "" };
        }

        public void cf_save_password(PasswordsModel am_password)
        {
            io_db.InsertOrReplace(am_password);
        }

        /// <summary>
        /// Passes when no password is needed or a good one is stored; otherwise opens PagePassword
        /// and returns a not-ok model.
        /// </summary>
        public async Task<PasswordsModel> cf_check_password(int address_books_id, int password_id, string csc)
        {
            if (password_id == 0)
            {
                return new PasswordsModel { address_books_id = address_books_id, password_ok = true, password = "", customer_code = csc };
            }
            PasswordsModel lo_password = cf_get_password(address_books_id);
            if (lo_password.password_ok)
            {
                return lo_password;
            }
            await cl_globals.cp_main_page.Navigation.PushAsync(new PagePassword(password_id, address_books_id, !string.IsNullOrWhiteSpace(lo_password.password), csc, "AB"));
            return new PasswordsModel { address_books_id = address_books_id, password_id = password_id, password = "", customer_code = csc };
        }
    }
}
