// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>
    /// A CKO_CERTIFICATE object; CkaValue is the DER certificate.
    /// </summary>
    public class Pkcs11CertificateInfo : Pkcs11ObjectInfo
    {
        internal Pkcs11CertificateInfo(IObjectHandle objectHandle, string ckaLabel, byte[] ckaId, byte[] ckaValue)
            : base(objectHandle)
        {
            CkaLabel = ckaLabel;
            CkaId = ckaId;
            CkaValue = ckaValue;
        }

        public string CkaLabel { get; private set; }

        public byte[] CkaId { get; private set; }

        public byte[] CkaValue { get; private set; }
    }
}
