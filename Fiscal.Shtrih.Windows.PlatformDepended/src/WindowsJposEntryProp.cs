/*
 * Adapts a JavaPOS entry property to IJposEntryProp, reading and writing its name and value on the
 * wrapped object. PlatformObject returns that object so entry wrappers can cast it back when
 * adding, modifying or removing properties.
 */
using Fiscal.Shtrih.PlatformDepended;

namespace Fiscal.Shtrih.Windows.PlatformDepended
{
    internal sealed class WindowsJposEntryProp : IJposEntryProp
    {
        readonly jpos.config.JposEntry.Prop _wrappedObject;

        public WindowsJposEntryProp(jpos.config.JposEntry.Prop jposEntryProp)
        {
            _wrappedObject = jposEntryProp;
        }

        public object PlatformObject => _wrappedObject;

        public string Name
        {
            get => _wrappedObject.getName();
            set => _wrappedObject.setName(value);
        }

        public object Value
        {
            get => _wrappedObject.getValue();
            set => _wrappedObject.setValue(value);
        }

        /// <summary>
        /// Read-only; the text comes from the wrapped property rather than from calling ToString on
        /// Value.
        /// </summary>
        public string ValueAsString => _wrappedObject.getValueAsString();
    }
}
