// Stand-in for the CFCA CryptoKit control (Interop.CryptoKitLib.dll), written from its callers: the way
// its CSP reaches the key. The key is the stand-in PKCS#11 token (SoftHSM2), reached through Pkcs11Interop 5.3.0.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace CryptoKitLib
{
    /// <summary>
    /// The PKCS#11 module of the key: the path in env PKCS11_MODULE, default SoftHSM2's.
    /// The product loads the same module in this process (Net.Pkcs11Admin) and logs in there; the login
    /// holds for every session of the process. So the module is loaded once per path and never
    /// finalized here (C_Finalize would log the product out).
    /// </summary>
    internal static class Token
    {
        internal static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();

        private static readonly Dictionary<string, IPkcs11Library> _loaded = new Dictionary<string, IPkcs11Library>();

        internal static string ModulePath
        {
            get { return Environment.GetEnvironmentVariable("PKCS11_MODULE") ?? "/usr/lib/softhsm/libsofthsm2.so"; }
        }

        /// <summary>
        /// The slots that hold an initialized token (SoftHSM2 always shows one more, empty, slot).
        /// </summary>
        internal static List<ISlot> TokenSlots()
        {
            return SlotsWithToken().FindAll(slot => slot.GetTokenInfo().TokenFlags.TokenInitialized);
        }

        private static List<ISlot> SlotsWithToken()
        {
            string path = ModulePath;
            lock (_loaded)
            {
                IPkcs11Library library;
                if (!_loaded.TryGetValue(path, out library))
                {
                    // C_Initialize answering CKR_CRYPTOKI_ALREADY_INITIALIZED (the product was first) is accepted by Pkcs11Interop.
                    library = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, path, AppType.MultiThreaded);
                    _loaded[path] = library;
                }
                try
                {
                    return library.GetSlotList(SlotsType.WithTokenPresent);
                }
                catch (Pkcs11Exception ex) when (ex.RV == CKR.CKR_CRYPTOKI_NOT_INITIALIZED)
                {
                    // The product's last user of the module finalized it: initialize it again.
                    library = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, path, AppType.MultiThreaded);
                    _loaded[path] = library;
                    return library.GetSlotList(SlotsType.WithTokenPresent);
                }
            }
        }

        /// <summary>
        /// A read-write session on the first token whose user is logged in. A CSP would ask for the PIN
        /// here; the stand-in has no prompt, so the product must have logged in on the token before.
        /// </summary>
        internal static ISession OpenUserSession()
        {
            List<ISlot> slots = TokenSlots();
            if (slots.Count == 0)
                throw new CspException(0x8010000C, "SCARD_E_NO_SMARTCARD", "no key is inserted (no token in any slot of " + ModulePath + ")");
            foreach (ISlot slot in slots)
            {
                ISession session = slot.OpenSession(SessionType.ReadWrite);
                if (session.GetSessionInfo().State == CKS.CKS_RW_USER_FUNCTIONS)
                    return session;
                // Not logged in: closing this session loses no login.
                session.Dispose();
            }
            throw new CspException(0x8010006F, "SCARD_W_CARD_NOT_AUTHENTICATED", "no PIN was presented to the key (log in on the token first)");
        }

        /// <summary>
        /// Objects of a class with a CKA_ID.
        /// </summary>
        internal static List<IObjectHandle> Find(ISession session, CKO objectClass, byte[] id)
        {
            return session.FindAllObjects(new List<IObjectAttribute>
            {
                Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, objectClass),
                Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, id)
            });
        }
    }

    /// <summary>
    /// A CSP failure as the COM control reports it: an HRESULT and its description.
    /// </summary>
    internal class CspException : COMException
    {
        internal CspException(uint hresult, string name, string text, Exception inner = null)
            : base(string.Format("0x{0:X8} {1}: {2}", hresult, name, text), inner)
        {
            HResult = unchecked((int)hresult);
        }
    }
}
