namespace DraleRel.Properties {

    /// <summary>
    /// The program's settings, all per user; App.config holds the same defaults.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@".")]
        public string Server {
            get => ((string)(this["Server"]));
            set => this["Server"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"DraleRel")]
        public string Database {
            get => ((string)(this["Database"]));
            set => this["Database"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"False")]
        public bool WinAuth {
            get => ((bool)(this["WinAuth"]));
            set => this["WinAuth"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"sa")]
        public string Username {
            get => ((string)(this["Username"]));
            set => this["Username"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"")]
        public string Password {
            get => ((string)(this["Password"]));
            set => this["Password"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"1")]
        public string DepartmentNo {
            get => ((string)(this["DepartmentNo"]));
            set => this["DepartmentNo"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"")]
        public string MachineKey {
            get => ((string)(this["MachineKey"]));
            set => this["MachineKey"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"")]
        public string JwtToken {
            get => ((string)(this["JwtToken"]));
            set => this["JwtToken"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"")]
        public string Package {
            get => ((string)(this["Package"]));
            set => this["Package"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"[{""ScreenType"":1,""IsActive"":true,""ScreenLocation"":""0, 0"",""ScreenSize"":""0, 0"",""ScreenWindowState"":0,""DeviceIndex"":0}]")]
        public string ScreensLocation {
            get => ((string)(this["ScreensLocation"]));
            set => this["ScreensLocation"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"")]
        public string OrderlineRuleSettings {
            get => ((string)(this["OrderlineRuleSettings"]));
            set => this["OrderlineRuleSettings"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"True")]
        public bool OlSortingOrder {
            get => ((bool)(this["OlSortingOrder"]));
            set => this["OlSortingOrder"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"False")]
        public bool StartCollapsed {
            get => ((bool)(this["StartCollapsed"]));
            set => this["StartCollapsed"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"False")]
        public bool WithoutWaiterView {
            get => ((bool)(this["WithoutWaiterView"]));
            set => this["WithoutWaiterView"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"8")]
        public int RemoveOrdersWhenWithoutWaiterscreenTimerInSec {
            get => ((int)(this["RemoveOrdersWhenWithoutWaiterscreenTimerInSec"]));
            set => this["RemoveOrdersWhenWithoutWaiterscreenTimerInSec"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"False")]
        public bool EnableKitchenCompleteOrder {
            get => ((bool)(this["EnableKitchenCompleteOrder"]));
            set => this["EnableKitchenCompleteOrder"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"False")]
        public bool PucksEnabled {
            get => ((bool)(this["PucksEnabled"]));
            set => this["PucksEnabled"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"COM1")]
        public string PucksComPort {
            get => ((string)(this["PucksComPort"]));
            set => this["PucksComPort"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"False")]
        public bool CustomerSMSEnabled {
            get => ((bool)(this["CustomerSMSEnabled"]));
            set => this["CustomerSMSEnabled"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"")]
        public string CustomerSMSPassword {
            get => ((string)(this["CustomerSMSPassword"]));
            set => this["CustomerSMSPassword"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"False")]
        public bool ManualSMSSending {
            get => ((bool)(this["ManualSMSSending"]));
            set => this["ManualSMSSending"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"Din ordre {orderRef} er klar til henting.")]
        public string SMSMessageText {
            get => ((string)(this["SMSMessageText"]));
            set => this["SMSMessageText"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"http://localhost:8089/SMS.asmx")]
        public string SMSServiceUrl {
            get => ((string)(this["SMSServiceUrl"]));
            set => this["SMSServiceUrl"] = value;
        }
    }
}
