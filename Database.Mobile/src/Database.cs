/*
 * Opens a database through a connector on first use and runs its setup hooks on that connection.
 * OnConfigure runs first. A newly created file then gets OnCreate, while an existing file has its
 * stored version compared against the target to pick OnUpgrade or OnDowngrade. OnOpen runs last.
 * The DatabaseConnection property and ForceInit both go through the same lazy initialization.
 * Dispose closes the connection only if it was made, and after that both members throw
 * InvalidOperationException.
 */
using Database.Mobile.Exceptions;
using System;
using System.Threading.Tasks;

namespace Database.Mobile
{
    public abstract class Database<TDatabaseConnection> : IDatabase<TDatabaseConnection> where TDatabaseConnection : IDisposable
    {
        private readonly IDatabaseConnector<TDatabaseConnection> _databaseConnector;
        private readonly string _databasePath;
        private readonly int _databaseVersion;

        /// <summary>
        /// Not readonly because Dispose clears it. It is built in the constructor, but the
        /// connector is only called on first access, not at construction.
        /// </summary>
        private Lazy<TDatabaseConnection> _databaseConnection;



        /// <summary>
        /// Reads the version stored in an existing file. It is called only when the file was just
        /// opened, never for a newly created one.
        /// </summary>
        protected abstract int GetDatabaseVersion(TDatabaseConnection databaseConnection);

        protected abstract void OnConfigure(TDatabaseConnection databaseConnection);

        protected abstract void OnCreate(TDatabaseConnection databaseConnection);

        protected abstract void OnUpgrade(TDatabaseConnection databaseConnection, int oldVersion, int newVersion);

        protected abstract void OnDowngrade(TDatabaseConnection databaseConnection, int oldVersion, int newVersion);

        protected abstract void OnOpen(TDatabaseConnection databaseConnection);



        protected Database(IDatabaseConnector<TDatabaseConnection> databaseConnector, string databasePath, int databaseVersion)
        {
            if (databaseConnector is null)
            {
                throw new ArgumentNullException(nameof(databaseConnector));
            }


            _databaseConnector = databaseConnector;
            _databasePath = databasePath;
            _databaseVersion = databaseVersion;
            // A Lazy with a factory runs that factory once across threads. If the factory throws,
            // the exception is kept and rethrown on every later access.
            _databaseConnection = new Lazy<TDatabaseConnection>(DatabaseConnectionValueFactory);
        }

        private TDatabaseConnection DatabaseConnectionValueFactory()
        {
            ConnectToDatabaseResult<TDatabaseConnection> connectToDatabaseResult = _databaseConnector.ConnentToDatabase(_databasePath);
            TDatabaseConnection databaseConnection = connectToDatabaseResult.DatabaseConnection;

            try
            {
                OnConfigure(databaseConnection);

                // OnConfigure has already run for both branches. An existing file at version 3
                // with _databaseVersion 5 gets OnUpgrade(connection, 3, 5). Equal versions call
                // neither OnUpgrade nor OnDowngrade.
                switch (connectToDatabaseResult.FileOpenningType)
                {
                    case DatabaseFileOpenningType.JustOpened:
                    {
                        int version = GetDatabaseVersion(databaseConnection);

                        if (version < _databaseVersion)
                        {
                            OnUpgrade(databaseConnection, version, _databaseVersion);
                        }
                        else if (version > _databaseVersion)
                        {
                            OnDowngrade(databaseConnection, version, _databaseVersion);
                        }
                    }
                    break;
                    case DatabaseFileOpenningType.CreatedAndOpened:
                    {
                        OnCreate(databaseConnection);
                    }
                    break;
                    default:
                    {
                        // Reached only for a value outside the two enum members, such as an
                        // integer cast to the enum.
                        throw new ArgumentOutOfRangeException("DatabaseFileOpenningType");
                    }
                }

                OnOpen(databaseConnection);
            }
            catch
            {
                // A failed setup step, such as a refused downgrade, closes the file it opened.
                databaseConnection.Dispose();
                throw;
            }

            return databaseConnection;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }


            // Checking IsValueCreated avoids opening a connection just to close it.
            if (_databaseConnection.IsValueCreated)
            {
                _databaseConnection.Value.Dispose();
            }

            _databaseConnection = null;

            _disposed = true;
        }



        public TDatabaseConnection DatabaseConnection
        {
            get
            {
                if (_disposed)
                {
                    throw new InvalidOperationException(_objectAlreadyDisposedMessage);
                }

                return _databaseConnection.Value;
            }
        }

        public Task<TDatabaseConnection> ForceInit()
        {
            if (_disposed)
            {
                throw new InvalidOperationException(_objectAlreadyDisposedMessage);
            }

            // Runs the lazy factory on a task-pool thread. Awaiting callers and later
            // DatabaseConnection reads share that single connection.
            return Task.Factory.StartNew(() => _databaseConnection.Value);
        }



        #region Disposable
        private bool _disposed = false;

        private const string _objectAlreadyDisposedMessage = "Object was already disposed.";
        #endregion
    }
}
