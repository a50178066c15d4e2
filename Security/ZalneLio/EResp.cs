/*
 * Generic envelope pairing an integer code and message with a data list.
 */
using System.Collections.Generic;

namespace ZalneLio {
    class EResp<T> {
        public int Code { get; set; }
        public string Message { get; set; }
        public List<T> Data { get; set; }
    }
}
