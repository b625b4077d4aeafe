/*
 * Exposes a lazily opened connection and a way to start opening it in the background.
 */
using System;
using System.Threading.Tasks;

namespace Database.Mobile
{
    public interface IDatabase<TDatabaseConnection> : IDisposable
    {
        TDatabaseConnection DatabaseConnection { get; }

        Task<TDatabaseConnection> ForceInit();
    }
}
