/*
 * Plain data holder describing the client PC: its OS platform, MAC address, user name, client
 * version and TalreRex version. Each lower-camel property reads and writes a private field of the
 * same name in Pascal case, with no validation or conversion.
 */
namespace TalreRex
{
    class pcInfo
    {
        private string OsPlatForm;
        private string MacAddress;
        private string UserName;
        private string ClientVersion;
        private string TalreRexVersion;

        public string osPlatForm
        {
            get { return OsPlatForm; }
            set { OsPlatForm = value; }
        }

        public string macAddress
        {
            get { return MacAddress; }
            set { MacAddress = value; }
        }

        public string userName
        {
            get { return UserName; }
            set { UserName = value; }
        }

        public string clientVersion
        {
            get { return ClientVersion; }
            set { ClientVersion = value; }
        }

        public string talreRexVersion
        {
            get { return TalreRexVersion; }
            set { TalreRexVersion = value; }
        }
    }
}
