// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
namespace Net.Pkcs11Admin.Configuration
{
    /// <summary>
    /// The attributes of one object class.
    /// </summary>
    public class ClassAttributesDefinition
    {
        internal ClassAttributesDefinition(ClassAttributes commonAttributes)
        {
            CommonAttributes = commonAttributes;
        }

        public ClassAttributes CommonAttributes { get; private set; }
    }
}
