/*
 * Holds key-device state: per-instance key info, the process-wide USB device list and counter, and
 * a static PIN and key ID. It also provides a helper that checks string arguments for emptiness.
 */
using System.Collections.Generic;

namespace ZalneLio {
    class KeyCountAs {
        public int KeyNum { get; set; }
    }

    class UC_KeyInfo_Entify {
        public string KeyID { get; set; }
        public bool IsInsertKey { get; set; }
        public string KeyPin { get; set; }
        public Net.Pkcs11Admin.Pkcs11Slot slot { get; set; }

        /// <summary>
        /// Returns the instance to its not-inserted state and drops the slot reference.
        /// </summary>
        public void CleanAll() {
            KeyID = string.Empty;
            IsInsertKey = false;
            KeyPin = string.Empty;
            slot = null;
        }
    }

    static class UC_Key_Event {
        public static List<Utils.Entitys.PnDevice> usbdev { get; set; }
        public static int keyDealCount { get; set; }
    }

    /// <summary>
    /// Static storage shared across the process; CleanAll empties both values.
    /// </summary>
    static class StaticKey {
        public static string S_KeyPin { get; set; }
        public static string S_KeyID { get; set; }

        public static void CleanAll() {
            S_KeyPin = string.Empty;
            S_KeyID = string.Empty;
        }
    }

    class UVars {
        /// <summary>
        /// 判断变量是否为空
        /// </summary>
        /// <param name="pars">变量列表，数组</param>
        /// <returns>含有空变量，返回True</returns>
        public static bool CheckParmEmpty(params string[] pars) {
            // Stops at the first null or empty string and returns true. An empty argument list
            // returns false.
            for (int i = 0; i < pars.Length; i++) {
                if (string.IsNullOrEmpty(pars[i])) {
                    return true;
                }
            }

            return false;
        }

    }
}
