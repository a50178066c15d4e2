/*
 * Carries one outcome: a Code string, a user-facing Message and an untyped Result; the codeStr
 * methods in UTCENUM set only Code and Message.
 */
namespace TorbeRio
{
	internal class Return
	{
		public string Code { get; set; }

		public string Message { get; set; }

		public object Result { get; set; }
	}
}
