/*
 * Opens or creates the database file at a given path and reports which of the two happened.
 */
using System;

namespace Database.Mobile
{
    public interface IDatabaseConnector<TDatabaseConnection> where TDatabaseConnection : IDisposable
    {
        ConnectToDatabaseResult<TDatabaseConnection> ConnentToDatabase(string databaseName);
    }
}
