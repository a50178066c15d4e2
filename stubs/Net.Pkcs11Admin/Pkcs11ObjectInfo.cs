// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>
    /// An object found on the token.
    /// </summary>
    public abstract class Pkcs11ObjectInfo
    {
        internal Pkcs11ObjectInfo(IObjectHandle objectHandle)
        {
            ObjectHandle = objectHandle;
        }

        internal IObjectHandle ObjectHandle { get; private set; }
    }
}
