// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
namespace Net.Pkcs11Admin.Configuration
{
    /// <summary>
    /// One attribute of an object class and the default it gets when an object is created.
    /// </summary>
    public class ClassAttribute
    {
        internal ClassAttribute(ulong value, string createDefaultValue)
        {
            Value = value;
            CreateDefaultValue = createDefaultValue;
        }

        /// <summary>The attribute type (CKA_*).</summary>
        public ulong Value { get; private set; }

        /// <summary>"ULONG:n", "BOOL:TRUE|FALSE", "STRING:text", "BYTES:hex" or null (no value).</summary>
        public string CreateDefaultValue { get; private set; }
    }
}
