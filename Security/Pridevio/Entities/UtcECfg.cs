namespace Pridevio.Entities
{
    /// <summary>
    /// Runtime configuration of the client.
    /// </summary>
    static class UtcECfg
    {
        /// <summary>
        /// The web server base address; empty until PRIDEVIORemote reads it from the INI.
        /// </summary>
        public static string HostName { get; set; }

        /// <summary>
        /// The client's install folder, as found in the registry by privedor.Service.
        /// </summary>
        public static string InstallPath { get; set; }

        /// <summary>
        /// Same value as UECfgs.ClientType ("TES20", "SGJB"... or empty).
        /// </summary>
        public static string ClientType
        {
            get { return UECfgs.ClientType; }
        }

        /// <summary>
        /// This library's version, matched against the versions listed in UESSV.INF.
        /// </summary>
        public static string Version
        {
            get { return typeof(UtcECfg).Assembly.GetName().Version.ToString(); }
        }
    }
}
