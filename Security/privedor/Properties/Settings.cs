namespace PriveDor.Properties
{
    /// <summary>
    /// Project settings. UTC3W is the update host without a port; UTChkUpdate appends
    /// ":8080/utcres/e/install.xml".
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance, so concurrent reads and writes through
        /// Default are serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// This is user-scoped, so a value saved for the current user overrides the loopback
        /// default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1")]
        public string UTC3W
        {
            get { return ((string)(this["UTC3W"])); }
            set { this["UTC3W"] = value; }
        }
    }
}
