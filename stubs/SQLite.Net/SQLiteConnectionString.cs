// Stand-in for SQLite.Net-PCL (see SQLiteConnection.cs): where and how a connection opens its file.
using SQLite.Net.Interop;

namespace SQLite.Net
{
    public class SQLiteConnectionString
    {
        internal string DatabasePath { get; }

        internal bool StoreDateTimeAsTicks { get; }

        internal SQLiteOpenFlags OpenFlags { get; }

        /// <summary>
        /// The serializer and resolver are not used; callers pass null.
        /// </summary>
        public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks, object blobSerializer, object resolver, SQLiteOpenFlags openFlags)
        {
            DatabasePath = databasePath;
            StoreDateTimeAsTicks = storeDateTimeAsTicks;
            OpenFlags = openFlags;
        }
    }
}
