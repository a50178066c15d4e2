/*
 * Locates an XML configuration file and reads its server path, key and service settings into a
 * ServerConfig object. The parameterless constructor builds the file path from the ZalneLioRoot
 * environment variable, and the other constructor takes a path directly. pateServerConfig then
 * loads the file again on each call and copies the inner text of the named elements. UTCService
 * lists ten operations for each of two algorithms; their names match the ten service fields of
 * ServerConfig.
 */
using System;
using System.Xml;


/// <summary>
/// ZalneLio 的摘要说明。
/// </summary>
namespace ZalneLio
{
	public enum UTCService
	{
		ECDSAKeyPairGenService,
		ECDSASignDataService,
		ECDSAVerifyDataService,
		ECDSAEncryptDataService,
		ECDSADecryptDataService,
		ECDSASignFileService,
		ECDSAVerifyFileService,
		ECDSAEncryptFileService,
		ECDSADecryptFileService,
		ECDSAParseCertificateService,
		RSAKeyPairGenService,
		RSASignDataService,
		RSAVerifyDataService,
		RSAEncryptDataService,
		RSADecryptDataService,
		RSASignFileService,
		RSAVerifyFileService,
		RSAEncryptFileService,
		RSADecryptFileService,
		RSAParseCertificateService,
	}


	/// <summary>
	/// Filled by ZalneLioConfig.pateServerConfig. Each field is the inner text of one element under
	/// /configuration/ServerConfig.
	/// </summary>
	public class ServerConfig
	{
		public String ServerAddress;
		public String OperationPath;
		public String FolderPath;
		public String SignerDN;
		public String SignerX509Certificate;
		public String EnvelopeDN;
		public String EnvelopeX509Certificate;
		public String KeyPairGenService;
		public String SignDataService;
		public String VerifyDataService;
		public String EncryptDataService;
		public String DecryptDataService;
		public String SignFileService;
		public String VerifyFileService;
		public String EncryptFileService;
		public String DecryptFileService;
		public String ParseCertificateService;

	}


	/// <summary>
	/// Summary description for XmlConfigPaser.
	/// </summary>

	public class ZalneLioConfig
	{
		private String xmlFilePath;

		public ZalneLioConfig()
		{
            // Same root lookup as ZalneLioXmlConfigPaser, so by default both read the same
            // ZalneLioConfig.xml.
            String ZalneLioRoot = Environment.GetEnvironmentVariable("ZalneLioRoot");
            // Setting ZalneLioRoot to D:\cfg gives D:\cfg\ZalneLioConfig.xml, while an unset or
            // empty variable falls back to the fixed default folder.
            if (ZalneLioRoot == null || ZalneLioRoot.Length == 0)
                ZalneLioRoot = "o:\\utcxml\\";
            else
                ZalneLioRoot += "\\";
            xmlFilePath = ZalneLioRoot + "ZalneLioConfig.xml";
		}

		/// <summary>
		/// Skips the environment lookup; the path is used as given and is not checked until
		/// pateServerConfig loads it.
		/// </summary>
		public ZalneLioConfig(String xmlFilePath)
		{
			this.xmlFilePath = xmlFilePath;
		}
		/// <summary>
		/// Elements are found by name, unlike the positional reads in ZalneLioXmlConfigPaser, so
		/// their order in the file does not matter. Every element is required: a missing one makes
		/// SelectSingleNode return null, and the InnerText access then throws. Errors from loading
		/// the file also reach the caller.
		/// </summary>
		public ServerConfig pateServerConfig()
		{
			ServerConfig serverConfig = new ServerConfig();
			XmlDocument xmlDoc=new XmlDocument();
			xmlDoc.Load(xmlFilePath);

			// If /configuration/ServerConfig or its ServerPath child is absent, the node is null
			// and the next access throws NullReferenceException.
			XmlNode serverConfigNode=xmlDoc.SelectSingleNode("/configuration/ServerConfig");
			XmlNode serverProcess=serverConfigNode.SelectSingleNode("ServerPath");
			serverConfig.ServerAddress = serverProcess.SelectSingleNode("ServerAddress").InnerText;
			serverConfig.OperationPath = serverProcess.SelectSingleNode("OperationPath").InnerText;
			serverConfig.FolderPath = serverProcess.SelectSingleNode("FolderPath").InnerText;

			// Looked up by absolute path instead of from serverConfigNode, which reaches the same
			// node.
			XmlNode uKeyConfig=xmlDoc.SelectSingleNode("/configuration/ServerConfig/UKeyConfig");
			serverConfig.SignerDN=uKeyConfig.SelectSingleNode("SignerDN").InnerText;
			serverConfig.SignerX509Certificate=uKeyConfig.SelectSingleNode("SignerX509Certificate").InnerText;
			serverConfig.EnvelopeDN=uKeyConfig.SelectSingleNode("EnvelopeDN").InnerText;
			serverConfig.EnvelopeX509Certificate=uKeyConfig.SelectSingleNode("EnvelopeX509Certificate").InnerText;	
            
			// Each of the ten service entries is read by element name under
			// /configuration/ServerConfig/ServerService. The values are kept as text and are not
			// checked or converted.
			serverConfig.KeyPairGenService =xmlDoc.SelectSingleNode("/configuration/ServerConfig/ServerService/KeyPairGen").InnerText;
			serverConfig.SignDataService=xmlDoc.SelectSingleNode("/configuration/ServerConfig/ServerService/SignData").InnerText;
			serverConfig.VerifyDataService=xmlDoc.SelectSingleNode("/configuration/ServerConfig/ServerService/VerifyData").InnerText;
			serverConfig.EncryptDataService=xmlDoc.SelectSingleNode("/configuration/ServerConfig/ServerService/EncryptData").InnerText;
			serverConfig.DecryptDataService=xmlDoc.SelectSingleNode("/configuration/ServerConfig/ServerService/DecryptData").InnerText;
			serverConfig.SignFileService=xmlDoc.SelectSingleNode("/configuration/ServerConfig/ServerService/SignFile").InnerText;
			serverConfig.VerifyFileService=xmlDoc.SelectSingleNode("/configuration/ServerConfig/ServerService/VerifyFile").InnerText;
			serverConfig.EncryptFileService=xmlDoc.SelectSingleNode("/configuration/ServerConfig/ServerService/EncryptFile").InnerText;
			serverConfig.DecryptFileService=xmlDoc.SelectSingleNode("/configuration/ServerConfig/ServerService/DecryptFile").InnerText;
			serverConfig.ParseCertificateService=xmlDoc.SelectSingleNode("/configuration/ServerConfig/ServerService/ParseCertificate").InnerText;


			return serverConfig;
		}

    }


}
