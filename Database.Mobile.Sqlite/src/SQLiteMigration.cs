/*
 * Base for SQLite migration steps. The subclass's MigrateImpl runs under the connection lock
 * inside one transaction, together with writing UpgradeToVersion into the DataBaseSettings row, so
 * the schema changes and the version stamp commit or roll back together.
 */
using System.Linq;
using SQLite.Net;

namespace Database.Mobile.Sqlite
{
    public abstract class SQLiteMigration:Migration<SQLiteConnectionWithLock>
    {
        public SQLiteMigration(IMigration<SQLiteConnectionWithLock> prevMigration, int upgradeFromVersion, int upgradeToVersion) : base(prevMigration, upgradeFromVersion, upgradeToVersion)
        {
        }

        public SQLiteMigration(IMigration<SQLiteConnectionWithLock> prevMigration) : base(prevMigration)
        {
        }

        protected sealed override void MigrateWithConcreteConnection(SQLiteConnectionWithLock database)
        {
            using (database.Lock())
            {
                database.RunInTransaction(() =>
                {
                    MigrateImpl(database);
                    
                    // First throws if the settings table is empty, which rolls back the whole
                    // transaction.
                    var dataBaseSettings = database.Table<DataBaseSettings>().First();
                    dataBaseSettings.DataBaseVersion = UpgradeToVersion;
                    database.Update(dataBaseSettings);
                });
            }
        }

        /// <summary>
        /// The default does nothing, so the step only bumps the stored version.
        /// </summary>
        protected virtual void MigrateImpl(SQLiteConnection database)
        {
            
        }
    }
}
