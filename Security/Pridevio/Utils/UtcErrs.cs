/*
 * Defines the user-facing error catalogue for key, certificate and seal operations, and maps
 * PKCS#11 login return codes to messages. ErrCode members carry their display text in Description
 * attributes, where a CR-LF line break separates the problem from the suggested action. Format
 * strings hold the messages that need a number filled in. GetLoginError has two overloads that
 * check the same four CKR values in the same order and differ mainly in how an incorrect PIN is
 * turned into text through UTCENUM.codeStr.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TorbeRio;

namespace Pridevio.Entities
{
    /// <summary>
    /// Contains only static members and a nested enum, so it is used without creating instances.
    /// </summary>
    class UtcErrs
    {
        /// <summary>
        /// Static shared string-to-string map that starts empty; nothing in this class adds
        /// entries.
        /// </summary>
        static internal Dictionary<string, string> ErrMsgDict = new Dictionary<string, string>();
        /// <summary>
        /// Members take default sequential int values that are unrelated to the digits in their
        /// names: E03400000 is 0, E03300000 is 4, E0x03000000 is 12, E0x03000001 is 13 and
        /// E03200070 is 79. Inserting or reordering members shifts every later value, which matters
        /// wherever the int is stored or compared.
        /// </summary>
        public enum ErrCode
        {
            #region 03007000至03007999：通用接口API错误代码
            /// <summary>
            /// 异常错误
            /// </summary>
            [Description("异常错误")]
            E03400000,
            /// <summary>
            /// 初始化端口失败
            /// </summary>
            [Description("初始化端口失败")]
            E03400001,
            /// <summary>
            /// 认证失败
            /// </summary>
            [Description("认证失败")]
            E03400002,
            /// <summary>
            /// 读卡失败
            /// </summary>
            [Description("读卡失败")]
            E03400003,
            #endregion

            #region 03008000至03008999：通用API错误代码
            /// <summary>
            /// 绑定读取失败
            /// </summary>
            [Description("异常")]
            E03300000,
            /// <summary>
            /// 没有读取到电子钥匙
            /// </summary>
            [Description("没有读取到钥匙相关信息\r\n请稍等后重试，如果问题仍未解决，请检查钥匙是否插入或重新拔插钥匙后重试")]
            E03300001,
            /// <summary>
            /// 电子钥匙读取失败
            /// </summary>
            [Description("电子钥匙读取失败\r\n请拔出钥匙，重新插入后再试一次")]
            E03300002,
            /// <summary>
            /// 未获取到证书,请确认钥匙是否插入电子钥匙，如果正确插入需要确认钥匙内是否有证书或证书已过期"
            /// </summary>
            [Description("未获取到证书,请确认钥匙是否插入电子钥匙，如果正确插入需要确认钥匙内是否有证书或证书已过期")]
            E03300003,
            /// <summary>
            /// 获取到证书发生异常,请检查一下电子钥匙驱动是否安装
            /// </summary>
            [Description("获取到证书发生异常,请检查一下电子钥匙驱动是否安装")]
            E03300004,
            /// <summary>
            /// 尚未加载完毕，请重试
            /// </summary>
            [Description("尚未加载完毕，请重试")]
            E03300005,
            /// <summary>
            /// 代码为E03300006 您的电子钥匙不为空
            /// </summary>
            [Description("您的电子钥匙不为空")]
            E03300006,
            /// <summary>
            /// 您的电子印章标识异常，请联系管理员查看
            /// </summary>
            [Description("您的电子印章标识异常，请联系管理员查看")]
            E03300007,
            #endregion

            #region 03003000至03003999：驱动接口返回字符错误代码
            /// <summary>
            /// This member's description is only the code text itself, so showing the Description
            /// displays the code instead of a sentence.
            /// </summary>
            [Description("0x03000000")]
            E0x03000000,
            //输入参数缺失或格式错误
            [Description("缺少参数或参数格式错误\r\n请确认输入数据是否正确")]
            E0x03000001,
            //不能查找到对应设备
            [Description("查找不到任何数据\r\n请联系联系服务QQ100000000确认钥匙是否有签章数据")]
            E0x03000002,
            //写入设备操作错误
            [Description("数据没有写入到电子钥匙\r\n请尝试重新写入")]
            E0x03000003,
            //证书已经过期
            [Description("证书过期\r\n请联系服务QQ100000000咨询证书续期")]
            E0x03000004,
            //修改pin码失败
            [Description("PIN码修改失败\r\n请确保原PIN码正确并且可以登录")]
            E0x03000005,
            //新型号钥匙不能使用此P11库
            [Description("没有读取到钥匙相关信息\r\n请检查钥匙是否插入或重新拔插钥匙后重试")]
            E0x03000006,
            //签章写入失败
            [Description("获取签章数据失败了\r\n请重启辅助控件并重新拔插电子钥匙")]
            E0x03000007,
            //Pin错误，用完次数返回CKR_PIN_LOCKED
            [Description("钥匙密码错误\r\n请确认钥匙PIN码后重试")]
            E0x03000008,
            //没有加载到设备
            [Description("未检测到电子钥匙\r\n请检查电子钥匙驱动或者示例辅助控件是否安装或者损坏")]
            E0x03000009,
            //签章数据读取失败
            [Description("获取签章数据失败\r\n请点击“更多帮助”查找解决方法")]
            E0x03000010,
            //无法找到PKCS11 pkcs11_applicaiton_login ret Unknow Error
            [Description("电子钥匙登录失败\r\n请拔插电子钥匙并重新尝试")]
            E0x03000011,
            //是证书不存在
            [Description("证书不存在或者证书没有准备好\r\n请重新尝试，如果仍然无法获取，请拔插电子钥匙再次尝试，请联系服务QQ100000000解决")]
            E0x03000012,
            //签章数据已经过期无法使用了
            [Description("签章数据超过使用期限\r\n请联系服务QQ100000000咨询相关续期操作")]
            E0x03000013,
            //删除签章数据失败
            [Description("删除签章数据失败\r\n请点击“更多帮助”查找解决方法")]
            E0x03000014,
            //钥匙内存不足
            [Description("钥匙内存不足\r\n请尝试较小的数据或者联系服务QQ100000000协助清理不需要的数据")]
            E0x03000015,
            //其他未知的错误
            [Description("出现了一个未知异常\r\n请联系服务QQ100000000进行处理")]
            E0x03000016,
            //控件下载和更新基础数据
            [Description("操作失败了\r\n请检查网络")]
            E0x03000017,
            //删除印章数据时候失败
            [Description("删除章数据失败\r\n请点击“更多帮助”查找解决方法")]
            E0x03000018,
            //删除印章数据时候失败
            [Description("删除证数据失败\r\n请点击“更多帮助”查找解决方法")]
            E0x03000019,
            //应用项目编号
            [Description("该钥匙所属平台不存在\r\n请更换电子钥匙，或者联系服务QQ100000000进行处理")]
            E0x03000020,
            //获取不到项目编号??
            [Description("无法使用的电子钥匙\r\n请确认电子钥匙来源是否正确")]
            E0x03000021,
            //获取钥匙数据出错
            [Description("钥匙被锁定\r\n请联系示例客服服务QQ100000000进行解锁")]
            E0x03000022,
            //获取钥匙数据出错
            [Description("签章数据解析失败\r\n请确认是否有管理员权限，或者更换一台电脑进行尝试")]
            E0x03000023,
            //钥匙中有效签章数据为空
            [Description("钥匙没有有效的签章数据\r\n请更换其他钥匙或者联系服务QQ100000000")]
            E0x03000024,
            //指定平台没有云签章服务
            [Description("指定的项目没有有效的签章数据，不能在该平台使用\r\n请联系服务QQ100000000进行处理")]
            E0x03000025,
            //获取钥匙数据纪出错
            [Description("获取钥匙数据出现异常\r\n电子钥匙驱动可能出现问题，请重新拔插电子钥匙重新确认")]
            E0x03000026,
            //登录失败没有返回具体的错误信息
            [Description("电子钥匙登录异常\r\n无法获取到具体的错误信息，请联系服务QQ100000000进行处理")]
            E0x03000027,
            //更新签章数据失败
            [Description("更新签章属性配置数据失败\r\n需要检查日志")]
            E0x03000028,
            //签章数据已经存在
            [Description("对应的签章数据已经存在\r\n无法重复操作")]
            E0x03000029,
            //要写入的签章数据不合格
            [Description("要写入的签章数据不符合标准\r\n签章数据异常，请检查后重新操作")]
            E0x03000030,
            //获取加载完的钥匙数据失败
            [Description("登录出现异常无法获取钥匙信息\r\n需要拔插钥匙重新尝试")]
            E0x03000031,
            //获取钥匙信息登录失败重新登录
            [Description("钥匙信息获取不完整\r\n请拔插钥匙后重新尝试")]
            E0x03000032,
            //钥匙硬件信息未获取到
            [Description("钥匙硬件信息为空,无法获取到钥匙容器\r\n请联系管理员并检查钥匙驱动")]
            E0x03000033,
            //钥匙信息为空
            [Description("钥匙信息未获取到\r\n请拔插电子钥匙或重新安装驱动并重试")]
            E0x03000034,
            //获取容器列表失败(钥匙缺少容器或损坏)
            [Description("钥匙信息为空\r\n电子钥匙当前不可用，请检查驱动")]
            E0x03000035,
            //容器中数据为空，没有查看到钥匙证书等信息
            [Description("容器中数据为空，没有查看到钥匙证书等信息\r\n请检查电子钥匙驱动是否安装成功")]
            E0x03000036,
            //DN为空
            [Description("没有获取到证书信息\r\n请确认钥匙中是否有证书")]
            E0x03000037,
            //没有找到属性配置数据
            [Description("找不到属性配置数据\r\n请新增")]
            E0x03000038,
            //没有找到属性配置数据
            [Description("配置属性的数据不正确\r\n确认是否有此数据")]
            E0x03000039,
            //获取云服务信息时候TSM信息失败
            [Description("签章数据结构不正确无法解析\r\n需要查看日志")]
            E0x03000040,
            //设置算法
            [Description("操作证书的时候，设置算法失败\r\n请检查电子钥匙驱动或者重新安装客户端")]
            E0x03000041,
            //设置csp
            [Description("没有读取到钥匙，CSP设置失败\r\n请检查电子钥匙驱动或者重新安装客户端")]
            E0x03000042,
            //读取证书
            [Description("导入证书失败\r\n请检查电子钥匙驱动或者重新安装客户端")]
            E0x03000043,
            //写入印章需要印章数据是json数组
            [Description("印章数据需要是json数组格式\r\n请检查参数是否正确")]
            E0x03000044,
            //导入印章格式不正确
            [Description("导入印章数据不完整\r\n请联系管理员")]
            E0x03000045,
            //签名权限
            [Description("没有权限生成密钥对\r\n请联系管理员")]
            E0x03000046,
            //证书链不完整
            [Description("证书链不完整\r\n请联系管理员，确认证书是否正常")]
            E0x03000047,
            //获取证书容器为空
            [Description("证书容器获取失败\r\n请联系管理员")]
            E0x03000048,
            //证书库访问失败
            [Description("证书库访问失败\r\n请联系管理员并检查电子钥匙驱动是否正常")]
            E0x03000049,
            //该钥匙不适用于当前平台
            [Description("该钥匙不适用于当前平台\r\n请联系管理员进行写入正确的签章数据后可正常使用")]
            E0x03000050,
            //生成p10失败
            [Description("P10生成失败\r\n请检查电子钥匙驱动是否异常")]
            E0x03000051,
            //容器生成失败
            [Description("容器生成失败\r\n请联系管理员协助检查钥匙是否出现问题")]
            E0x03000052,
            //此证书已经存在
            [Description("此证书已经存在钥匙中\r\n请更换DN")]
            E0x03000053,
            //pin码长度异常
            [Description("PIN码太长或者太短\r\n请重新输入")]
            E0x03000054,
            //云端连接异常
            [Description("信息检查失败\r\n请检查网络")]
            E0x03000055,
            //请求配置选项异常
            [Description("配置选项异常\r\n请重新安装示例客户端")]
            E0x03000056,
            //时间格式不正确
            [Description("时间格式不正确\r\n时间戳固定为秒，请检查")]
            E0x03000057,
            //截止时间小于开始时间
            [Description("签章数据有效期不正确\r\n请拔插电子钥匙后重新尝试")]
            E0x03000058,
            //选择的证书类型有问题
            [Description("导入证书类型选择不正确\r\n请确认签章工具安装的是否正确")]
            E0x03000059,
            //钥匙中存在已经过期的证书，无法使用
            [Description("存在已经过期的证书，无法使用\r\n您可能需要更新证书")]
            E0x03000060,
            //获取不到服务器信息
            [Description("获取服务器信息失败\r\n请联系服务QQ100000000进行处理")]
            E0x03000061,
            //云存储没有数据
            [Description("云存储中没有数据存在\r\n请从电子钥匙中获取相关数据")]
            E0x03000062,
            /// <summary>
            /// From here to the end of the enum the members have no XML or line comments, so the
            /// Description is their only explanation: bad parameter format, failed password reset,
            /// certificate already present and failed initialization.
            /// </summary>
            [Description("参数格式不正确\r\n请检查参数")]
            E0x03000063,
            [Description("重置密码不成功\r\n请拔插钥匙尝试或联系客服")]
            E0x03000064,
            [Description("已经存在证书\r\n无法重复写入")]
            E0x03000065,
            [Description("初始化失败\r\n检查电子钥匙是否插好")]
            E0x03000066,
            /// <summary>
            /// The name differs from the E0x030000nn series, yet its int value follows directly as
            /// 79, one after E0x03000066.
            /// </summary>
            [Description("重置钥匙数据验证失败\r\n为避免钥匙损坏，请联系客服处理")]
            E0x03200070
            #endregion
        }
        /// <summary>
        /// One placeholder for the remaining PIN attempts; for example, string.Format(WrongPinFT,
        /// 3) reports three tries left.
        /// </summary>
        internal const string WrongPinFT = "钥匙密码错误,剩余次数：{0}次\r\n请确认钥匙PIN码后重试";
        /// <summary>
        /// One placeholder for the remaining space in KB; with 12 the text reports 12KB free.
        /// </summary>
        internal const string FillMemorry = "钥匙内存不足,剩余空间：{0}KB\r\n请尝试较小的数据或者联系服务QQ100000000协助清理不需要的数据";
        /// <summary>
        /// Plain message with no placeholders, used as it is.
        /// </summary>
        internal const string ParamInvalidFmt = "接口参数格式不正确";
        #region MSG
        /// <summary>
        /// Checks the four CKR codes in order and falls back to a generic replug-and-retry message
        /// for any other value, including CKR_OK. keys defaults to null and is passed unchanged to
        /// UTCENUM.codeStr.
        /// </summary>
        public static string GetLoginError(Net.Pkcs11Interop.Common.CKR rv,List<string> keys = null)
        {
            // Already-logged-in maps to a fixed message telling the user to replug the key.
            if (rv == Net.Pkcs11Interop.Common.CKR.CKR_USER_ALREADY_LOGGED_IN)return "电子钥匙已经登录了，请拔插电子钥匙重试";
            // Only an incorrect PIN gets a computed message, returned straight from codeStr.
            if (rv == Net.Pkcs11Interop.Common.CKR.CKR_PIN_INCORRECT) return UTCENUM.codeStr(rv, keys);
            if (rv == Net.Pkcs11Interop.Common.CKR.CKR_PIN_LOCKED) return "电子钥匙已经被锁";
            if (rv == Net.Pkcs11Interop.Common.CKR.CKR_PIN_LEN_RANGE) return "密码过长或者过短";
            return "登录失败，请拔插电子钥匙并重新尝试";
        }
        /// <summary>
        /// Uses the same checks in the same order as the overload above. The incorrect-PIN text
        /// here is the Message of the object that codeStr returns for hver.
        /// </summary>
        public static string GetLoginError(Net.Pkcs11Interop.Common.CKR rv,string hver)
        {
            if (rv == Net.Pkcs11Interop.Common.CKR.CKR_USER_ALREADY_LOGGED_IN) return "电子钥匙已经登录了，请拔插电子钥匙重试";
            // Depends on codeStr returning an object; that object's Message property becomes the
            // result.
            if (rv == Net.Pkcs11Interop.Common.CKR.CKR_PIN_INCORRECT) return UTCENUM.codeStr(rv, hver).Message;
            if (rv == Net.Pkcs11Interop.Common.CKR.CKR_PIN_LOCKED) return "电子钥匙已经被锁";
            // PIN length out of range. This overload says the length is wrong, while the first one
            // says the password is too long or too short.
            if (rv == Net.Pkcs11Interop.Common.CKR.CKR_PIN_LEN_RANGE) return "密码长度不对";
            return "登录失败，请拔插电子钥匙并重新尝试";
        }
        #endregion
    }

}
