namespace PriveDor.Properties
{
    /// <summary>
    /// Project settings. UTC3W is the update host without a port; UTChkUpdate appends
    /// ":8080/utcres/e/install.xml". The *SoPin settings are the keys' SO PINs that a PIN reset uses.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1")]
        public string UTC3W
        {
            get { return ((string)(this["UTC3W"])); }
            set { this["UTC3W"] = value; }
        }

        /// <summary>The SO PIN that resetting the user PIN logs in with on a ngp11v211.dll (096E_0401) key.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("rockey")]
        public string Ngp11v211SoPin
        {
            get { return ((string)(this["Ngp11v211SoPin"])); }
            set { this["Ngp11v211SoPin"] = value; }
        }

        /// <summary>The SO PIN that resetting the user PIN logs in with on a gm3000_pkcs11.dll (055C_E618) key.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("admin")]
        public string Gm3000SoPin
        {
            get { return ((string)(this["Gm3000SoPin"])); }
            set { this["Gm3000SoPin"] = value; }
        }

        /// <summary>The SO PIN that resetting the user PIN logs in with on a CFCA_UKEY_P11.dll (287F_0084) key.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12345678")]
        public string CfcaUkeySoPin
        {
            get { return ((string)(this["CfcaUkeySoPin"])); }
            set { this["CfcaUkeySoPin"] = value; }
        }

        /// <summary>The SO PIN that resetting the user PIN logs in with on a GM3000NJYT_P11.dll (055C_3430) key.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SO_PIN_PLACEHOLDER")]
        public string Gm3000NjytSoPin
        {
            get { return ((string)(this["Gm3000NjytSoPin"])); }
            set { this["Gm3000NjytSoPin"] = value; }
        }
    }
}
