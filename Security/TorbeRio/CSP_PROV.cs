namespace TorbeRio
{
	/// <summary>
	/// dwParam values for CryptSetProvParam (wincrypt.h).
	/// </summary>
	internal enum CSP_PROV : uint
	{
		/// <summary>
		/// Sets the key-exchange PIN; the data is the PIN as a null-terminated ANSI string.
		/// </summary>
		PP_KEYEXCHANGE_PIN = 32
	}
}
