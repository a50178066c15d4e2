// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>
    /// The application object; callers only read its configuration.
    /// </summary>
    public class Pkcs11Admin
    {
        private static readonly Pkcs11Admin _instance = new Pkcs11Admin();

        internal static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();

        private Pkcs11Admin()
        {
            Config = new Pkcs11AdminConfig();
        }

        public static Pkcs11Admin Instance
        {
            get { return _instance; }
        }

        public Pkcs11AdminConfig Config { get; private set; }
    }
}
