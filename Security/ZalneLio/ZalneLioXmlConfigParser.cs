using System;
using System.Xml;
namespace ZalneLio
{
	/// <summary>
	/// Summary description for UTCXmlConfigPaser.
	/// </summary>
	
	public class SealClient
	{
		public String serverAddress,operationPath,folderPath,
			remoteX509CertificateName,x509CertificateName,fileName,
			testCasePath;
        public String yyyymm;
        public int minYear;
        public int maxYear;        
	}
	public class ZalneLioXmlConfigPaser
	{
		private String xmlFilePath;

		public ZalneLioXmlConfigPaser()
		{

            // The ZalneLioRoot environment variable names the folder holding the config file. When
            // it is unset or empty, a fixed default folder is used. A backslash is always appended
            // to a set value, so give it without a trailing one.
            String ZalneLioRoot = Environment.GetEnvironmentVariable("ZalneLioRoot");
            if (ZalneLioRoot == null || ZalneLioRoot.Length == 0)
                ZalneLioRoot = "o:\\utcxml\\";
            else
                ZalneLioRoot += "\\";
			xmlFilePath=ZalneLioRoot+"ZalneLioConfig.xml";
		}

		public ZalneLioXmlConfigPaser(String xmlFilePath)
		{
			this.xmlFilePath = xmlFilePath;
		}
		/// <summary>
		/// Reads the sealbaseprocess children by position: 2 operation path, 3 folder, 4 yyyymm, 5
		/// max year, 6 min year, 7 test case path. Reordering the XML or adding comment nodes
		/// shifts these. A missing node throws, and a non-numeric year throws FormatException.
		/// </summary>
		public SealClient pateService()
		{
			SealClient client=new SealClient();
			String serverAddress,localConfigRootPath,folderPath;
			String operaionPath,testCasePath;

            String yyyymm;
            int minYear;
            int maxYear;
			XmlDocument xmlDoc=new XmlDocument();
			xmlDoc.Load(xmlFilePath);
			serverAddress = xmlDoc.SelectSingleNode("/configuration/serveraddress").InnerText;
			localConfigRootPath=xmlDoc.SelectSingleNode("/configuration/localconfigrootpath").InnerText;
			
			XmlNode sealBaseProcess=xmlDoc.SelectSingleNode("/configuration/sealbaseprocess");
			operaionPath=sealBaseProcess.ChildNodes[2].InnerText;
			folderPath=sealBaseProcess.ChildNodes[3].InnerText;
            yyyymm=sealBaseProcess.ChildNodes[4].InnerText;
            maxYear = Int32.Parse(sealBaseProcess.ChildNodes[5].InnerText);
            minYear = Int32.Parse(sealBaseProcess.ChildNodes[6].InnerText);
			testCasePath=sealBaseProcess.ChildNodes[7].InnerText;

			client.serverAddress=serverAddress;
			client.operationPath=operaionPath;
			client.folderPath = folderPath;
			client.testCasePath =testCasePath;
            client.yyyymm = yyyymm;
            client.minYear = minYear;
            client.maxYear = maxYear;		
			
			return client;
		}

	}
}
