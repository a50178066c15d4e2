namespace ZalneLio {
    /// <summary>
    /// 常量定义
    /// </summary>
    class UConsts {  //WebSocket  Event name 
        /// <summary>
        /// Event names raised for the WebSocket connection.
        /// </summary>
        internal const string WS_Connected = "Connected";//已链接服务器
        internal const string WS_Recived = "Recived";//已接受服务器消息
        internal const string WS_Closed = "Closed";//已关闭链接

        //WebSocket 链接类型
        internal const string WS_First = "First";//发送初始化值，获取SessionID
        internal const string WS_Last = "Last";//持续坚持连接
        internal const string WS_FirstOK = "FirstOK";//SessionID


        internal const string WS_CDigest = "TCDigest";//TCDigest

        internal const string WS_SignHash = "TSignHash";//略过电子文件申请流程，直接传Hash签名

    }
}
