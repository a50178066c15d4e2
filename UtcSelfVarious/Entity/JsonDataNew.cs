namespace UtcSelfVarious.Entity
{
 public   class JsonData<T>
    {
        /// <summary>
        /// 返回状态(status)
        /// </summary>
        /// 0,成功
        /// 99,参数错误
        /// 1,签名验证错误
        /// 2,时效性校验失败
        /// 10,解密失败
        /// 11,解析体异常
        /// 12,单订单重复请求
        /// 400,系统错误
        public string Code { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        /// 成功、参数错误、制证失败
        public string Message { get; set; }

        /// <summary>
        /// 成功标识
        /// </summary>
        public string Success { get; set; }

        /// <summary>
        /// 数据体(data)
        /// </summary>
        public T Data { get; set; }
    }
}
