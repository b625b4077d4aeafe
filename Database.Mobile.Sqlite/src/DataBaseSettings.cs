/*
 * Row type whose first stored row holds the schema version that migrations read and update.
 */
using SQLite.Net.Attributes;

namespace Database.Mobile.Sqlite
{
    public class DataBaseSettings
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        
        public int DataBaseVersion { get; set; }
    }
}
