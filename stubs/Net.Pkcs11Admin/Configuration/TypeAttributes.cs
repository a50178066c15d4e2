using System.Collections.Generic;
using System.Reflection;

namespace Net.Pkcs11Admin.Configuration
{
	/// <summary>
	/// Dictionary keyed by ulong whose values are ClassAttributes; it adds no members of its own.
	/// </summary>
	public class TypeAttributes : Dictionary<ulong, ClassAttributes>
	{
	}
}
