/*
 * A set of named properties stored in IJposEntryRegistry. Properties can be handled either as
 * IJposEntryProp objects through Add, Modify and Remove, or by name and value through AddProperty,
 * ModifyPropertyValue and RemoveProperty.
 */
namespace Fiscal.Shtrih.PlatformDepended
{
    public interface IJposEntry
    {
        object PlatformObject { get; }
        string LogicalName { get; }
        int PropertyCount { get; }
        void Add(IJposEntryProp prop);
        object AddProperty(string p0, object p1);
        IJposEntryProp GetProp(string p0);
        object GetPropertyValue(string p0);
        bool HasProp(IJposEntryProp p0);
        bool HasPropertyWithName(string p0);
        bool HasPropertyWithValue(object p0);
        void Modify(IJposEntryProp p0);
        object ModifyPropertyValue(string p0, object p1);
        void Remove(IJposEntryProp p0);
        object RemoveProperty(string p0);
    }
}
