namespace TorbeRio
{
	/// <summary>
	/// Certificate context property IDs for CertGetCertificateContextProperty (wincrypt.h).
	/// </summary>
	internal enum CertPropId : uint
	{
		/// <summary>
		/// The property is a CRYPT_KEY_PROV_INFO naming the key's container and CSP.
		/// </summary>
		CERT_KEY_PROV_INFO_PROP_ID = 2
	}
}
