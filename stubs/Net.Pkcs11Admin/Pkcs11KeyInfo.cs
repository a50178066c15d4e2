// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>
    /// A CKO_PRIVATE_KEY or CKO_PUBLIC_KEY object.
    /// </summary>
    public class Pkcs11KeyInfo : Pkcs11ObjectInfo
    {
        internal Pkcs11KeyInfo(IObjectHandle objectHandle, byte[] ckaId)
            : base(objectHandle)
        {
            CkaId = ckaId;
        }

        public byte[] CkaId { get; private set; }
    }
}
