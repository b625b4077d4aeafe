/*
 * Root of a migration chain. It applies nothing and returns the version it is given. Its
 * UpgradeToVersion becomes the start version of a step built from it with the single-argument
 * constructor.
 */
using System;

namespace Database.Mobile
{
    public sealed class NullMigration<TDatabaseConnection> : IMigration<TDatabaseConnection> where TDatabaseConnection : IDisposable
    {
        public int UpgradeFromVersion => -1;

        public int UpgradeToVersion { get; }

        public NullMigration(int upgradeToVerion)
        {
            UpgradeToVersion = upgradeToVerion;
        }


        public int Migrate(TDatabaseConnection databaseConnection, int currentDatabaseVersion)
        {
            if (databaseConnection is null)
            {
                throw new ArgumentNullException(nameof(databaseConnection));
            }


            return currentDatabaseVersion;
        }
    }
}
