/*
 * Exposes the fiscal printer settings as typed properties over the shared, synchronized
 * FiscalSettingsStorage.Default instance, saving each change at once. Getters read straight from
 * storage. Setters compare with the stored value, write through the storage indexer, call Save,
 * then raise the matching change event, so handlers see a value that is already persisted. Cliche
 * is kept as a JSON string and converted with Newtonsoft.Json on every read and write.
 * PrintReceiptMode and PrintBankReceiptMode are saved without raising any event.
 */
using System;
using Fiscal;
using Fiscal.Data;
using Newtonsoft.Json;

namespace Fiscal.Windows
{
        /// <summary>
        /// Holds no settings of its own: every instance reads and writes the same storage
        /// singleton, but events belong to each instance, so a change made through one instance
        /// fires no events on another.
        /// </summary>
        public sealed class WindowsFiscalSettingsRepository : IFiscalSettingsRepository {
            public event EventHandler TaxNumberChanged;

            public event EventHandler PrinterNameChanged;

            public event EventHandler PrintDocumentOnOpenSessionChanged;

                    public event EventHandler ClicheChanged;

        
        public event EventHandler Atol10ConnectSettingsChanged;
        public event EventHandler ShtrihConnectSettingsChanged;
        public event EventHandler VikiPrintConnectSettingsChanged;
        public event EventHandler PrinterDriverChanged;

        public event EventHandler FfdVersionChanged;

        public string Atol10ConnectSettings {
            get {
                return FiscalSettingsStorage.Default.Atol10ConnectSettings;
            }
            set {
                // Returning early on an equal value skips both the disk write and the event, so
                // assigning the same string repeatedly does nothing. Save runs before the event so
                // handlers that reread the property get the stored value.
                if (FiscalSettingsStorage.Default.Atol10ConnectSettings == value) return;
                FiscalSettingsStorage.Default["Atol10ConnectSettings"] = value;
                FiscalSettingsStorage.Default.Save();
                Atol10ConnectSettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public string ShtrihConnectSettings {
            get {
                return FiscalSettingsStorage.Default.ShtrihConnectSettings;
            }
            set {
                if (FiscalSettingsStorage.Default.ShtrihConnectSettings == value) return;
                FiscalSettingsStorage.Default["ShtrihConnectSettings"] = value;
                FiscalSettingsStorage.Default.Save();
                ShtrihConnectSettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public string VikiPrintConnectSettings {
            get {
                return FiscalSettingsStorage.Default.VikiPrintConnectSettings;
            }
            set {
                if (FiscalSettingsStorage.Default.VikiPrintConnectSettings == value) return;
                FiscalSettingsStorage.Default["VikiPrintConnectSettings"] = value;
                FiscalSettingsStorage.Default.Save();
                VikiPrintConnectSettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool PrintDocumentOnOpenSession {
            get {
                return FiscalSettingsStorage.Default.PrintDocumentOnOpenSession;
            }
            set {
                if (FiscalSettingsStorage.Default.PrintDocumentOnOpenSession == value) return;
                FiscalSettingsStorage.Default["PrintDocumentOnOpenSession"] = value;
                FiscalSettingsStorage.Default.Save();
                PrintDocumentOnOpenSessionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public PrinterDriver PrinterDriver {
            get {
                return FiscalSettingsStorage.Default.PrinterDriver;
            }
            set {
                if (FiscalSettingsStorage.Default.PrinterDriver == value) return;
                FiscalSettingsStorage.Default["PrinterDriver"] = value;
                FiscalSettingsStorage.Default.Save();
                PrinterDriverChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Cliche Cliche {
            get {
                // Null, empty or whitespace-only text falls back to the default cliche instead of
                // being deserialized. The storage default is an empty string, so settings that
                // were never set return Cliche.GetDefaultCliche().
                if (string.IsNullOrWhiteSpace(FiscalSettingsStorage.Default.Cliche))
                    return Cliche.GetDefaultCliche();
                // A new object is deserialized on every read, so changing the returned Cliche does
                // not alter the stored setting until it is assigned back through the setter.
                return JsonConvert.DeserializeObject<Cliche>(FiscalSettingsStorage.Default.Cliche);
            }
            set {
                // Change detection compares JSON text, not object references. Assigning a separate
                // Cliche that serializes to the stored JSON saves nothing and raises no event.
                // Assigning null stores null, and the getter then returns the default cliche.
                var newValue = value == null ? null : JsonConvert.SerializeObject(value);
                if (FiscalSettingsStorage.Default.Cliche == newValue) return;
                FiscalSettingsStorage.Default["Cliche"] = newValue;
                FiscalSettingsStorage.Default.Save();
                ClicheChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string PrinterName {
            get {
                return FiscalSettingsStorage.Default.PrinterName;
            }
            set {
                if (FiscalSettingsStorage.Default.PrinterName == value) return;
                FiscalSettingsStorage.Default["PrinterName"] = value;
                FiscalSettingsStorage.Default.Save();
                PrinterNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public TaxNumber TaxNumber {
            get {
                return FiscalSettingsStorage.Default.TaxNumber;
            }
            set {
                // TaxNumber is an enum, so this compares values. With nothing saved, the stored
                // value is the declared default TaxVatByDepartment.
                if (FiscalSettingsStorage.Default.TaxNumber == value) return;
                FiscalSettingsStorage.Default["TaxNumber"] = value;
                FiscalSettingsStorage.Default.Save();
                TaxNumberChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public FfdVersion FfdVersion {
            get {
                return FiscalSettingsStorage.Default.FfdVersion;
            }
            set {
                // With nothing saved, FfdVersion reads as the storage default Auto, so assigning
                // Auto on a fresh install is a no-op.
                if (FiscalSettingsStorage.Default.FfdVersion == value) return;
                FiscalSettingsStorage.Default["FfdVersion"] = value;
                FiscalSettingsStorage.Default.Save();
                FfdVersionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public PrintReceiptMode PrintReceiptMode {
            get {
                return FiscalSettingsStorage.Default.PrintReceiptMode;
            }
            set {
                // Unlike the other setters, this one saves without notifying anyone, so code that
                // caches this mode will not learn of the change.
                if (FiscalSettingsStorage.Default.PrintReceiptMode == value) return;
                FiscalSettingsStorage.Default["PrintReceiptMode"] = value;
                FiscalSettingsStorage.Default.Save();
            }
        }

        public PrintBankReceiptMode PrintBankReceiptMode {
            get {
                return FiscalSettingsStorage.Default.PrintBankReceiptMode;
            }
            set {
                // Same compare-then-save pattern as the other settings, also with no event. The
                // storage default is Print.
                if (FiscalSettingsStorage.Default.PrintBankReceiptMode == value) return;
                FiscalSettingsStorage.Default["PrintBankReceiptMode"] = value;
                FiscalSettingsStorage.Default.Save();
            }
        }
    }
}
