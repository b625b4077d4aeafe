/*
 * Holds fiscal device settings as read-write properties and raises a change event for all of them
 * except the two print mode settings.
 */
using System;
using Fiscal.Data;

namespace Fiscal
{
    public interface IFiscalSettingsRepository
    {
        string Atol10ConnectSettings { get; set; }

        string ShtrihConnectSettings { get; set; }

        string VikiPrintConnectSettings { get; set; }

        bool PrintDocumentOnOpenSession { get; set; }

        /// <summary>
        /// PrinterDriver has no member for zero, so an unset value names no driver.
        /// </summary>
        PrinterDriver PrinterDriver { get; set; }

        Cliche Cliche { get; set; }

        string PrinterName { get; set; }

        Fiscal.Data.TaxNumber TaxNumber { get; set; }

        FfdVersion FfdVersion { get; set; }

        /// <summary>
        /// Neither this nor PrintBankReceiptMode has a change event, so their updates are seen only
        /// by reading the property again.
        /// </summary>
        PrintReceiptMode PrintReceiptMode { get; set; }

        PrintBankReceiptMode PrintBankReceiptMode { get; set; }

        event EventHandler TaxNumberChanged;

        event EventHandler PrinterNameChanged;

        event EventHandler PrintDocumentOnOpenSessionChanged;

        event EventHandler ClicheChanged;

        event EventHandler Atol10ConnectSettingsChanged;

        event EventHandler ShtrihConnectSettingsChanged;

        event EventHandler VikiPrintConnectSettingsChanged;

        event EventHandler PrinterDriverChanged;

        event EventHandler FfdVersionChanged;
    }
}
