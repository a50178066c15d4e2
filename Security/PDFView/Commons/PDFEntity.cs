/*
 * Holds the signer's state as static fields shared by the viewer's forms: KeyServerForm and
 * PinForm write the PIN, and PinForm writes the certificate and its algorithm.
 */
using System.Security.Cryptography.X509Certificates;

namespace PDFView.Commons
{
    /// <summary>The signer's state for the viewer: seal image, certificate and PIN.</summary>
    public static class PDFEntity
    {
        public static string picBase64 = string.Empty;
        public static string CertAlg = string.Empty;
        public static string UKeyPin = string.Empty;
        public static bool hasPic;
        public static bool RemeKeyPin;
        public static X509Certificate2 cert;

        /// <summary>
        /// Resets everything except RemeKeyPin, so the remember-PIN choice survives a reset.
        /// </summary>
        public static void clear()
        {
            picBase64 = string.Empty;
            CertAlg = string.Empty;
            UKeyPin = string.Empty;
            hasPic = false;
            cert = null;
        }
    }
}
