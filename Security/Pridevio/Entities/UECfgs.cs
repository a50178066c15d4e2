using System;
using Pridevio.Utils;

namespace Pridevio.Entities
{
    /// <summary>
    /// Global client configuration, read from the vendor INI (UTCEKACI) on each use, so a changed
    /// INI takes effect without a restart.
    /// </summary>
    static class UECfgs
    {
        /// <summary>
        /// Named after the INI section [NSCfg].
        /// </summary>
        internal static class NSCfg
        {
            /// <summary>
            /// [NSCfg] ZOUS: comma-separated DN fragments; a certificate whose DN contains one is
            /// ours. Empty when not set.
            /// </summary>
            public static string ZOUS
            {
                get { return Ini("NSCfg", "ZOUS"); }
            }
        }

        /// <summary>
        /// [UTCHOST] hostName: base address of the vendor's web server, without a trailing "/".
        /// </summary>
        public static string HostUrl
        {
            get { return Ini("UTCHOST", "hostName"); }
        }

        /// <summary>
        /// The resource folder on that server, ending with "/" (UESSC.INF, UESSV.INF).
        /// </summary>
        public static string UtcresUrl
        {
            get { return HostUrl + "/utcres/"; }
        }

        /// <summary>
        /// The UESSC.INF configuration once loaded (Commons.GetUESCINF); null before.
        /// </summary>
        public static UESCINF UESCINF { get; set; }

        /// <summary>
        /// [PRIDEVIOAllEKey] cnt: how many key entries (1..cnt) the section lists; 0 when not set.
        /// </summary>
        public static int VPIDCnt
        {
            get
            {
                int cnt;
                return int.TryParse(Ini("PRIDEVIOAllEKey", "cnt"), out cnt) ? cnt : 0;
            }
        }

        /// <summary>
        /// [UECfgs] CertSelection: which CSP set makes a store certificate ours ("1".."4"); empty
        /// accepts none.
        /// </summary>
        public static string CertSelection
        {
            get { return Ini("UECfgs", "CertSelection"); }
        }

        /// <summary>
        /// "64" in a 64-bit process, else "32".
        /// </summary>
        public static string CBit
        {
            get { return Environment.Is64BitProcess ? "64" : "32"; }
        }

        /// <summary>
        /// [UECfgs] ClientType: the client edition ("TES20", "SGJB"...); empty for the standard
        /// client.
        /// </summary>
        public static string ClientType
        {
            get { return Ini("UECfgs", "ClientType"); }
        }

        /// <summary>
        /// [UECfgs] IsTrialVer: a trial build unless the INI says "false".
        /// </summary>
        public static bool IsTrialVer
        {
            get { return !"false".Equals(Ini("UECfgs", "IsTrialVer"), StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// [UECfgs] ProductVersion: the product version shown in 关于 ("1.2.3.4"); empty when not set.
        /// </summary>
        public static string ProductVersion
        {
            get { return Ini("UECfgs", "ProductVersion"); }
        }

        private static string Ini(string section, string key)
        {
            return (PRIDEVIOFn.ReadUtcekaciIniValue(section, key) ?? "").Trim();
        }
    }
}
