// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    public class Pkcs11SessionInfo
    {
        internal Pkcs11SessionInfo(ISessionInfo sessionInfo)
        {
            CKS state = sessionInfo.State;
            CanLogout = state == CKS.CKS_RO_USER_FUNCTIONS || state == CKS.CKS_RW_USER_FUNCTIONS || state == CKS.CKS_RW_SO_FUNCTIONS;
        }

        /// <summary>True when a user or the security officer is logged in.</summary>
        public bool CanLogout { get; private set; }
    }
}
