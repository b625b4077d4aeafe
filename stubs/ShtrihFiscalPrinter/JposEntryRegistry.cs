// Stand-in for JavaPOS's jpos.config.JposEntryRegistry: the logical devices the driver knows, by
// logical name. It holds SHTRIH-M's one logical device "ShtrihFptr", as the driver's installation
// configures it, with no properties until the program sets them. It lives in memory only.
using System.Collections.Generic;
using com.shtrih.fiscalprinter;

namespace jpos.config
{
    public class JposEntryRegistry
    {
        private readonly Dictionary<string, JposEntry> _entries = new Dictionary<string, JposEntry>
        {
            ["ShtrihFptr"] = new JposEntry("ShtrihFptr")
        };

        public void addJposEntry(string logicalName, JposEntry entry)
            => StubJournal.Run("addJposEntry", () => { _entries[logicalName] = entry; }, logicalName);

        public void addJposEntry(JposEntry entry)
            => StubJournal.Run("addJposEntry", () => { _entries[entry.LogicalName] = entry; }, entry.LogicalName);

        /// <summary>Null when no entry has that name.</summary>
        public JposEntry getJposEntry(string logicalName)
            => StubJournal.Run("getJposEntry", () => Find(logicalName), logicalName);

        internal JposEntry Find(string logicalName) => _entries.TryGetValue(logicalName, out JposEntry entry) ? entry : null;

        public bool hasJposEntry(string logicalName) => StubJournal.Run("hasJposEntry", () => _entries.ContainsKey(logicalName), logicalName);

        /// <summary>The registry is kept in memory, so there is nothing to read.</summary>
        public void load() => StubJournal.Run("load", () => { });

        public void modifyJposEntry(string logicalName, JposEntry entry)
            => StubJournal.Run("modifyJposEntry", () => { _entries[logicalName] = entry; }, logicalName);

        public void removeJposEntry(string logicalName) => StubJournal.Run("removeJposEntry", () => { _entries.Remove(logicalName); }, logicalName);

        public void removeJposEntry(JposEntry entry)
            => StubJournal.Run("removeJposEntry", () => { _entries.Remove(entry.LogicalName); }, entry.LogicalName);

        /// <summary>The registry is kept in memory, so there is nothing to write.</summary>
        public void save() => StubJournal.Run("save", () => { });
    }
}
