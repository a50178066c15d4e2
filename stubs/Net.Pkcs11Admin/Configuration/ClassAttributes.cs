// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using System.Collections.Generic;

namespace Net.Pkcs11Admin.Configuration
{
    /// <summary>
    /// An ordered list of class attributes.
    /// </summary>
    public class ClassAttributes : List<ClassAttribute>
    {
    }
}
