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

        /// <summary>The certificate server's getCert address (PRIDEVIO_InterFace.GetUserCert).</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080/UTCDPC/mobile/getCert")]
        public string GetCertUrl
        {
            get { return ((string)(this["GetCertUrl"])); }
        }
    }
}
