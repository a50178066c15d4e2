namespace TorbeRio
{
	/// <summary>
	/// Empty: Service.CertRenewal.cs imports it with "using static" and uses none of its members.
	/// </summary>
	internal static class UTCERROR
	{
	}
}
