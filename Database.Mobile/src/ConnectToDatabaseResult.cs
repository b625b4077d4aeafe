/*
 * Pairs an opened connection with whether its file already existed or was just created, so that
 * database setup can choose between the create hook and the version check.
 */
using System;

namespace Database.Mobile
{
    public sealed class ConnectToDatabaseResult<TDatabaseConnection> where TDatabaseConnection : IDisposable
    {        
        public DatabaseFileOpenningType FileOpenningType { get; }

        public TDatabaseConnection DatabaseConnection { get; }

        public ConnectToDatabaseResult(DatabaseFileOpenningType fileOpenningType, TDatabaseConnection databaseConnection)
        {
            if (databaseConnection is null)
            {
                throw new ArgumentNullException(nameof(databaseConnection));
            }


            FileOpenningType = fileOpenningType;
            DatabaseConnection = databaseConnection;
        }
    }
}
