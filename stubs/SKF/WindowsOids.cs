// Stand-in for what Windows' CryptoAPI knows of the SM2 object identifiers: Mono's Oid lookup has a fixed table, so
// X509Certificate2.SignatureAlgorithm throws "The OID value is invalid" for an SM2 certificate (signature algorithm
// 1.2.156.10197.1.501, SM3withSM2), where Windows answers. Register() adds the SM names to Mono's table; the hosts
// (the library's example, the tests) call it at their start.
using System.Collections.Generic;
using System.Reflection;

namespace SKF_.NET
{
    public static class WindowsOids
    {
        public static void Register()
        {
            System.Type lookup = typeof(System.Security.Cryptography.Oid).Assembly.GetType("Internal.Cryptography.OidLookup");
            if (lookup == null)
                return;   // not Mono
            var toName = lookup.GetField("s_oidToFriendlyName", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as Dictionary<string, string>;
            var toOid = lookup.GetField("s_friendlyNameToOid", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as Dictionary<string, string>;
            foreach (var oid in new Dictionary<string, string> { { "1.2.156.10197.1.501", "sm2sign-with-sm3" }, { "1.2.156.10197.1.301", "sm2p256v1" }, { "1.2.156.10197.1.401", "sm3" } })
            {
                lock (lookup)
                {
                    if (toName != null) toName[oid.Key] = oid.Value;
                    if (toOid != null) toOid[oid.Value] = oid.Key;
                }
            }
        }
    }
}
