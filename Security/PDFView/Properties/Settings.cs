namespace PDFView.Properties
{
    /// <summary>
    /// The part's settings, read from the host program's configuration (PDFView.Properties.Settings) or these
    /// defaults, which point at the local stand-in server.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>The id of the key last seen (written, not saved).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string KeyIDNew
        {
            get { return ((string)(this["KeyIDNew"])); }
            set { this["KeyIDNew"] = value; }
        }

        /// <summary>The sign server (the "111" certificate server).</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080")]
        public string SignServerUrl
        {
            get { return ((string)(this["SignServerUrl"])); }
        }

        /// <summary>The sign server's user.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("test")]
        public string SignServerUserName
        {
            get { return ((string)(this["SignServerUserName"])); }
            set { this["SignServerUserName"] = value; }
        }
    }
}
