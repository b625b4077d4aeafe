// Stand-in for SQLite.Net-PCL (see SQLiteConnection.cs): the platform handed to connections; the
// work is done by Microsoft.Data.Sqlite on every platform, so it has no members.
namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform
    {
    }
}
