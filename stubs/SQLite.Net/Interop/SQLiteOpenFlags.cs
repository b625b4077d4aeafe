// Stand-in for SQLite.Net-PCL (see SQLiteConnection.cs): sqlite3_open_v2 flags.
using System;

namespace SQLite.Net.Interop
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadWrite = 0x2,
        Create = 0x4,
        NoMutex = 0x8000
    }
}
