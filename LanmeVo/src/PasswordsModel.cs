/*
 * A SQLite row keyed by address_books_id, holding a password id, a validity flag, a password
 * string and a customer code.
 */
using SQLite;

namespace LanmeVo
{
    public class PasswordsModel
    {
        [PrimaryKey]
        public int address_books_id { get; set; }
        public int password_id { get; set; }
        public bool password_ok { get; set; }
        public string password { get; set; }
        public string customer_code { get; set; }


    }
}
