/*
 * Reads one setting from the upgrader's .config file next to the running assembly, and turns a
 * server address into the address of its install.xml. ConfigStr reloads the file on every call, so
 * an edited file is seen without a restart.
 */
using System.Reflection;
using System.Xml;

namespace NordaRio
{
	/// <summary>
	/// 读取升级程序的配置（NordaRio.exe.config 中 applicationSettings/NordaRio.NordaRio 的 setting）
	/// </summary>
	internal static class ConfigXML
	{
		/// <summary>
		/// Setting names passed as the key to ConfigStr.
		/// </summary>
		internal const string RegistryName = "RegistryName";   //注册表中的软件名
		internal const string SoftName = "SoftName";           //升级文件中的软件名
		internal const string ServerURL = "ServerURL";         //升级服务器地址
		internal const string UpdateInterval = "UpdateInterval"; //检测更新的时间间隔（分钟）

		internal static string ConfigStr(string key)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, Load does not fetch external DTDs or entities.
			doc.XmlResolver = null;
			// For example, C:\app\NordaRio.exe becomes C:\app\NordaRio.exe.config; a missing file
			// makes Load throw.
			doc.Load(Assembly.GetExecutingAssembly().Location + ".config");
			XmlNode node = doc.SelectSingleNode("configuration/applicationSettings/NordaRio.NordaRio/setting[@name='" + key + "']/value");
			// A setting that is not present gives an empty string, never null.
			return node == null ? string.Empty : node.InnerText;
		}

		//服务器地址 -> 升级文件（install.xml）地址
		internal static string ConfigURL(string url)
		{
			return url.ToLower().EndsWith(".xml") ? url : url.TrimEnd('/') + "/res/c/pc/install.xml";
		}
	}
}
