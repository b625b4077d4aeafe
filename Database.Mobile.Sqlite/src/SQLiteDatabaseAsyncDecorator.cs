/*
 * Exposes a SQLiteAsyncConnection over the same locking connection as a wrapped synchronous
 * database. The async connection is built around a factory that reads
 * decorated.DatabaseConnection. ForceInit initialises the wrapped database first and then returns
 * that async connection. Dispose is forwarded to the wrapped database.
 */
using System;
using System.Threading.Tasks;
using SQLite.Net;
using SQLite.Net.Async;

namespace Database.Mobile.Sqlite
{
    public sealed class SQLiteDatabaseAsyncDecorator : IDatabase<SQLiteAsyncConnection>
    {
        private readonly IDatabase<SQLiteConnectionWithLock> _decorated;

        public SQLiteAsyncConnection DatabaseConnection { get; }

        public SQLiteDatabaseAsyncDecorator(IDatabase<SQLiteConnectionWithLock> decorated)
        {
            _decorated = decorated;

            // _decorated is already assigned, but a null argument still throws here before any
            // connection is built.
            if (decorated == null)
            {
                throw new ArgumentNullException(nameof(decorated));
            }

            DatabaseConnection = new SQLiteAsyncConnection(
                () => decorated.DatabaseConnection);
        }
        
        public void Dispose()
        {
            _decorated.Dispose();
        }

        public async Task<SQLiteAsyncConnection> ForceInit()
        {
            await _decorated.ForceInit();
            return DatabaseConnection;
        }
    }
}
