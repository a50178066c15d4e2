namespace TorbeRio
{
	/// <summary>
	/// Empty: Service.2.cs imports it with "using static" and uses none of its members.
	/// </summary>
	internal static class UTCERROR
	{
	}
}
