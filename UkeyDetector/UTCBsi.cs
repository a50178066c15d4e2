/*
 * Copies a logged-in token's serial number and PIN into the shared UtcEUkey state, and clears that
 * state when the key is removed.
 */
using Pridevio.Entities;

namespace TalreRex
{
    /// <summary>
    /// 登录的钥匙记入进程的钥匙状态 (UtcEUkey)，拔出时清除
    /// </summary>
    static class UTCBsi
    {
        public static void SaveKeyGlobalVars(UkeyDetector.UkeyDetector.TokenInfo token)
        {
            UtcEUkey.KeyId = token.TokenSerialNumber;
            UtcEUkey.KeyPin = token.Password;
        }

        public static void ClearKeyGlobalVars()
        {
            UtcEUkey.Clear();
        }
    }
}
