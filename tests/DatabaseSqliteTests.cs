/*
 * Tests SqliteDatabase and its migration chain on real SQLite files in a temporary folder. The
 * cases cover creating a new file, step-by-step upgrades, refusing downgrades, the async
 * decorator, and the table and column helpers of SQLiteConnectionExtensions. ShopDatabase supplies
 * the schema and the version assumed for files without a DataBaseSettings table. Chain links
 * migrations from version 1 up to the requested version, and Step and Migration3 record in _ran
 * which upgrades actually ran. OpenFile opens a file with a plain connection that runs no
 * migrations, so the tests can see what the database code left on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Database.Mobile;
using Database.Mobile.Exceptions;
using Database.Mobile.Sqlite;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;
using SQLite.Net.Platform.Generic;
using Xunit;

namespace Tests
{
    public class DatabaseSqliteTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "db-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Shared by every migration that Chain builds, filled in the order the migrations ran.
        /// Tests clear it between openings.
        /// </summary>
        private readonly List<int> _ran = new List<int>();

        public DatabaseSqliteTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        public class Item
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Name { get; set; }
            public int Count { get; set; }
        }

        public class Goods
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Name { get; set; }
            public string Count { get; set; }
            public decimal Price { get; set; }
        }

        /// <summary>
        /// Builds a new file's schema from the Item table. When failCreate is set it throws after
        /// creating the table, so the test can see that this partial schema does not survive.
        /// </summary>
        private sealed class ShopDatabase : SqliteDatabase
        {
            private readonly int _versionWithoutSettings;
            private readonly bool _failCreate;

            public ShopDatabase(string path, IMigration<SQLiteConnectionWithLock> migration, int versionWithoutSettings = 0, bool failCreate = false)
                : base(new SQLiteDatabaseConnector(new SQLitePlatformGeneric()), path, migration)
            {
                _versionWithoutSettings = versionWithoutSettings;
                _failCreate = failCreate;
            }

            protected override void OnCreateImpl(SQLiteConnectionWithLock databaseConnection)
            {
                databaseConnection.CreateTable<Item>();
                if (_failCreate)
                {
                    throw new InvalidOperationException("create fails");
                }
            }

            /// <summary>
            /// The version assumed for a file that has no DataBaseSettings table. The legacy.db
            /// case passes 5 to get a refusal.
            /// </summary>
            protected override int GetDatabaseVersionWithoutDataBaseSettings(SQLiteConnectionWithLock databaseConnection)
                => _versionWithoutSettings;
        }

        /// <summary>
        /// Upgrades exactly one version past its predecessor's target. MigrateImpl records that
        /// target before running the change, so a step that fails still appears in _ran.
        /// </summary>
        private sealed class Step : SQLiteMigration
        {
            private readonly List<int> _ran;
            private readonly Action<SQLiteConnection> _change;

            public Step(IMigration<SQLiteConnectionWithLock> prev, List<int> ran, Action<SQLiteConnection> change)
                : base(prev, prev.UpgradeToVersion, prev.UpgradeToVersion + 1)
            {
                _ran = ran;
                _change = change;
            }

            protected override void MigrateImpl(SQLiteConnection database)
            {
                _ran.Add(UpgradeToVersion);
                _change(database);
            }
        }

        private sealed class Migration3 : SQLiteMigration
        {
            private readonly List<int> _ran;

            /// <summary>
            /// Records 3 by hand. The test expects this migration to bring the file to version 3
            /// and its inserted row to be committed.
            /// </summary>
            public Migration3(IMigration<SQLiteConnectionWithLock> prev, List<int> ran) : base(prev) => _ran = ran;

            protected override void MigrateImpl(SQLiteConnection database)
            {
                _ran.Add(3);
                database.Insert(new Item { Name = "added by 3" });
            }
        }

        private string DbPath => Path.Combine(_dir, "shop.db");

        private IMigration<SQLiteConnectionWithLock> Chain(int toVersion)
        {
            // The chain starts at version 1 with no upgrade work, so OpenAndGetVersion(1) stamps 1
            // and runs nothing.
            IMigration<SQLiteConnectionWithLock> chain = new NullMigration<SQLiteConnectionWithLock>(1);
            if (toVersion >= 2)
            {
                chain = new Step(chain, _ran, db => db.AddColumnToTable("Item", "Price", SQLiteConnectionExtensions.BigIntType));
            }
            if (toVersion >= 3)
            {
                chain = new Migration3(chain, _ran);
            }
            if (toVersion >= 4)
            {
                // Step 4 adds a column and then throws. The test expects the column to be gone
                // afterwards, so this change is rolled back.
                chain = new Step(chain, _ran, db =>
                {
                    db.AddColumnToTable("Item", "Weight", SQLiteConnectionExtensions.IntegerType);
                    throw new InvalidOperationException("step 4 fails");
                });
            }
            return chain;
        }

        private int OpenAndGetVersion(int toVersion, int versionWithoutSettings = 0)
        {
            // Reading DatabaseConnection opens the file and runs creation or migration. The value
            // returned is the version in the single DataBaseSettings row.
            using (var database = new ShopDatabase(DbPath, Chain(toVersion), versionWithoutSettings))
            {
                return database.DatabaseConnection.Table<DataBaseSettings>().Single().DataBaseVersion;
            }
        }

        /// <summary>
        /// A plain connection runs no migrations, so it shows the file exactly as the database code
        /// left it.
        /// </summary>
        private SQLiteConnectionWithLock OpenFile(string path) => new SQLiteConnectionWithLock(new SQLitePlatformGeneric(),
            new SQLiteConnectionString(path, true, null, null, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite), null, null);

        [Fact]
        public void CreateBuildsSchemaAndStampsTargetVersionInOneTransaction()
        {
            // A new file is built from OnCreateImpl and stamped with target version 2 directly. No
            // step runs, so Price, which only step 2 adds, is absent.
            Assert.Equal(2, OpenAndGetVersion(2));
            Assert.Empty(_ran);
            using (var db = OpenFile(DbPath))
            {
                Assert.True(db.IsTableExists<Item>());
                Assert.False(db.IsColumnExists("Item", "Price"));
            }

            var failing = Path.Combine(_dir, "failing.db");
            using (var database = new ShopDatabase(failing, Chain(2), failCreate: true))
            {
                // The creation error surfaces when DatabaseConnection is read. Neither Item nor
                // DataBaseSettings remains afterwards, so the schema and the version stamp are
                // created in one transaction.
                Assert.Equal("create fails", Assert.Throws<InvalidOperationException>(() => database.DatabaseConnection).Message);
            }
            using (var db = OpenFile(failing))
            {
                Assert.False(db.IsTableExists<Item>() || db.IsTableExists<DataBaseSettings>());
            }
        }

        [Fact]
        public void UpgradeRunsExactlyTheMissingStepsEachInItsOwnTransaction()
        {
            Assert.Equal(1, OpenAndGetVersion(1));
            // Going from 1 to 2 runs only step 2.
            Assert.Equal(2, OpenAndGetVersion(2));
            Assert.Equal(new[] { 2 }, _ran);

            // Step 3 commits, step 4 fails and leaves the file at version 3.
            _ran.Clear();
            Assert.Equal("step 4 fails", Assert.Throws<InvalidOperationException>(() => OpenAndGetVersion(4)).Message);
            Assert.Equal(new[] { 3, 4 }, _ran);
            using (var db = OpenFile(DbPath))
            {
                Assert.Equal(3, db.Table<DataBaseSettings>().Single().DataBaseVersion);
                Assert.True(db.IsColumnExists("Item", "Price", SQLiteConnectionExtensions.BigIntType));
                Assert.False(db.IsColumnExists("Item", "Weight"));
                Assert.Equal("added by 3", db.Table<Item>().Single().Name);
            }

            _ran.Clear();
            // A file already at the target version runs nothing.
            Assert.Equal(3, OpenAndGetVersion(3));
            Assert.Empty(_ran);
        }

        [Fact]
        public void NewerFileIsRefusedAndFileWithoutSettingsReportsItsOwnVersion()
        {
            OpenAndGetVersion(3);
            var error = Assert.Throws<DatabaseDowngradeNotSupportedException>(() => OpenAndGetVersion(2));
            // The message names the file's version first and the requested version second.
            Assert.Contains("from \"3\" to \"2\"", error.Message);

            using (var db = OpenFile(Path.Combine(_dir, "legacy.db")))
            {
                db.CreateTable<Item>();
            }
            // legacy.db has an Item table but no DataBaseSettings, so versionWithoutSettings of 5
            // stands for its version, and a target of 2 is refused.
            using (var database = new ShopDatabase(Path.Combine(_dir, "legacy.db"), Chain(2), versionWithoutSettings: 5))
            {
                error = Assert.Throws<DatabaseDowngradeNotSupportedException>(() => database.DatabaseConnection);
                Assert.Contains("from \"5\" to \"2\"", error.Message);
            }
        }

        [Fact]
        public async Task AsyncDecoratorOpensTheDatabaseAndReadsAndWritesTheSameFile()
        {
            using (var database = new SQLiteDatabaseAsyncDecorator(new ShopDatabase(DbPath, Chain(2))))
            {
                // ForceInit opens the database at once and returns the async connection, and the
                // file exists afterwards.
                var connection = await database.ForceInit();
                Assert.True(File.Exists(DbPath));

                await connection.InsertAsync(new Item { Name = "tea", Count = 2 });
                var rows = await connection.QueryAsync<Item>("SELECT * FROM Item WHERE Name = ?", "tea");
                Assert.Equal(2, Assert.Single(rows).Count);
                Assert.Equal(2, (await connection.QueryAsync<DataBaseSettings>("SELECT * FROM DataBaseSettings")).Single().DataBaseVersion);
            }
            // Reopening with a plain connection after dispose shows the row was written to the
            // same file.
            using (var db = OpenFile(DbPath))
            {
                Assert.Equal("tea", db.Table<Item>().Single().Name);
            }
        }

        [Fact]
        public void TableAndColumnHelpers()
        {
            using (var db = OpenFile(DbPath))
            {
                db.CreateTable<Item>();
                Assert.True(db.IsTableExists<Item>() && db.IsTableExists(typeof(Item)) && db.IsTableExists("Item"));
                // Lookups are case-sensitive: "item" does not match the Item table, just as "name"
                // below does not match Name.
                Assert.False(db.IsTableExists<Goods>() || db.IsTableExists(typeof(Goods)) || db.IsTableExists("item"));

                Assert.True(db.IsColumnExists("Item", "Name"));
                Assert.False(db.IsColumnExists("Item", "name"));
                Assert.True(db.IsColumnExists("Item", "Count", SQLiteConnectionExtensions.IntegerType));
                // When a type is given, the column must have that type as well, and Name is not an
                // integer.
                Assert.False(db.IsColumnExists("Item", "Name", SQLiteConnectionExtensions.IntegerType));

                db.AddColumnToTable("Item", "Price", SQLiteConnectionExtensions.BigIntType);
                Assert.True(db.IsColumnExists("Item", "Price", SQLiteConnectionExtensions.BigIntType));

                // A table name containing double quotes can still be renamed, read and dropped.
                db.RenameTable("Item", "Old \"Item\"");
                Assert.True(db.IsTableExists("Old \"Item\"") && !db.IsTableExists<Item>());
                Assert.True(db.IsColumnExists("Old \"Item\"", "Price"));

                db.DropTable("Old \"Item\"");
                Assert.False(db.IsTableExists("Old \"Item\""));
            }
        }

        [Fact]
        public void ConvertTableEntityRebuildsTheTableFromConvertedRows()
        {
            using (var db = OpenFile(DbPath))
            {
                db.CreateTable<Item>();
                db.Insert(new Item { Name = "tea", Count = 2 });
                db.Insert(new Item { Name = "milk", Count = 5 });

                // Same-named properties of the same type are copied, the callback sets the rest.
                db.ConvertTableEntity<Item, Goods>((Item item, Goods goods) => goods.Count = item.Count + " pcs");
                Assert.False(db.IsTableExists<Item>());
                Assert.Equal(new[] { "1 tea 2 pcs", "2 milk 5 pcs" }, db.Table<Goods>().ToList().Select(g => g.Id + " " + g.Name + " " + g.Count));

                // This overload builds each target itself, so only the fields it sets are kept.
                // Ids 1 and 2 become 10 and 20, names are upper-cased, and the Goods table is
                // dropped.
                db.ConvertTableEntity<Goods, Item>(goods => new Item { Id = goods.Id * 10, Name = goods.Name.ToUpper() });
                Assert.False(db.IsTableExists<Goods>());
                Assert.Equal(new[] { "10 TEA", "20 MILK" }, db.Table<Item>().ToList().Select(i => i.Id + " " + i.Name));

                // A converter that throws, with no transaction around it, leaves the old rows.
                Assert.Throws<FormatException>(() => db.ConvertTableEntity<Item, Goods>(item => throw new FormatException(item.Name)));
                Assert.Equal(new[] { "10 TEA", "20 MILK" }, db.Table<Item>().ToList().Select(i => i.Id + " " + i.Name));
            }

            // ConvertEntity converts one object without touching a table. Id and Name are copied
            // and the callback then overrides Name. Count stays null because an int property is
            // not copied into a string one.
            var converted = SQLiteConnectionExtensions.ConvertEntity<Item, Goods>(
                new Item { Id = 7, Name = "tea", Count = 3 },
                (item, goods) => goods.Name = "green " + item.Name);
            Assert.Equal((7, "green tea", null), (converted.Id, converted.Name, converted.Count));
        }
    }
}
