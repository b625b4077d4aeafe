// Stand-in for SQLite.Net-PCL's generic platform (see SQLiteConnection.cs): the object a caller
// hands to SQLiteDatabaseConnector.
using SQLite.Net.Interop;

namespace SQLite.Net.Platform.Generic
{
    public class SQLitePlatformGeneric : ISQLitePlatform
    {
    }
}
