/*
 * Adapts a JavaPOS configuration entry to IJposEntry, forwarding calls to the wrapped entry.
 * Methods that take an IJposEntryProp unwrap it by casting its PlatformObject back to a JavaPOS
 * property. Properties passed in must therefore come from WindowsJposEntryProp or another wrapper
 * around that same type. Properties handed out are wrapped in new WindowsJposEntryProp instances.
 */
using Fiscal.Shtrih.PlatformDepended;

namespace Fiscal.Shtrih.Windows.PlatformDepended
{
    internal class WindowsJposEntry : IJposEntry
    {
        readonly jpos.config.JposEntry _wrappedObject;

        public WindowsJposEntry(jpos.config.JposEntry jposEntry)
        {
            _wrappedObject = jposEntry;
        }

        public object PlatformObject => _wrappedObject;

        public string LogicalName => _wrappedObject.getLogicalName();

        public int PropertyCount => _wrappedObject.getPropertyCount();

        public void Add(IJposEntryProp prop)
        {
            // The cast throws InvalidCastException if the property's PlatformObject is not a
            // JavaPOS entry property; Modify, HasProp and Remove unwrap the same way.
            _wrappedObject.add((jpos.config.JposEntry.Prop)prop.PlatformObject);
        }

        public object AddProperty(string p0, object p1)
        {
            return _wrappedObject.addProperty(p0, p1);
        }

        public IJposEntryProp GetProp(string p0)
        {
            // Each call builds a fresh wrapper, so two lookups of the same name give distinct
            // wrapper objects; the wrapper constructor does not check what getProp returned.
            return new WindowsJposEntryProp(_wrappedObject.getProp(p0));
        }

        public object GetPropertyValue(string p0)
        {
            return _wrappedObject.getPropertyValue(p0);
        }

        public bool HasProp(IJposEntryProp p0)
        {
            return _wrappedObject.hasProp((jpos.config.JposEntry.Prop)p0.PlatformObject);
        }

        public bool HasPropertyWithName(string p0)
        {
            return _wrappedObject.hasPropertyWithName(p0);
        }

        public bool HasPropertyWithValue(object p0)
        {
            return _wrappedObject.hasPropertyWithValue(p0);
        }

        public void Modify(IJposEntryProp p0)
        {
            _wrappedObject.modify((jpos.config.JposEntry.Prop)p0.PlatformObject);
        }

        public object ModifyPropertyValue(string p0, object p1)
        {
            return _wrappedObject.modifyPropertyValue(p0, p1);
        }

        public void Remove(IJposEntryProp p0)
        {
            _wrappedObject.remove((jpos.config.JposEntry.Prop)p0.PlatformObject);
        }

        public object RemoveProperty(string p0)
        {
            return _wrappedObject.removeProperty(p0);
        }
    }
}
