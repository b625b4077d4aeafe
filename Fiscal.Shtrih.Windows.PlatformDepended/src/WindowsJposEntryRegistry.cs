/*
 * Adapts the JavaPOS entry registry to IJposEntryRegistry. Entries passed in are unwrapped by
 * casting their PlatformObject to a JavaPOS entry, so they must wrap one. Entries read out are
 * wrapped in new WindowsJposEntry objects. Load and Save forward directly to the registry, so
 * changes made through the add, modify and remove methods persist only as far as the wrapped
 * registry's save does.
 */
using Fiscal.Shtrih.PlatformDepended;

// ReSharper disable InconsistentNaming

namespace Fiscal.Shtrih.Windows.PlatformDepended
{
    internal sealed class WindowsJposEntryRegistry : IJposEntryRegistry
    {
        readonly jpos.config.JposEntryRegistry _wrappedObject;

        public WindowsJposEntryRegistry(jpos.config.JposEntryRegistry jposEntryRegistry)
        {
            _wrappedObject = jposEntryRegistry;
        }

        public object PlatformObject => _wrappedObject;

        public void AddJposEntry(string p0, IJposEntry p1)
        {
            _wrappedObject.addJposEntry(p0, (jpos.config.JposEntry)p1.PlatformObject);
        }

        public void AddJposEntry(IJposEntry p0)
        {
            _wrappedObject.addJposEntry((jpos.config.JposEntry)p0.PlatformObject);
        }

        public IJposEntry GetJposEntry(string p0)
        {
            // A new wrapper is built on every call, and the constructor does not check what
            // getJposEntry returned; use HasJposEntry first when existence matters.
            return new WindowsJposEntry(_wrappedObject.getJposEntry(p0));
        }

        public bool HasJposEntry(string p0)
        {
            return _wrappedObject.hasJposEntry(p0);
        }

        public void Load()
        {
            _wrappedObject.load();
        }

        public void ModifyJposEntry(string p0, IJposEntry p1)
        {
            _wrappedObject.modifyJposEntry(p0, (jpos.config.JposEntry)p1.PlatformObject);
        }

        public void RemoveJposEntry(string p0)
        {
            _wrappedObject.removeJposEntry(p0);
        }

        public void RemoveJposEntry(IJposEntry p0)
        {
            _wrappedObject.removeJposEntry((jpos.config.JposEntry)p0.PlatformObject);
        }

        public void Save()
        {
            _wrappedObject.save();
        }
    }
}
