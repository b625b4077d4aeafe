// Stand-in for SQLite.Net-PCL (see SQLiteConnection.cs): one statement with its "?" arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SQLite.Net
{
    public class SQLiteCommand
    {
        private readonly SQLiteConnection _connection;
        private readonly string _sql;
        private readonly object[] _args;

        internal SQLiteCommand(SQLiteConnection connection, string sql, object[] args)
        {
            _connection = connection;
            _sql = sql;
            _args = args ?? new object[0];
        }

        /// <summary>
        /// The first column of the first row, or default(T) when there is no row or it is NULL.
        /// </summary>
        public T ExecuteScalar<T>()
        {
            using (var command = Prepare())
            {
                var value = SQLiteConnection.FromDb(command.ExecuteScalar(), typeof(T));
                return value == null ? default(T) : (T)value;
            }
        }

        internal int ExecuteNonQuery()
        {
            using (var command = Prepare())
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each row becomes a new T whose properties are set from the columns of the same name.
        /// </summary>
        internal List<T> ExecuteQuery<T>()
        {
            var properties = SQLiteConnection.Columns(typeof(T));
            var rows = new List<T>();
            using (var command = Prepare())
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = (T)Activator.CreateInstance(typeof(T));
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        var property = properties.FirstOrDefault(p => string.Equals(p.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                        property?.SetValue(row, SQLiteConnection.FromDb(reader.GetValue(i), property.PropertyType));
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// Microsoft.Data.Sqlite binds parameters by name, so each "?" outside quotes becomes @p1, @p2, ...
        /// </summary>
        private SqliteCommand Prepare()
        {
            var text = new StringBuilder();
            var quote = '\0';
            var count = 0;
            foreach (var c in _sql)
            {
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '"' || c == '`' || c == '[')
                {
                    quote = c == '[' ? ']' : c;
                }
                else if (c == '?')
                {
                    text.Append("@p").Append(++count);
                    continue;
                }
                text.Append(c);
            }

            var command = _connection.Connection.CreateCommand();
            command.CommandText = text.ToString();
            for (var i = 0; i < _args.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + (i + 1), _connection.ToDb(_args[i]));
            }
            return command;
        }
    }
}
