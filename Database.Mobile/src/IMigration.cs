/*
 * One step in a version chain. Migrate returns the version the database reaches.
 */
namespace Database.Mobile
{
    public interface IMigration<in TDatabaseConnection>
    {
        int Migrate(TDatabaseConnection databaseConnection, int currentDatabaseVersion);

        int UpgradeFromVersion { get; }

        int UpgradeToVersion { get; }
    }
}
