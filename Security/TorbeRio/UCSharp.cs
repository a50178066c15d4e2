/*
 * Declares an empty internal class with no members.
 */
using Net.Pkcs11Interop.HighLevelAPI;
using TorbeRio;

namespace TorbeRio
{
	internal class UCSharp
	{
	}

}
