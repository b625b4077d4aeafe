namespace Fiscal.Windows {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.7.0.0")]
    public sealed class FiscalSettingsStorage : global::System.Configuration.ApplicationSettingsBase {
        
        private static FiscalSettingsStorage defaultInstance = ((FiscalSettingsStorage)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new FiscalSettingsStorage())));
        
        public static FiscalSettingsStorage Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AtolConnectSettings {
            get {
                return ((string)(this["AtolConnectSettings"]));
            }
            set {
                this["AtolConnectSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ShtrihConnectSettings {
            get {
                return ((string)(this["ShtrihConnectSettings"]));
            }
            set {
                this["ShtrihConnectSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VikiPrintConnectSettings {
            get {
                return ((string)(this["VikiPrintConnectSettings"]));
            }
            set {
                this["VikiPrintConnectSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PrintDocumentOnOpenSession {
            get {
                return ((bool)(this["PrintDocumentOnOpenSession"]));
            }
            set {
                this["PrintDocumentOnOpenSession"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Cliche {
            get {
                return ((string)(this["Cliche"]));
            }
            set {
                this["Cliche"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PrinterName {
            get {
                return ((string)(this["PrinterName"]));
            }
            set {
                this["PrinterName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TaxVatByDepartment")]
        public global::Fiscal.Data.TaxNumber TaxNumber {
            get {
                return ((global::Fiscal.Data.TaxNumber)(this["TaxNumber"]));
            }
            set {
                this["TaxNumber"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public global::Fiscal.FfdVersion FfdVersion {
            get {
                return ((global::Fiscal.FfdVersion)(this["FfdVersion"]));
            }
            set {
                this["FfdVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Atol10ConnectSettings {
            get {
                return ((string)(this["Atol10ConnectSettings"]));
            }
            set {
                this["Atol10ConnectSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Print")]
        public global::Fiscal.PrintReceiptMode PrintReceiptMode {
            get {
                return ((global::Fiscal.PrintReceiptMode)(this["PrintReceiptMode"]));
            }
            set {
                this["PrintReceiptMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Fiscal.PrinterDriver PrinterDriver {
            get {
                return ((global::Fiscal.PrinterDriver)(this["PrinterDriver"]));
            }
            set {
                this["PrinterDriver"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Print")]
        public global::Fiscal.PrintBankReceiptMode PrintBankReceiptMode {
            get {
                return ((global::Fiscal.PrintBankReceiptMode)(this["PrintBankReceiptMode"]));
            }
            set {
                this["PrintBankReceiptMode"] = value;
            }
        }
    }
}
