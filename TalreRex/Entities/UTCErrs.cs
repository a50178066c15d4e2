/*
 * Defines the error codes as an enum whose Description attributes carry the message text. Most
 * messages put a short title, then a CRLF, then advice for the user. A separate dictionary maps
 * code strings to alternative messages, and vererror gives a fillable version-mismatch text.
 * UTCFlags gives a 1/0 on/off code.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace TalreRex.Entities
{
    class UTCErrs
    {
        /// <summary>
        /// The E members are hex values in the 0x0600xxxx range, and the B members are decimal
        /// codes in the 602000 range.
        /// </summary>
        internal enum ErrCode
        {
            [Description("0x06000000")]
            E0x06000000 = 0x06000000,//通过的
            [Description("错误的数据格式\r\n请确认传入的数据是否正确")]
            E0x06000001 = 0x06000001,
            [Description("函数名称不正确\r\n请求报文不正确，请联系服务QQ100000000进行检查")]
            E0x06000002 = 0x06000002,
            [Description("请求超时\r\n重启示例Office签章客户端后重试")]
            E0x06000003 = 0x06000003,
            [Description("用户取消了操作\r\n请重试，程序执行请不要中断")]
            E0x06000004 = 0x06000004,
            [Description("参数不正确\r\n请确认输入的数据是否正确")]
            E0x06000005 = 0x06000005,

            [Description("您的产品已经过期\r\n请联系服务QQ100000000进行升级签章工具")]
            E0x06000006 = 0x06000006,
            [Description("本次请求被阻止\r\n请刷新页面并重试，如果无法解决请确认客户端版本安装的是否正确")]
            E0x06000007 = 0x06000007,
            [Description("本次访问已经过期\r\n请刷新页面并重试")]
            E0x06000008 = 0x06000008,
            [Description("访问限制\r\n请勿重复访问")]
            E0x06000009 = 0x06000009,
            /// <summary>
            /// From here on, the digits in a member name no longer equal its value: E0x06000010
            /// holds 0x0600000A, E0x06000011 holds 0x0600000B, and so on. Formatting a value as hex
            /// therefore gives a different string than the member name.
            /// </summary>
            [Description("版本不正确\r\n当前版本为：?，请升级到最新版本：?")]
            E0x06000010 = 0x0600000A,
            [Description("网络连接中断\r\n请连接内网或者外网网路")]
            E0x06000011 = 0x0600000B,

            [Description("离线客户端信息不存在\r\n检查版本号失败，请确认当前安装的示例签章工具版本是否为最新版本")]
            E0x06000012 = 0x0600000C,//离线包信息不存在
            [Description("没有检查到版本号信息\r\n请确认当前安装的示例签章工具版本是否为最新版本")]
            E0x06000013 = 0x0600000D,//检查版本号失败


            [Description("域名解析失败\r\n请连接内网或者外网网路")]
            E0x06000014 = 0x0600000E,



            [Description("访问受限，未授权的请求，请联系平台（AXM10）")]
            E0x06000015 = 0x0600000F,
            [Description("请先联网并开放电子印章使用限制")]
            E0x06000016 = 0x06000010,
            [Description("请先通过右下角托盘打开客户端，并且登录电子钥匙")]
            E0x06000017 = 0x06000011,
            [Description("您的钥匙序列号异常，请联系管理员进行确认")]
            E0x06000018 = 0x06000012,
            [Description("您在制作的新的电子印章，请确认此钥匙是否为空")]
            E0x06000019 = 0x06000013,
            [Description("访问受限，非法错误请求，请联系平台（AXM01）")]
            E0x06000020 = 0x06000014,

            [Description("证书DN不存在")]
            E0x06000021 = 0x06000015,
            /// <summary>
            /// This member has no Description, so any lookup of its attribute finds nothing.
            /// </summary>
            E0x06000022 = 0x06000016, //特殊额外的返回


            /// <summary>
            /// These values are decimal, so B0x06002000 holds 602000, not the hex number its name
            /// spells.
            /// </summary>
            [Description("请购买后使用")]
            B0x06002000 = 602000,
            [Description("您的电子钥匙可能使用错了，请确认")]
            B0x06002001 = 602001,
            [Description("您访问的平台可能不正确，请确认")]
            B0x06002002 = 602002,
            [Description("您的电子钥匙不能用于本项目，请联系管理员进行处理")]
            B0x06002003 = 602003,
            [Description("您的计算机时间可能不准确")]
            B0x06002004 = 602004,
            /// <summary>
            /// Holds 0, the only member at zero, so default(ErrCode) is this success code.
            /// </summary>
            [Description("资质判断通过")]
            B0x0600200S = 0,
            [Description("权限判断无法通过")]
            B0x06002005 = 602005,
            [Description("请重新办理电子钥匙")]
            B0x06002006 = 602006,
            [Description("内部通信错误，请联系平台")]
            B0x06002007 = 602007,

            /// <summary>
            /// Holds decimal 60000000 and has no Description.
            /// </summary>
            B0x60000000 = 60000000,
        }
        /// <summary>
        /// The Description on E0x06000010 shows "?" where this string has {0} and {1}, which
        /// string.Format fills with the current and latest versions.
        /// </summary>
        internal const string vererror = "版本不正确\r\n当前版本为：{0}，请升级到最新版本：{1}";
        /// <summary>
        /// Keys follow the digits in member names, not member values: "0x06000021" matches
        /// E0x06000021, whose value is 0x06000015.
        /// </summary>
        internal static Dictionary<string, string> ErrMsgDict = new Dictionary<string, string>()
        {
            {"0x06000005","参数不正确\r\n请确认输入的数据是否正确"},
            {"0x06000021","1、未能获取到证书\r\n2、证书主体不匹配"},
            {"0x06000022","电子签章主体验证不匹配"},
        };
    }
    class UTCFlags
    {
        /// <summary>
        /// ON is 1 and OFF is 0, so a cast from an int flag maps 1 and 0 directly.
        /// </summary>
        internal enum SetCode
        {
            ON = 1,
            OFF = 0,
        }
    }
}
