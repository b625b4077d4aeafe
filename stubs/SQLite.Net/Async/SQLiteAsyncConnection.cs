// Stand-in for SQLite.Net-PCL's async connection (see SQLiteConnection.cs): each call runs on a
// pool thread under the lock of the connection the factory returns.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
    public class SQLiteAsyncConnection
    {
        private readonly Func<SQLiteConnectionWithLock> _sqliteConnectionFunc;

        public SQLiteAsyncConnection(Func<SQLiteConnectionWithLock> sqliteConnectionFunc)
        {
            _sqliteConnectionFunc = sqliteConnectionFunc;
        }

        public Task<int> InsertAsync(object item)
        {
            return Locked(connection => connection.Insert(item));
        }

        public Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : class
        {
            return Locked(connection => connection.Query<T>(sql, args));
        }

        private Task<TResult> Locked<TResult>(Func<SQLiteConnectionWithLock, TResult> call)
        {
            return Task.Run(() =>
            {
                var connection = _sqliteConnectionFunc();
                using (connection.Lock())
                {
                    return call(connection);
                }
            });
        }
    }
}
