/*
 * Chains migration steps, with each step holding the one before it. Migrate recurses down to the
 * root of the chain. On the way back, each step checks that the version it receives equals its
 * start version, applies its change and returns its end version.
 */
using System;

namespace Database.Mobile
{
    public abstract class Migration<TDatabaseConnection> : IMigration<TDatabaseConnection>
    {
        private readonly IMigration<TDatabaseConnection> _prevMigration;



        protected abstract void MigrateWithConcreteConnection(TDatabaseConnection database);



        public int UpgradeFromVersion { get; }

        public int UpgradeToVersion { get; }



        public Migration(IMigration<TDatabaseConnection> prevMigration, int upgradeFromVersion, int upgradeToVersion)
        {
            if (prevMigration is null)
            {
                throw new ArgumentNullException(nameof(prevMigration));
            }


            _prevMigration = prevMigration;
            UpgradeFromVersion = upgradeFromVersion;
            UpgradeToVersion = upgradeToVersion;
        }

        /// <summary>
        /// The start version follows the previous step, and the end version comes from the trailing
        /// digits of the class name. A class Migration4 placed after a step ending at 3 covers 3 to
        /// 4.
        /// </summary>
        public Migration(IMigration<TDatabaseConnection> prevMigration)
        {
            if (prevMigration is null)
            {
                throw new ArgumentNullException(nameof(prevMigration));
            }


            _prevMigration = prevMigration;
            UpgradeFromVersion = prevMigration.UpgradeToVersion;
            UpgradeToVersion = DatabaseTools.GetMigrationNumber(GetType());
        }



        public int Migrate(TDatabaseConnection databaseConnection, int currentDatabaseVersion)
        {
            if (databaseConnection is null)
            {
                throw new ArgumentNullException(nameof(databaseConnection));
            }


            if (currentDatabaseVersion > UpgradeToVersion)
            {
                throw new Exception("Migration sequence error.");
            }

            // A database already at this step's end version skips this step and every step below
            // it.
            if (currentDatabaseVersion == UpgradeToVersion)
            {
                return UpgradeToVersion;
            }


            currentDatabaseVersion = _prevMigration.Migrate(databaseConnection ,currentDatabaseVersion);


            // Take a database at 1 with the chain NullMigration(1), Migration2, Migration3. The
            // root returns 1, Migration2 runs and returns 2, and Migration3 receives 2, runs and
            // returns 3.
            if (currentDatabaseVersion != UpgradeFromVersion)
            {
                throw new Exception("Migration sequence error.");
            }


            MigrateWithConcreteConnection(databaseConnection);


            return UpgradeToVersion;
        }
    }
}
