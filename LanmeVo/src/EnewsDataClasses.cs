using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using SQLite;

namespace LanmeVo
{
    // Replies of the eNews web service, read with XmlSerializer. The lower-case names are those
    // xsd.exe gives the service's replies; the *_ex classes add what the app works out itself.

    [XmlRoot("customers")]
    public class customers
    {
        [XmlElement("item")]
        public customersCustomer[] Items { get; set; }
    }

    public class customersCustomer
    {
        public string code { get; set; }
        public string name { get; set; }
    }

    [XmlRoot("books")]
    public class books
    {
        [XmlElement("item")]
        public booksBook_ex[] Items { get; set; }
    }

    public class booksBook
    {
        public string list_name { get; set; }
        public string address_book { get; set; }
        public string address_book_desc { get; set; }
        public int cp_address_books_id { get; set; }
        public int cp_password_id { get; set; }
        public int pid { get; set; }
        public int cp_app_sections_id { get; set; }
        public string app_section_type { get; set; }
        public int cp_app_section_items { get; set; }
        public int cp_section_id { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// A publication or app section as the books list shows it: its place in the list and whether
    /// its password has been given.
    /// </summary>
    public class booksBook_ex : booksBook
    {
        [XmlIgnore]
        public int cp_group { get; set; }
        [XmlIgnore]
        public int cp_row { get; set; }
        [XmlIgnore]
        public bool ib_password_ok { get; set; }
        /// <summary>
        /// The lock shows while a password is still needed.
        /// </summary>
        [XmlIgnore]
        public string cp_lock_icon { get { return (cp_password_id > 0 && !ib_password_ok) ? cl_globals.cp_image_prefix + "lock.png" : ""; } }
    }

    public class BooksModel : ObservableCollection<booksBook_ex>
    {
        public string list_name { get; set; }
        public List<booksBook_ex> book { get; set; }
    }

    [XmlRoot("calendar")]
    public class calendar
    {
        [XmlElement("item")]
        public CalendarItem_ex[] Items { get; set; }
    }

    public class calendarItem
    {
        public string signin { get; set; }
        public string month_year { get; set; }
        public string subject { get; set; }
        public string url { get; set; }
        public string event_date { get; set; }
        public string event_time { get; set; }
    }

    /// <summary>
    /// A calendar event as its cell shows it.
    /// </summary>
    public class CalendarItem_ex : calendarItem
    {
        [XmlIgnore]
        public string cp_date_time { get { return string.IsNullOrEmpty(event_time) ? event_date : event_date + " " + event_time; } }
    }

    public class CalendarModel : ObservableCollection<CalendarItem_ex>
    {
        public string date { get; set; }
        public List<CalendarItem_ex> calendar { get; set; }
    }

    [XmlRoot("client_details")]
    public class client_details
    {
        public string address { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string web { get; set; }
        public string header { get; set; }
        public string abbr { get; set; }
    }

    [XmlRoot("summaries")]
    public class summaries
    {
        [XmlElement("item")]
        public summariesSummary[] Items { get; set; }
    }

    public class summariesSummary
    {
        public string cp_24d { get; set; }
        public string cp_7d { get; set; }
        public string cp_14d { get; set; }
    }

    [XmlRoot("newsletters")]
    public class newsletters
    {
        [XmlElement("item")]
        public NewsLetter_ex[] Items { get; set; }
    }

    public class newslettersNewsLetter
    {
        public int id { get; set; }
        public string subject { get; set; }
        public string date { get; set; }
        public string url { get; set; }
        public string attachment { get; set; }
        public string attachment_desc { get; set; }
    }

    /// <summary>
    /// A newsletter or attachment to show; the title is the attachment's name when there is one.
    /// </summary>
    public class NewsLetter_ex : newslettersNewsLetter
    {
        [XmlIgnore]
        public string cp_subject_attachment { get { return string.IsNullOrEmpty(attachment_desc) ? (subject ?? "") : attachment_desc; } }
    }

    [XmlRoot("app_items")]
    public class app_items
    {
        [XmlElement("item")]
        public app_itemsItem[] Items { get; set; }
    }

    public class app_itemsItem
    {
        public string name { get; set; }
        public string url { get; set; }
    }

    [XmlRoot("push_settings")]
    public class push_settings
    {
        [XmlElement("item")]
        public push_settingsBook[] Items { get; set; }
    }

    public class push_settingsBook
    {
        public int cp_address_books_id { get; set; }
        public string address_book_desc { get; set; }
        public int cp_password_id { get; set; }
        public string push { get; set; }
    }

    /// <summary>
    /// A stored school. Keyed on its code, so a school is stored once.
    /// </summary>
    public class CustomerModel
    {
        [PrimaryKey]
        public string code { get; set; }
        public string name { get; set; }
        public string push_initiated { get; set; }
        public string password { get; set; }
        public bool selected { get; set; }

        public CustomerModel()
        {
        }

        public CustomerModel(string as_code, string as_name, string as_push_initiated, bool ab_selected)
        {
            code = as_code;
            name = as_name;
            push_initiated = as_push_initiated;
            selected = ab_selected;
        }
    }
}
