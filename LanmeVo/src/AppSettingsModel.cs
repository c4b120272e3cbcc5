/*
 * A SQLite row class holding app settings: an integer primary key, three short-named strings, an
 * unread count, push values and a last_password string.
 */
using SQLite;

namespace LanmeVo
{
    public class AppSettingsModel
    {
        [PrimaryKey]
        public int ID { get; set; }

        public string csc { get; set; }
        public string csn { get; set; }
        public string did { get; set; }
        public int unread { get; set; }
        public int push_device_id {get;set;}
        public string last_password { get; set; }
        public int push_version { get; set; }


    }
}
