/*
 * Tests a migration chain and a database wrapper that opens lazily, using an in-memory Connection
 * whose Log records every call so that each test can assert the exact order of steps. Migrations
 * form a linked chain: each step wraps the previous one, down to a NullMigration that fixes the
 * starting version. Migrate returns the top version and runs only the steps above the given one.
 * TestDatabase appends a word to the log in each lifecycle hook. The tests check which hooks run
 * on first access to DatabaseConnection, their order, and how Dispose and ForceInit behave
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Database.Mobile;
using Database.Mobile.Exceptions;
using Xunit;

namespace Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Every hook and migration step that touches this connection writes to the same Log, so
        /// its contents are the call order. Dispose only appends, so a second dispose of the
        /// connection would show as a second entry.
        /// </summary>
        public sealed class Connection : IDisposable
        {
            public int Version;
            public readonly List<string> Log = new List<string>();
            public void Dispose() => Log.Add("dispose");
        }

        public abstract class StepMigration : Migration<Connection>
        {
            protected StepMigration(IMigration<Connection> prev) : base(prev) { }
            /// <summary>
            /// Each step records its own type name, so the log shows which steps ran and in what
            /// order.
            /// </summary>
            protected override void MigrateWithConcreteConnection(Connection c) => c.Log.Add(GetType().Name);
        }

        public sealed class Step2 : StepMigration { public Step2(IMigration<Connection> p) : base(p) { } }
        public sealed class Step3 : StepMigration { public Step3(IMigration<Connection> p) : base(p) { } }
        /// <summary>
        /// Step9 and Step10 are not in Chain. They give the number lookup a one-digit and a
        /// two-digit name to order.
        /// </summary>
        public sealed class Step9 : StepMigration { public Step9(IMigration<Connection> p) : base(p) { } }
        public sealed class Step10 : StepMigration { public Step10(IMigration<Connection> p) : base(p) { } }

        /// <summary>
        /// The chain starts at version 1 and adds steps 2 and 3. Migrating from 1 runs both steps
        /// and migrating from 2 runs only Step3. A fresh chain is built on every call.
        /// </summary>
        private static IMigration<Connection> Chain() => new Step3(new Step2(new NullMigration<Connection>(1)));

        [Fact]
        public void MigrationChainAppliesTheMissingStepsInOrder()
        {
            var connection = new Connection();
            // From version 1 both steps run, and the result is the chain's top version, 3.
            Assert.Equal(3, Chain().Migrate(connection, 1));
            Assert.Equal(new[] { "Step2", "Step3" }, connection.Log);

            connection.Log.Clear();
            Assert.Equal(3, Chain().Migrate(connection, 2));
            // Migrating from 3, the top, runs nothing, so after these two calls the log holds only
            // the Step3 entry from the call above.
            Assert.Equal(3, Chain().Migrate(connection, 3));
            Assert.Equal(new[] { "Step3" }, connection.Log);
            // A bare NullMigration returns the version it is given, even one above its own
            // starting number.
            Assert.Equal(5, new NullMigration<Connection>(1).Migrate(connection, 5));
        }

        [Fact]
        public void MigrationOutOfSequenceThrows()
        {
            var connection = new Connection();
            // Version 4 is above the top of the chain and is refused rather than treated as up to
            // date.
            Assert.Equal("Migration sequence error.", Assert.Throws<Exception>(() => Chain().Migrate(connection, 4)).Message);
            // Version 0 is below the chain's start: the first step finds the wrong source version.
            Assert.Equal("Migration sequence error.", Assert.Throws<Exception>(() => Chain().Migrate(connection, 0)).Message);
            // Neither refusal logged a step, so the sequence check happens before any step runs.
            Assert.Empty(connection.Log);
        }

        [Fact]
        public void MigrationNumbersComeFromTheTypeNamesAndM10SortsAfterM9()
        {
            // The digits at the end of the type name are read as an integer, so Step10 gives 10.
            Assert.Equal(10, DatabaseTools.GetMigrationNumber(typeof(Step10)));
            // Among StepMigration subclasses the highest number wins. Comparing names as text
            // would put Step9 after Step10, so this result shows numeric ordering.
            Assert.Equal(typeof(Step10), DatabaseTools.GetActualMigration<Connection, StepMigration>());
            // A type name with no number fails to parse.
            Assert.Throws<FormatException>(() => DatabaseTools.GetMigrationNumber(typeof(Connection)));
        }

        /// <summary>
        /// Type tells the database whether the file was just created or only opened, which selects
        /// between the create path and the version-check path.
        /// </summary>
        private sealed class Connector : IDatabaseConnector<Connection>
        {
            public DatabaseFileOpenningType Type;
            public Connection Connection = new Connection();
            public ConnectToDatabaseResult<Connection> ConnentToDatabase(string databaseName)
            {
                Connection.Log.Add("connect " + databaseName);
                return new ConnectToDatabaseResult<Connection>(Type, Connection);
            }
        }

        private sealed class TestDatabase : Database<Connection>
        {
            public TestDatabase(Connector connector, int version) : base(connector, "shop.db", version) { }
            /// <summary>
            /// The version read is logged, so the tests can see that it is skipped for a newly
            /// created file.
            /// </summary>
            protected override int GetDatabaseVersion(Connection c) { c.Log.Add("version"); return c.Version; }
            protected override void OnConfigure(Connection c) => c.Log.Add("configure");
            protected override void OnCreate(Connection c) => c.Log.Add("create");
            protected override void OnUpgrade(Connection c, int oldVersion, int newVersion) => c.Log.Add($"upgrade {oldVersion}->{newVersion}");
            /// <summary>
            /// Downgrades throw, so a stored version above the wanted one fails on first access.
            /// </summary>
            protected override void OnDowngrade(Connection c, int oldVersion, int newVersion) => throw new DatabaseDowngradeNotSupportedException(oldVersion, newVersion);
            protected override void OnOpen(Connection c) => c.Log.Add("open");
        }

        [Fact]
        public void DatabaseSetsUpOnFirstUseInItsFixedOrder()
        {
            var created = new Connector { Type = DatabaseFileOpenningType.CreatedAndOpened };
            var database = new TestDatabase(created, 3);
            // Constructing the database opens nothing. The connector is reached only on first
            // access.
            Assert.Empty(created.Connection.Log);
            // Two reads return the same connection, and the log below shows that setup ran once.
            Assert.Same(database.DatabaseConnection, database.DatabaseConnection);
            // For a created file the order is connect, configure, create, open, with no version
            // read.
            Assert.Equal(new[] { "connect shop.db", "configure", "create", "open" }, created.Connection.Log);

            var older = new Connector { Type = DatabaseFileOpenningType.JustOpened };
            older.Connection.Version = 1;
            _ = new TestDatabase(older, 3).DatabaseConnection;
            // An existing file at version 1 opened for version 3 reads the version and runs
            // upgrade 1->3 between configure and open.
            Assert.Equal(new[] { "connect shop.db", "configure", "version", "upgrade 1->3", "open" }, older.Connection.Log);

            var same = new Connector { Type = DatabaseFileOpenningType.JustOpened };
            same.Connection.Version = 3;
            _ = new TestDatabase(same, 3).DatabaseConnection;
            // When the versions are equal, the version is read but neither upgrade nor downgrade
            // runs.
            Assert.Equal(new[] { "connect shop.db", "configure", "version", "open" }, same.Connection.Log);

            var newer = new Connector { Type = DatabaseFileOpenningType.JustOpened };
            newer.Connection.Version = 4;
            // A stored 4 above the wanted 3 goes to OnDowngrade, and its exception reaches the
            // caller of DatabaseConnection.
            Assert.Throws<DatabaseDowngradeNotSupportedException>(() => new TestDatabase(newer, 3).DatabaseConnection);
        }

        [Fact]
        public async Task ForceInitOpensOnceAndDisposeClosesAndRefusesFurtherUse()
        {
            var connector = new Connector { Type = DatabaseFileOpenningType.CreatedAndOpened };
            var database = new TestDatabase(connector, 1);
            // ForceInit opens eagerly and returns the same connection that later reads give.
            var connection = await database.ForceInit();
            Assert.Same(connection, database.DatabaseConnection);

            database.Dispose();
            // The second Dispose adds no log entry, so the connection is disposed only once.
            database.Dispose();
            Assert.Equal(new[] { "connect shop.db", "configure", "create", "open", "dispose" }, connector.Connection.Log);
            // After disposal, both ways of reaching the connection throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => database.DatabaseConnection);
            await Assert.ThrowsAsync<InvalidOperationException>(() => database.ForceInit());

            // An unused database opens nothing, and has nothing to close.
            var unused = new Connector();
            new TestDatabase(unused, 1).Dispose();
            Assert.Empty(unused.Connection.Log);
        }
    }
}
