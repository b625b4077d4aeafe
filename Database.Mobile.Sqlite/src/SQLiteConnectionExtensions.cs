using System;
using System.Linq;
using SQLite.Net;
using SQLite.Net.Interop;

namespace Database.Mobile.Sqlite
{
    public static class SQLiteConnectionExtensions
    {
        /// <summary>
        /// Column type names to pass as columnType to AddColumnToTable or IsColumnExists.
        /// </summary>
        public const string IntegerType = "integer";
        public const string VarCharType = "varchar";
        public const string BigIntType = "bigint";

        /// <summary>
        /// Rebuilds the table with a mapping function; an empty old table yields an empty new
        /// table, and three old rows yield three new ones.
        /// </summary>
        public static void ConvertTableEntity<TOldEntity, TNewEntity>(
            this SQLiteConnection @this,
            Func<TOldEntity, TNewEntity> convertEntityToNew)
            where TOldEntity : class
            where TNewEntity : class
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }

            // The old rows are read and converted into a list before the drop, so a converter that
            // throws leaves the old table as it was.
            var newEntities = @this.Table<TOldEntity>().ToList().Select(oldEntity => convertEntityToNew(oldEntity)).ToList();
            // From this drop until the insert, the old rows exist only in newEntities.
            @this.DropTable<TOldEntity>();
            @this.CreateTable<TNewEntity>();
            // Rows that share a primary key replace one another instead of making the insert fail.
            @this.InsertOrReplaceAll(newEntities);
        }

        /// <summary>
        /// Like the overload above, but TNewEntity needs a parameterless constructor because an
        /// empty target object is made for every old row before conversion.
        /// </summary>
        public static void ConvertTableEntity<TOldEntity, TNewEntity>(
            this SQLiteConnection @this,
            Action<TOldEntity, TNewEntity> convertEntity)
            where TOldEntity : class
            where TNewEntity : class, new()
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }

            var oldEntites = @this.Table<TOldEntity>().ToList();
            // One new object per old row, in the same order, so Zip pairs them by position.
            var newEntites = oldEntites.Select(t => new TNewEntity()).ToList();

            foreach (var (oldEntity, newEntity) in oldEntites.Zip(newEntites, (o, n) => (o, n)))
            {
                // Conversion runs before the drop, so a callback that throws leaves the old table
                // as it was.
                ConvertEntity(oldEntity, newEntity, convertEntity);
            }

            @this.DropTable<TOldEntity>();
            @this.CreateTable<TNewEntity>();
            @this.InsertOrReplaceAll(newEntites);
        }

        /// <summary>
        /// Makes and fills a single new object without touching the database.
        /// </summary>
        public static TNewEntity ConvertEntity<TOldEntity, TNewEntity>(
            TOldEntity oldEntity,
            Action<TOldEntity, TNewEntity> convertEntity)
            where TOldEntity : class
            where TNewEntity : class, new()
        {
            if (oldEntity == null)
            {
                throw new ArgumentNullException(nameof(oldEntity));
            }

            var newEntity = new TNewEntity();

            ConvertEntity(
                oldEntity,
                newEntity,
                convertEntity);

            return newEntity;
        }

        /// <summary>
        /// For each public property of newEntity's runtime type, the old object's property of the
        /// same name is copied only if its type is exactly the same; an old int Count is not copied
        /// into a new long Count and is left to the callback.
        /// </summary>
        public static void ConvertEntity<TOldEntity, TNewEntity>(
            TOldEntity oldEntity,
            TNewEntity newEntity,
            Action<TOldEntity, TNewEntity> convertEntity)
            where TOldEntity : class
            where TNewEntity : class
        {
            if (oldEntity == null)
            {
                throw new ArgumentNullException(nameof(oldEntity));
            }

            if (newEntity == null)
            {
                throw new ArgumentNullException(nameof(newEntity));
            }

            foreach (var prop in newEntity.GetType().GetProperties())
            {
                var oldProp = oldEntity.GetType().GetProperty(prop.Name);
                if (oldProp != null && oldProp.PropertyType == prop.PropertyType)
                {
                    try
                    {
                        // A property with no public setter makes SetValue throw, and the catch
                        // turns that into a skipped property.
                        prop.SetValue(newEntity, oldProp.GetValue(oldEntity));
                    }
                    catch (Exception)
                    {
                        //ignored
                    }
                }
            }

            // The callback runs last, so any value it assigns overrides a copied one.
            convertEntity(oldEntity, newEntity);
        }

        public static bool IsTableExists<T>(this SQLiteConnection @this)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }
            // The table is looked up by the type's simple name, e.g. "DataBaseSettings" for
            // typeof(DataBaseSettings).
            return IsTableExists(@this, typeof(T));
        }

        public static bool IsTableExists(this SQLiteConnection @this, Type entityType)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }
            if (entityType == null)
            {
                throw new ArgumentNullException(nameof(entityType));
            }

            return IsTableExists(@this, entityType.Name);
        }

        public static bool IsTableExists(this SQLiteConnection @this, string tableName)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentException(nameof(tableName));
            }

            // The name is bound as a parameter, and ExecuteScalar gives null when no table row
            // matches, which yields false.
            return @this.CreateCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=?", tableName).ExecuteScalar<string>() != null;
        }

        public static bool IsColumnExists(this SQLiteConnection @this, string tableName, string columnName)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentException(nameof(tableName));
            }
            if (string.IsNullOrWhiteSpace(columnName))
            {
                throw new ArgumentException(nameof(columnName));
            }

            return @this
                .Query<PragmaTableInfoRow>("PRAGMA table_info(" + QuoteIdentifier(tableName) + ")")
                .Any(t => t.name == columnName);
        }

        public static bool IsColumnExists(this SQLiteConnection @this, string tableName, string columnName, string columnType)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentException(nameof(tableName));
            }
            if (string.IsNullOrWhiteSpace(columnName))
            {
                throw new ArgumentException(nameof(columnName));
            }
            if (string.IsNullOrWhiteSpace(columnType))
            {
                throw new ArgumentException(nameof(columnType));
            }

            // The declared type must equal columnType ignoring case: SQLite reports a column
            // declared "integer" as "INTEGER".
            return @this
                .Query<PragmaTableInfoRow>("PRAGMA table_info(" + QuoteIdentifier(tableName) + ")")
                .Any(t => t.name == columnName && string.Equals(t.type, columnType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Without IF EXISTS, dropping a table that is not there makes the statement fail.
        /// </summary>
        public static int DropTable(this SQLiteConnection @this, string tableName)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentException(nameof(tableName));
            }

            return @this.Execute("DROP TABLE " + QuoteIdentifier(tableName));
        }

        /// <summary>
        /// Both names are quoted, so names with spaces or quotes are passed to SQLite as written.
        /// </summary>
        public static int RenameTable(this SQLiteConnection @this, string oldTableName, string newTableName)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }
            if (string.IsNullOrWhiteSpace(oldTableName))
            {
                throw new ArgumentException(nameof(oldTableName));
            }
            if (string.IsNullOrWhiteSpace(newTableName))
            {
                throw new ArgumentException(nameof(newTableName));
            }

            return @this.Execute("ALTER TABLE " + QuoteIdentifier(oldTableName) + " RENAME TO " + QuoteIdentifier(newTableName));
        }

        /// <summary>
        /// columnType is appended as written after the quoted name: ("Item", "Count", IntegerType)
        /// runs ALTER TABLE "Item" ADD COLUMN "Count" integer.
        /// </summary>
        public static int AddColumnToTable(this SQLiteConnection @this, string tableName, string columnName, string columnType)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentException(nameof(tableName));
            }
            if (string.IsNullOrWhiteSpace(columnName))
            {
                throw new ArgumentException(nameof(columnName));
            }
            if (string.IsNullOrWhiteSpace(columnType))
            {
                throw new ArgumentException(nameof(columnType));
            }

            return @this.Execute("ALTER TABLE " + QuoteIdentifier(tableName) + " ADD COLUMN " + QuoteIdentifier(columnName) + " " + columnType);
        }

        /// <summary>
        /// Embedded double quotes are doubled, so my"t becomes "my""t".
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        private sealed class PragmaTableInfoRow
        {
            public string name { get; set; }
            
            public string type { get; set; }
        }
    }
}
