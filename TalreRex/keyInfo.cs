/*
 * Plain data holder describing one key: its state, ID, certificate DN, proID and driver. Each
 * value is exposed as a get/set property over a private field of the same name in different
 * capitalization, and the values are not checked.
 */
namespace TalreRex
{
    class keyInfo
    {
        private string KeyState;

        private string KeyID;

        private string CertDN;

        private string ProID;

        private string KeyDriver;

        public string keyState
        {
            get { return KeyState; }
            set { KeyState = value; }
        }

        public string keyID
        {
            get { return KeyID; }
            set { KeyID = value; }
        }

        public string certDN
        {
            get { return CertDN; }
            set { CertDN = value; }
        }

        public string proID
        {
            get { return ProID; }
            set { ProID = value; }
        }

        public string keyDriver
        {
            get { return KeyDriver; }
            set { KeyDriver = value; }
        }

    }
}
