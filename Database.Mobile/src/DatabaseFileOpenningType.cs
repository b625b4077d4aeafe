/*
 * Tells whether the connector found an existing file or created a new one.
 */
namespace Database.Mobile
{
    public enum DatabaseFileOpenningType
    {
        JustOpened,
        CreatedAndOpened
    }
}
