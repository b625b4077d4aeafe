/*
 * Adapts a Shtrih library cash register object to ICashRegister by forwarding each member to the
 * wrapped instance, whose value can be read and written through Value.
 */
using Fiscal.Shtrih.PlatformDepended;

namespace Fiscal.Shtrih.Windows.PlatformDepended
{
    internal sealed class WindowsCashRegister : ICashRegister
    {
        readonly com.shtrih.fiscalprinter.command.CashRegister _wrappedObject;

        public WindowsCashRegister(com.shtrih.fiscalprinter.command.CashRegister cashRegister)
        {
            _wrappedObject = cashRegister;
        }

        public object PlatformObject => _wrappedObject;

        public int Number => _wrappedObject.getNumber();

        public long Value
        {
            get => _wrappedObject.getValue();
            set => _wrappedObject.setValue(value);
        }

        /// <summary>
        /// These name lookups are static calls on the library class, so their result depends only
        /// on the number passed in, not on this register's Number.
        /// </summary>
        public string GetEngName(int number)
            => com.shtrih.fiscalprinter.command.CashRegister.getEngName(number);

        public string GetName(int number)
            => com.shtrih.fiscalprinter.command.CashRegister.getName(number);

        public string GetRusName(int number)
            => com.shtrih.fiscalprinter.command.CashRegister.getRusName(number);
    }
}
