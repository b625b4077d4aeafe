// Stand-in for SQLite.Net-PCL (see SQLiteConnection.cs): all rows of a type's table, read when
// enumerated.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SQLite.Net
{
    public class TableQuery<T> : IEnumerable<T> where T : class
    {
        private readonly SQLiteConnection _connection;

        internal TableQuery(SQLiteConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Throws InvalidOperationException when the table is empty.
        /// </summary>
        public T First()
        {
            return Enumerable.First(this);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _connection.Query<T>("SELECT * FROM " + SQLiteConnection.Quote(typeof(T).Name)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
