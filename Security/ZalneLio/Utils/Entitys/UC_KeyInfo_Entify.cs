/*
 * Holds the state of one hardware key: its ID, whether it is inserted, its PIN and its PKCS#11
 * slot. CleanAll resets the strings to empty, the flag to false and the slot to null.
 */
using ZalneLio.Utils;
using Pridevio.Entities;
using Pridevio.Utils;
using Pridevio.Security;
using utcwbs;
using Newtonsoft.Json;
using Net.Pkcs11Admin;
using Pridevio.ViewForUI;
using ZalneLio.Cert;

namespace ZalneLio.Utils.Entitys
{
    class UC_KeyInfo_Entify
    {
        public string KeyID { get; set; }

        public bool IsInsertKey { get; set; }

        public string KeyPin { get; set; }

        public Pkcs11Slot slot { get; set; }

        public void CleanAll()
        {
            KeyID = string.Empty;
            IsInsertKey = false;
            KeyPin = string.Empty;
            slot = null;
        }
    }
}
