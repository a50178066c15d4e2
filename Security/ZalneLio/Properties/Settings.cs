namespace ZalneLio.Properties
{
    /// <summary>
    /// The part's settings, read from the host program's configuration (applicationSettings section
    /// ZalneLio.Properties.Settings) or these defaults, which point at the local stand-in server.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>The websocket relay of phone signing; the channel id follows.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ws://127.0.0.1:18080/ws/")]
        public string WS_URL_UNS
        {
            get { return ((string)(this["WS_URL_UNS"])); }
        }

        /// <summary>The relay's second address (WSEntity, way other than 1); the channel id follows.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ws://127.0.0.1:18080/ws/")]
        public string WS_URL_SEC
        {
            get { return ((string)(this["WS_URL_SEC"])); }
        }

        /// <summary>Seconds a relay exchange may take.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("120")]
        public int WS_IntervalS
        {
            get { return ((int)(this["WS_IntervalS"])); }
        }

        /// <summary>The address the QR code carries, with ?cid=..&amp;type=seal|cert appended: the phone app's entry.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080/ws/")]
        public string qrurl
        {
            get { return ((string)(this["qrurl"])); }
        }

        /// <summary>The remembered PIN (ZalneLioSet).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PinCode
        {
            get { return ((string)(this["PinCode"])); }
            set { this["PinCode"] = value; }
        }

        /// <summary>The certificate server's getCert address (PRIDEVIO_InterFace.GetUserCert).</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080/UTCDPC/mobile/getCert")]
        public string GetCertUrl
        {
            get { return ((string)(this["GetCertUrl"])); }
        }
    }
}
