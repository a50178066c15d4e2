using Pridevio.Entities;

namespace Pridevio.Ins.Utils
{
    /// <summary>
    /// Small checks on algorithms and the login state.
    /// </summary>
    internal static class ValidationUtil
    {
        /// <summary>
        /// SM3withSM2 signature algorithm (GM/T 0006).
        /// </summary>
        private const string SM2AlgOid = "1.2.156.10197.1.501";

        /// <summary>
        /// True when certAlg, a certificate's signature algorithm OID, is SM3withSM2. Null gives false.
        /// </summary>
        internal static bool AreSM2Alg(string certAlg)
        {
            return SM2AlgOid.Equals(certAlg);
        }

        /// <summary>
        /// True only when keyPin is the PIN that last passed a key login (UtcEUkey.VerifyedPin,
        /// set by UTCKey.ChecKeyPin). An empty PIN, or no verified PIN yet, gives false, so the
        /// caller goes on to check the PIN against the key.
        /// </summary>
        internal static bool CheckVerifyedPin(string keyPin)
        {
            return !string.IsNullOrEmpty(keyPin) && keyPin == UtcEUkey.VerifyedPin;
        }
    }
}
