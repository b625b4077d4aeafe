// Stand-in for the SQLite.Net-PCL library (SQLite.Net, .Attributes, .Interop, .Async), which NuGet
// does not serve: the members Database.Mobile.Sqlite calls, doing the work on Microsoft.Data.Sqlite
// over the system's libsqlite3. A table is named after its type's simple name, its columns after the
// type's public read/write properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    /// <summary>
    /// Each call builds its SQL text here and runs it through SQLiteCommand on the one open
    /// SqliteConnection, with ToDb and FromDb converting values in each direction. Unlike the
    /// library, which caches a table mapping per type, this stub caches nothing: every Insert,
    /// Update or query reflects over the type's properties again.
    /// </summary>
    public class SQLiteConnection : IDisposable
    {
        internal SqliteConnection Connection { get; }

        private readonly bool _storeDateTimeAsTicks;

        protected SQLiteConnection(SQLiteConnectionString connectionString)
        {
            _storeDateTimeAsTicks = connectionString.StoreDateTimeAsTicks;
            // NoMutex has no counterpart here: SQLiteConnectionWithLock serialises the callers.
            // Without pooling, Dispose closes the file.
            Connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = connectionString.DatabasePath,
                Mode = (connectionString.OpenFlags & SQLiteOpenFlags.Create) != 0 ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false
            }.ToString());
            Connection.Open();
        }

        public TableQuery<T> Table<T>() where T : class
        {
            return new TableQuery<T>(this);
        }

        public int CreateTable<T>()
        {
            var columns = Columns(typeof(T)).Select(p => Quote(p.Name) + " " + ColumnType(p)
                + (IsPrimaryKey(p) ? " primary key" : "") + (IsAutoIncrement(p) ? " autoincrement" : ""));
            return Execute("CREATE TABLE IF NOT EXISTS " + Quote(typeof(T).Name) + " (" + string.Join(", ", columns) + ")");
        }

        public int DropTable<T>()
        {
            return Execute("DROP TABLE IF EXISTS " + Quote(typeof(T).Name));
        }

        public int Insert(object obj)
        {
            var columns = Columns(obj.GetType()).Where(p => !IsAutoIncrement(p)).ToList();
            var count = Execute(
                "INSERT INTO " + Quote(obj.GetType().Name) + " (" + string.Join(", ", columns.Select(p => Quote(p.Name)))
                + ") VALUES (" + string.Join(", ", columns.Select(p => "?")) + ")",
                columns.Select(p => p.GetValue(obj)).ToArray());

            var key = Columns(obj.GetType()).FirstOrDefault(IsAutoIncrement);
            key?.SetValue(obj, FromDb(CreateCommand("SELECT last_insert_rowid()").ExecuteScalar<long>(), key.PropertyType));
            return count;
        }

        public int Update(object obj)
        {
            var key = Columns(obj.GetType()).FirstOrDefault(IsPrimaryKey)
                ?? throw new NotSupportedException("Cannot update " + obj.GetType().Name + ": it has no primary key");
            var columns = Columns(obj.GetType()).Where(p => p != key).ToList();
            return Execute(
                "UPDATE " + Quote(obj.GetType().Name) + " SET " + string.Join(", ", columns.Select(p => Quote(p.Name) + " = ?"))
                + " WHERE " + Quote(key.Name) + " = ?",
                columns.Append(key).Select(p => p.GetValue(obj)).ToArray());
        }

        public int InsertOrReplaceAll(IEnumerable objects)
        {
            var count = 0;
            RunInTransaction(() =>
            {
                foreach (var obj in objects)
                {
                    var columns = Columns(obj.GetType());
                    count += Execute(
                        "INSERT OR REPLACE INTO " + Quote(obj.GetType().Name) + " (" + string.Join(", ", columns.Select(p => Quote(p.Name)))
                        + ") VALUES (" + string.Join(", ", columns.Select(p => "?")) + ")",
                        columns.Select(p => p.GetValue(obj)).ToArray());
                }
            });
            return count;
        }

        public List<T> Query<T>(string sql, params object[] args) where T : class
        {
            return CreateCommand(sql, args).ExecuteQuery<T>();
        }

        public int Execute(string sql, params object[] args)
        {
            return CreateCommand(sql, args).ExecuteNonQuery();
        }

        public SQLiteCommand CreateCommand(string sql, params object[] args)
        {
            return new SQLiteCommand(this, sql, args);
        }

        /// <summary>
        /// A savepoint starts a transaction when none is open and nests inside one that is.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            Execute("SAVEPOINT RunInTransaction");
            try
            {
                action();
                Execute("RELEASE RunInTransaction");
            }
            catch (Exception)
            {
                Execute("ROLLBACK TO RunInTransaction");
                Execute("RELEASE RunInTransaction");
                throw;
            }
        }

        public void Dispose()
        {
            Connection.Dispose();
        }

        internal static List<PropertyInfo> Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .ToList();
        }

        internal object ToDb(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case DateTime dateTime when _storeDateTimeAsTicks:
                    return dateTime.Ticks;
                case Enum _:
                    return Convert.ToInt64(value);
                default:
                    return value;
            }
        }

        internal static object FromDb(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                return null;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            if (type == typeof(DateTime))
            {
                return value is long ticks ? new DateTime(ticks) : DateTime.Parse((string)value, CultureInfo.InvariantCulture);
            }
            return type == typeof(byte[]) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private string ColumnType(PropertyInfo property)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            // SQLite allows autoincrement only on a column declared integer.
            if (type == typeof(int) || type == typeof(bool) || type.IsEnum || IsAutoIncrement(property))
            {
                return "integer";
            }
            if (type == typeof(long) || (type == typeof(DateTime) && _storeDateTimeAsTicks))
            {
                return "bigint";
            }
            if (type == typeof(string))
            {
                return "varchar";
            }
            if (type == typeof(double) || type == typeof(decimal))
            {
                return "float";
            }
            if (type == typeof(DateTime))
            {
                return "datetime";
            }
            if (type == typeof(byte[]))
            {
                return "blob";
            }
            throw new NotSupportedException("Don't know about " + type);
        }

        private static bool IsPrimaryKey(PropertyInfo property)
        {
            return property.IsDefined(typeof(PrimaryKeyAttribute));
        }

        private static bool IsAutoIncrement(PropertyInfo property)
        {
            return IsPrimaryKey(property) && property.IsDefined(typeof(AutoIncrementAttribute));
        }

        internal static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
