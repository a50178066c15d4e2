// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using Net.Pkcs11Interop.Common;

namespace Net.Pkcs11Admin.Configuration
{
    /// <summary>
    /// The built-in configuration: only the data object class that callers read.
    /// </summary>
    public class Pkcs11AdminConfig
    {
        internal Pkcs11AdminConfig()
        {
            // Writers pair these by position with {"CKO_DATA","True",true,"False",label,app,"",value}:
            // the order is part of the contract.
            ClassAttributes common = new ClassAttributes();
            common.Add(new ClassAttribute((ulong)CKA.CKA_CLASS, "ULONG:" + (ulong)CKO.CKO_DATA));
            common.Add(new ClassAttribute((ulong)CKA.CKA_TOKEN, "BOOL:TRUE"));
            common.Add(new ClassAttribute((ulong)CKA.CKA_PRIVATE, "BOOL:TRUE"));
            common.Add(new ClassAttribute((ulong)CKA.CKA_MODIFIABLE, "BOOL:TRUE"));
            common.Add(new ClassAttribute((ulong)CKA.CKA_LABEL, "STRING:"));
            common.Add(new ClassAttribute((ulong)CKA.CKA_APPLICATION, "STRING:"));
            common.Add(new ClassAttribute((ulong)CKA.CKA_OBJECT_ID, "BYTES:"));
            common.Add(new ClassAttribute((ulong)CKA.CKA_VALUE, "BYTES:"));
            DataObjectAttributes = new ClassAttributesDefinition(common);
        }

        public ClassAttributesDefinition DataObjectAttributes { get; private set; }
    }
}
