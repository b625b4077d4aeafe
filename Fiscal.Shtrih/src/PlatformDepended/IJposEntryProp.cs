/*
 * One name and value pair of an IJposEntry, with the value also readable as text.
 */
namespace Fiscal.Shtrih.PlatformDepended
{
    public interface IJposEntryProp
    {
        object PlatformObject { get; }
        string Name { get; set; }
        object Value { get; set; }
        string ValueAsString { get; }
    }
}
