/*
 * Signals that the stored database version is below the oldest supported one. The message names
 * both versions and asks for a reinstall.
 */
using System;

namespace Database.Mobile.Exceptions
{
    public sealed class DatabaseTooOldException : Exception
    {
        public DatabaseTooOldException(int version, int minimalSupportedDatabaseVersion)
            : base($"Database version \"{version}\" is too old. Minimal suppotred database version is \"{minimalSupportedDatabaseVersion}\". Delete the app and install it again.")
        {
        }
    }
}
