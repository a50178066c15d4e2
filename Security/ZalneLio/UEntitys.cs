/*
 * Message envelope carrying version, tsp, sender, receiver, type, an untyped body, and the scene
 * and src fields.
 */
namespace ZalneLio {
    class UEntitys {
        public string ver { get; set; }
        public string tsp { get; set; }
        public object body { get; set; }
        public string msgTo { get; set; }
        public string msgFrom { get; set; }
        public string msgType { get; set; }
        //..Web sign
        public string scene { get; set; }
        public string src { get; set; }
        /// <summary>
        /// Resets only the first six fields; scene and src keep their values, and body becomes an
        /// empty string rather than null.
        /// </summary>
        public void Clear() {
            ver = string.Empty;
            tsp = string.Empty;
            body = string.Empty;
            msgTo = string.Empty;
            msgFrom = string.Empty;
            msgType = string.Empty;
        }
    }
}
