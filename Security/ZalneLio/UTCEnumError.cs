namespace ZalneLio
{
    public enum Method
    {
        OperationPath,
        MAIN_DLL,
        INTERFACE_METHODLL,
        INERFACE_CLASS,
        METHOD
    }
    /// <summary>
    /// The member names are the code texts themselves. UTCENUM.DES returns the name, and codeStr
    /// compares incoming codes against it, so renaming a member changes the code.
    /// </summary>
    public enum CODECLA
    {
        E0x05000000, /*  异常信息 */
        E0x05000001, /*  缺少参数或参数格式错误 */
        E0x05000002,/*  找不到签章框 */
        E0x05000003, /*  找不到证书 */
        E0x05000004, /*  未加盖电子签章 */
        E0x05000005, /*  服务器文件摘要不正确 */
        E0x05000006, /*  存在无效的签署 */
        E0x05000007, /*  文件不是PDF */
        E0x05000008, /*  不是最新签章 */
        E0x05000009, /*  找不到关键字  */
        E0x05000010, /*  找不到签署文件 */
        E0x05000011, /*  找不到证书文件 */
        E0x05000012, /*  找不到签章数据文件 */
        E0x05000013, /*  UID错误 */
        E0x05000014,  /*  PDF可能损坏  */    
        E0x05000015  ,/* 签署失败*/
        E0x05001001, /* PDF解析错误*/
        E0x05002001, /* rss请求错误*/
        E0x05002002,   /* rss请求未响应*/
        E0x05002003,   /* rss返回失败*/
        E0x05000016, E0x05100000, E0x05100001, E0x05100002, E0x05100003, E0x05100004, E0x05100006, E0x05100020, E0x05600000

	};

}
