/*
 * Holds static strings: a key value, two relative service paths and CSP provider names, each taken
 * from the matching PriveDor.PriveDor.Default setting. Being static field initializers, they run
 * once, in textual order, the first time the type is touched, so settings changed after that are
 * not seen here.
 */
using System;

namespace TorbeRio
{
	/// <summary>
	/// Static holder for service paths and CSP names. The CSP strings are copied from
	/// PriveDor.PriveDor.Default when this type is first used.
	/// </summary>
	internal struct UTCKEYTAG
	{
		internal static string utckey = "REPLACE_WITH_24_CHAR_KEY";

		/// <summary>
		/// Marked Obsolete, so any reference compiles with a warning.
		/// </summary>
		[Obsolete]
		internal static string authUrl = "/utcbpc/project/platformcontainsproject";

		internal static string addStatisUrl = "/utcbpc/statis/addStatisDetail";

		/// <summary>
		/// If reading the settings throws here, the type fails to initialize, and every later use
		/// of UTCKEYTAG throws TypeInitializationException.
		/// </summary>
		internal static string feitianCsp = PriveDor.PriveDor.Default.CSP_1_FT3000;

		internal static string YTCsp = PriveDor.PriveDor.Default.CSP_2_YTFT;

		internal static string longmaiCsp = PriveDor.PriveDor.Default.CSP_3_LMStd3000;

		internal static string longmaicfcaCsp = PriveDor.PriveDor.Default.CSP_4_LMCFCA3000;

		internal static string longmaiYTCsp = PriveDor.PriveDor.Default.CSP_5_YTGM3000;

		internal static string FTYTCsp = PriveDor.PriveDor.Default.CSP_C_YTFT;

		internal static string cfcaCsp = PriveDor.PriveDor.Default.CSP_6_CFCAStd;

		internal static string hzyhCsp = PriveDor.PriveDor.Default.CSP_7_HZYH;

		internal static string jinkeCsp = PriveDor.PriveDor.Default.CSP_8_JKSGCC;

		internal static string csptool = PriveDor.PriveDor.Default.CSP_9_UL40;

		internal static string ulancfca = PriveDor.PriveDor.Default.CSP_A_UL50;

		internal static string UltraSec = PriveDor.PriveDor.Default.UltraSec;

		internal static string microsoftCsp = PriveDor.PriveDor.Default.CSP_B_MicrosoftEnhance;
	}
}
