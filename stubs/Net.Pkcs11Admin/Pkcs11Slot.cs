// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>
    /// One slot of a library, with one read-write session opened on first use.
    /// </summary>
    public class Pkcs11Slot : IDisposable
    {
        private readonly ISlot _slot;
        private ISession _session;

        internal Pkcs11Slot(ISlot slot)
        {
            _slot = slot;
            try
            {
                ReadTokenInfo();
            }
            catch (Pkcs11Exception)
            {
            }
        }

        /// <summary>Token info of the last ReadTokenInfo or Reload.</summary>
        public Pkcs11TokenInfo TokenInfo { get; private set; }

        /// <summary>Session info of the last Reload (null when no session is open).</summary>
        public Pkcs11SessionInfo SessionInfo { get; private set; }

        private ISession Session
        {
            get
            {
                if (_session == null)
                    _session = _slot.OpenSession(SessionType.ReadWrite);
                return _session;
            }
        }

        /// <summary>
        /// Reads the token info, or returns null when no token is present in the slot.
        /// </summary>
        public Pkcs11TokenInfo ReadTokenInfo()
        {
            if (!_slot.GetSlotInfo().SlotFlags.TokenPresent)
                TokenInfo = null;
            else
                TokenInfo = new Pkcs11TokenInfo(_slot.GetTokenInfo());
            return TokenInfo;
        }

        public void Reload(Pkcs11TokenInfo tokenInfo)
        {
            TokenInfo = tokenInfo;
            SessionInfo = (tokenInfo == null) ? null : new Pkcs11SessionInfo(Session.GetSessionInfo());
        }

        public CKR Login(CKU userType, string pin)
        {
            try
            {
                Session.Login(userType, pin);
                return CKR.CKR_OK;
            }
            catch (Pkcs11Exception ex)
            {
                return ex.RV;
            }
        }

        /// <summary>
        /// Logs out; a session that is not logged in is left as it is.
        /// </summary>
        public void Logout()
        {
            if (_session == null)
                return;
            try
            {
                _session.Logout();
            }
            catch (Pkcs11Exception ex)
            {
                if (ex.RV != CKR.CKR_USER_NOT_LOGGED_IN)
                    throw;
            }
        }

        public CKR ChangePin(string oldPin, string newPin)
        {
            try
            {
                Session.SetPin(oldPin, newPin);
                return CKR.CKR_OK;
            }
            catch (Pkcs11Exception ex)
            {
                return ex.RV;
            }
        }

        /// <summary>
        /// Sets the user PIN; the security officer must be logged in.
        /// </summary>
        public CKR InitPin(string pin)
        {
            try
            {
                Session.InitPin(pin);
                return CKR.CKR_OK;
            }
            catch (Pkcs11Exception ex)
            {
                return ex.RV;
            }
        }

        public List<Pkcs11DataObjectInfo> ReadDataObjects()
        {
            List<Pkcs11DataObjectInfo> list = new List<Pkcs11DataObjectInfo>();
            List<CKA> attrs = new List<CKA> { CKA.CKA_PRIVATE, CKA.CKA_LABEL, CKA.CKA_APPLICATION };
            foreach (IObjectHandle handle in FindObjects(CKO.CKO_DATA))
            {
                List<IObjectAttribute> values = Session.GetAttributeValue(handle, attrs);
                list.Add(new Pkcs11DataObjectInfo(handle, values[0].GetValueAsBool(), values[1].GetValueAsString(), values[2].GetValueAsString()));
            }
            return list;
        }

        public List<Pkcs11CertificateInfo> ReadCertificates()
        {
            List<Pkcs11CertificateInfo> list = new List<Pkcs11CertificateInfo>();
            List<CKA> attrs = new List<CKA> { CKA.CKA_LABEL, CKA.CKA_ID, CKA.CKA_VALUE };
            foreach (IObjectHandle handle in FindObjects(CKO.CKO_CERTIFICATE))
            {
                List<IObjectAttribute> values = Session.GetAttributeValue(handle, attrs);
                list.Add(new Pkcs11CertificateInfo(handle, values[0].GetValueAsString(), values[1].GetValueAsByteArray(), values[2].GetValueAsByteArray()));
            }
            return list;
        }

        /// <summary>
        /// Private and public keys, with their CKA_ID.
        /// </summary>
        public List<Pkcs11KeyInfo> ReadKeys()
        {
            List<Pkcs11KeyInfo> list = new List<Pkcs11KeyInfo>();
            List<CKA> attrs = new List<CKA> { CKA.CKA_ID };
            foreach (CKO keyClass in new[] { CKO.CKO_PRIVATE_KEY, CKO.CKO_PUBLIC_KEY })
            {
                foreach (IObjectHandle handle in FindObjects(keyClass))
                {
                    List<IObjectAttribute> values = Session.GetAttributeValue(handle, attrs);
                    list.Add(new Pkcs11KeyInfo(handle, values[0].GetValueAsByteArray()));
                }
            }
            return list;
        }

        /// <summary>
        /// Reads CKA_LABEL and the raw CKA_VALUE of a data object.
        /// </summary>
        public void ExportDataObject(Pkcs11DataObjectInfo dataObject, out string label, out byte[] value)
        {
            List<IObjectAttribute> values = Session.GetAttributeValue(dataObject.ObjectHandle, new List<CKA> { CKA.CKA_LABEL, CKA.CKA_VALUE });
            label = values[0].GetValueAsString();
            value = values[1].GetValueAsByteArray();
        }

        public CKR DeleteObject(Pkcs11ObjectInfo objectInfo)
        {
            try
            {
                Session.DestroyObject(objectInfo.ObjectHandle);
                return CKR.CKR_OK;
            }
            catch (Pkcs11Exception ex)
            {
                return ex.RV;
            }
        }

        /// <summary>
        /// Creates an object from the attributes; a PKCS#11 error is thrown as Pkcs11Exception.
        /// </summary>
        public bool CreateObject(List<IObjectAttribute> objectAttributes)
        {
            Session.CreateObject(objectAttributes);
            return true;
        }

        /// <summary>
        /// Closes the slot's session.
        /// </summary>
        public void Dispose()
        {
            if (_session == null)
                return;
            try
            {
                _session.Dispose();
            }
            catch (Pkcs11Exception)
            {
            }
            _session = null;
            SessionInfo = null;
        }

        private List<IObjectHandle> FindObjects(CKO objectClass)
        {
            List<IObjectAttribute> template = new List<IObjectAttribute>
            {
                Pkcs11Admin.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, objectClass)
            };
            return Session.FindAllObjects(template);
        }
    }
}
