// Stand-in for JavaPOS's jpos.config.JposEntry: one logical device's configuration, a set of named
// properties (SHTRIH-M's driver reads portName, portType, protocolType, numHeaderLines, ...).
using System.Collections.Generic;
using System.Linq;
using com.shtrih.fiscalprinter;

namespace jpos.config
{
    public class JposEntry
    {
        public class Prop
        {
            internal string Name;
            internal object Value;

            internal Prop(string name, object value)
            {
                Name = name;
                Value = value;
            }

            public string getName() => StubJournal.Run("Prop.getName", () => Name);

            public void setName(string name) => StubJournal.Run("Prop.setName", () => { Name = name; }, name);

            public object getValue() => StubJournal.Run("Prop.getValue", () => Value);

            public void setValue(object value) => StubJournal.Run("Prop.setValue", () => { Value = value; }, value);

            public string getValueAsString() => StubJournal.Run("Prop.getValueAsString", () => Value?.ToString());
        }

        private readonly List<Prop> _props = new List<Prop>();
        internal readonly string LogicalName;

        internal JposEntry(string logicalName)
        {
            LogicalName = logicalName;
        }

        public override string ToString() => "JposEntry(" + LogicalName + ")";

        public string getLogicalName() => StubJournal.Run("getLogicalName", () => LogicalName);

        /// <summary>The property's value as the driver reads it when the device is opened.</summary>
        internal string ValueOf(string name) => Find(name)?.Value?.ToString();

        public int getPropertyCount() => StubJournal.Run("getPropertyCount", () => _props.Count);

        public void add(Prop prop) => StubJournal.Run("add", () => Put(prop.Name, prop), prop.Name);

        /// <summary>Sets the property, replacing one of the same name; returns the value it had.</summary>
        public object addProperty(string name, object value)
            => StubJournal.Run("addProperty", () => Put(name, new Prop(name, value)), name, value);

        public Prop getProp(string name) => StubJournal.Run("getProp", () => Find(name), name);

        public object getPropertyValue(string name) => StubJournal.Run("getPropertyValue", () => Find(name)?.Value, name);

        public bool hasProp(Prop prop) => StubJournal.Run("hasProp", () => _props.Contains(prop), prop.Name);

        public bool hasPropertyWithName(string name) => StubJournal.Run("hasPropertyWithName", () => Find(name) != null, name);

        public bool hasPropertyWithValue(object value)
            => StubJournal.Run("hasPropertyWithValue", () => _props.Any(p => Equals(p.Value, value)), value);

        public void modify(Prop prop) => StubJournal.Run("modify", () => Put(prop.Name, prop), prop.Name);

        /// <summary>Changes the value of an existing property and returns the old one; null when there is none.</summary>
        public object modifyPropertyValue(string name, object value)
            => StubJournal.Run("modifyPropertyValue", () =>
            {
                Prop prop = Find(name);
                if (prop == null)
                {
                    return null;
                }
                object old = prop.Value;
                prop.Value = value;
                return old;
            }, name, value);

        public void remove(Prop prop) => StubJournal.Run("remove", () => { _props.Remove(prop); }, prop.Name);

        public object removeProperty(string name)
            => StubJournal.Run("removeProperty", () =>
            {
                Prop prop = Find(name);
                _props.Remove(prop);
                return prop?.Value;
            }, name);

        private Prop Find(string name) => _props.FirstOrDefault(p => p.Name == name);

        private object Put(string name, Prop prop)
        {
            Prop old = Find(name);
            _props.Remove(old);
            _props.Add(prop);
            return old?.Value;
        }
    }
}
