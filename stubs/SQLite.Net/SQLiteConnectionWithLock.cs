// Stand-in for SQLite.Net-PCL (see SQLiteConnection.cs): a connection that one thread at a time
// holds through Lock().
using System;
using System.Threading;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    public class SQLiteConnectionWithLock : SQLiteConnection
    {
        private readonly object _lockPoint = new object();

        /// <summary>
        /// The table and type mappings are not used; callers pass null.
        /// </summary>
        public SQLiteConnectionWithLock(ISQLitePlatform sqlitePlatform, SQLiteConnectionString connectionString, object tableMappings, object extraTypeMappings)
            : base(connectionString)
        {
        }

        public IDisposable Lock()
        {
            return new LockHolder(_lockPoint);
        }

        private sealed class LockHolder : IDisposable
        {
            private readonly object _lockPoint;

            public LockHolder(object lockPoint)
            {
                _lockPoint = lockPoint;
                Monitor.Enter(_lockPoint);
            }

            public void Dispose()
            {
                Monitor.Exit(_lockPoint);
            }
        }
    }
}
