/*
 * Opens or creates the SQLite file at a path for read and write, and reports whether the file was
 * already there. It sets synchronous mode to NORMAL on each new connection.
 */
using System;
using SQLite.Net;
using SQLite.Net.Interop;
using System.IO;

namespace Database.Mobile.Sqlite
{
    public sealed class SQLiteDatabaseConnector : IDatabaseConnector<SQLiteConnectionWithLock>
    {
        private readonly ISQLitePlatform _sqLitePlatform;

        public SQLiteDatabaseConnector(ISQLitePlatform sqLitePlatform)
        {
            _sqLitePlatform = sqLitePlatform ?? throw new ArgumentNullException(nameof(sqLitePlatform));
        }

        public ConnectToDatabaseResult<SQLiteConnectionWithLock> ConnentToDatabase(string databasePath)
        {
            // This is checked before the connection is built, because opening with the Create flag
            // makes a missing file exist.
            var databaseFileExists = File.Exists(databasePath);
            
            // NoMutex turns off SQLite's own per-connection mutex, leaving serialisation to
            // callers taking SQLiteConnectionWithLock's lock.
            var connectionWithLock = new SQLiteConnectionWithLock(_sqLitePlatform, new SQLiteConnectionString(databasePath, true, null, null, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.NoMutex), null, null);
            
            // NORMAL syncs less often than SQLite's FULL default and applies to this connection
            // only.
            connectionWithLock.Execute("PRAGMA synchronous = NORMAL");
            

            return new ConnectToDatabaseResult<SQLiteConnectionWithLock>(
                databaseFileExists ? DatabaseFileOpenningType.JustOpened : DatabaseFileOpenningType.CreatedAndOpened,
                connectionWithLock);
        }
    }
}
