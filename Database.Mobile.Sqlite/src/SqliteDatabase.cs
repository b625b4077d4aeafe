/*
 * Adapts SQLite to the generic Database lifecycle. The target version is the migration's
 * UpgradeToVersion. A new file gets the subclass schema plus a DataBaseSettings row stamped with
 * that version. An existing file reports its version from that row or from an overridable
 * fallback. Upgrades go to the migration, and downgrades always throw.
 */
using System;
using Database.Mobile.Exceptions;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace Database.Mobile.Sqlite
{
    public abstract class SqliteDatabase:Database<SQLiteConnectionWithLock>
    {
        private readonly IMigration<SQLiteConnectionWithLock> _migration;

        protected abstract void OnCreateImpl(SQLiteConnectionWithLock databaseConnection);

        /// <summary>
        /// The migration's UpgradeToVersion is the version handed to the base class, so the last
        /// migration sets the target schema version.
        /// </summary>
        protected SqliteDatabase(IDatabaseConnector<SQLiteConnectionWithLock> databaseConnector, string databasePath, IMigration<SQLiteConnectionWithLock> migration) : base(databaseConnector, databasePath, migration.UpgradeToVersion)
        {
            _migration = migration;
        }

        protected override void OnConfigure(SQLiteConnectionWithLock databaseConnection)
        {
            
        }

        protected override void OnOpen(SQLiteConnectionWithLock databaseConnection)
        {
            
        }

        /// <summary>
        /// Used when there is no DataBaseSettings table; returns 0 unless overridden to infer the
        /// version of such a file.
        /// </summary>
        protected virtual int GetDatabaseVersionWithoutDataBaseSettings(SQLiteConnectionWithLock databaseConnection)
        {
            return 0;
        }

        protected sealed override int GetDatabaseVersion(SQLiteConnectionWithLock databaseConnection)
        {
            if (databaseConnection == null)
            {
                throw new ArgumentNullException(nameof(databaseConnection));
            }

            if (!databaseConnection.IsTableExists<DataBaseSettings>())
            {
                return GetDatabaseVersionWithoutDataBaseSettings(databaseConnection);
            }

            // Only the first settings row is read, and an empty table makes First throw.
            return databaseConnection.Table<DataBaseSettings>().First().DataBaseVersion;
        }

        protected override void OnCreate(SQLiteConnectionWithLock databaseConnection)
        {
            // Subclass tables, the settings table and its version row are created in one
            // transaction, so a failure leaves no partial schema.
            databaseConnection.RunInTransaction(() =>
            {
                if (databaseConnection == null)
                {
                    throw new ArgumentNullException(nameof(databaseConnection));
                }
                OnCreateImpl(databaseConnection);
                databaseConnection.CreateTable<DataBaseSettings>();
                // The file is stamped with the newest version, so no migration runs on a freshly
                // created database.
                databaseConnection.Insert(new DataBaseSettings(){DataBaseVersion = _migration.UpgradeToVersion});
            });
        }

        protected override void OnDowngrade(SQLiteConnectionWithLock databaseConnection, int oldVersion, int newVersion)
        {
            // Every downgrade is rejected with both versions in the exception.
            throw new DatabaseDowngradeNotSupportedException(oldVersion, newVersion);
        }

        protected sealed override void OnUpgrade(SQLiteConnectionWithLock databaseConnection, int oldVersion, int newVersion)
        {
            if (databaseConnection == null)
            {
                throw new ArgumentNullException(nameof(databaseConnection));
            }
            
            // Only the stored old version is passed on; the migration itself decides which steps
            // apply.
            _migration.Migrate(databaseConnection, oldVersion);
        }
    }
}
