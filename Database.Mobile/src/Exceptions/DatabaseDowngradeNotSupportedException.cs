/*
 * Signals that the stored database version is newer than the app expects. The message names both
 * versions and tells the user to uninstall first.
 */
using System;

namespace Database.Mobile.Exceptions
{
    public sealed class DatabaseDowngradeNotSupportedException : Exception
    {
        public DatabaseDowngradeNotSupportedException(int currentVersion, int requestedVersion)
            : base($"Application downgrade from \"{currentVersion}\" to \"{requestedVersion}\" version are not supported! First remove new version of app then install older version.")
        {
        }
    }
}
