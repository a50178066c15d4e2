// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>
    /// A CKO_DATA object. Strings are kept as read (a label may end in NUL).
    /// </summary>
    public class Pkcs11DataObjectInfo : Pkcs11ObjectInfo
    {
        internal Pkcs11DataObjectInfo(IObjectHandle objectHandle, bool ckaPrivate, string ckaLabel, string ckaApplication)
            : base(objectHandle)
        {
            CkaPrivate = ckaPrivate;
            CkaLabel = ckaLabel;
            CkaApplication = ckaApplication;
        }

        public bool CkaPrivate { get; private set; }

        public string CkaLabel { get; private set; }

        public string CkaApplication { get; private set; }
    }
}
