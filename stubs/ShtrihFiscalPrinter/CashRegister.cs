// Stand-in for SHTRIH-M's com.shtrih.fiscalprinter.command.CashRegister: one cash register of the
// device (number 0..255) read by readCashRegister; register 241 (0xF1) is the cash in the drawer.
using System;

namespace com.shtrih.fiscalprinter.command
{
    public class CashRegister
    {
        internal const int CashInDrawer = 241;

        private readonly int _number;
        private long _value;

        internal CashRegister(int number, long value)
        {
            _number = number;
            _value = value;
        }

        public int getNumber() => StubJournal.Run("CashRegister.getNumber", () => _number);

        public long getValue() => StubJournal.Run("CashRegister.getValue", () => _value);

        public void setValue(long value) => StubJournal.Run("CashRegister.setValue", () => { _value = value; }, value);

        public override string ToString() => "CashRegister(" + _number + ", " + _value + ")";

        public static string getEngName(int number)
            => StubJournal.Run("CashRegister.getEngName", () => number == CashInDrawer ? "Cash in drawer" : "Cash register " + number, number);

        public static string getRusName(int number)
            => StubJournal.Run("CashRegister.getRusName", () => number == CashInDrawer ? "Наличность в кассе" : "Денежный регистр " + number, number);

        /// <summary>The device speaks Russian, so its name for a register is the Russian one.</summary>
        public static string getName(int number) => StubJournal.Run("CashRegister.getName", () => getRusName(number), number);
    }
}
