/*
 * Turns error code strings into Return objects that hold a user-facing Chinese message. The codes
 * are the member names of CODECLA, which DES reads through reflection. DES returns an
 * EnumDescriptionAttribute text if the field has one, or else the field name. Each codeStr
 * overload compares the incoming code against DES of particular members and fills Code and Message
 * only on a match.
 */
using System;

namespace ZalneLio
{
        /// <summary>
        /// Placed on enum fields. UTCENUM.DES returns its text in place of the field name.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
        public sealed class EnumDescriptionAttribute : Attribute
        {
            /// <summary>
            /// Set only by the constructor, so the text cannot change after the attribute is
            /// applied.
            /// </summary>
            private string description;
            public string Description {
                get {
                    return description;
                }
            }
            /// <summary>
            /// A null text is stored as given, and DES then returns null for that field instead of
            /// its name.
            /// </summary>
            public EnumDescriptionAttribute(string description)
            {
                this.description = description;
            }

        } 
    
    /// <summary>
    /// Each codeStr overload builds a new Return on every call, so callers never share a result
    /// instance.
    /// </summary>
    public static class UTCENUM
    {   
        /// <summary>
        /// 取内容
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DES(this Enum value)
        {
            // A null enum reference is rejected here, before ToString is called on it.
            if (value == null)
            {
                throw new ArgumentException("value");
            }
            //默认描述字符串
            string description = value.ToString();
            //获取枚举常数名称。
            string fieldName = value.ToString();
            //用反射获取 DescriptionAttribute 的自定义 Attribute
            EnumDescriptionAttribute[] attributes = (EnumDescriptionAttribute[])value.GetType().GetField(fieldName).GetCustomAttributes(typeof(EnumDescriptionAttribute), false);
            // AllowMultiple is false on the attribute, so a field has at most one, and index 0 is
            // that one.
            if (attributes != null && attributes.Length > 0)
            {
                //如果定义则返回description
                description = attributes[0].Description;
            }
            //如果没有定义则返回原字符串
            return description;
        }
        /// <summary>
        /// 封装返回code
        /// </summary>
        /// <param name="code"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static Return codeStr(string code, Exception e)
        {
            // When the code does not match, Code, Message and Result all stay null.
            Return result = new Return();
            // The string Equals check is ordinal and case-sensitive, and a null code throws
            // NullReferenceException at this call.
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000000)))
            {
                result.Code = code;
                // e is read only inside the matching branch. A PDF parser message containing this
                // phrase is swapped for a hint that the upload must be a PDF, and any other
                // message is passed through unchanged.
                if (e.Message.Contains("PDF header signature not found"))
                {
                    result.Message = "上传文件须为PDF格式\r\n请检查文件格式";
                }
                else
                {
                    result.Message = e.Message;
                }
            }
            
            return result;
        }
        /// <summary>
        /// Only E0x05000006 is handled, and res is passed back in Result. Other codes give a Return
        /// with all fields null.
        /// </summary>
        public static Return codeStr(string code, string res)
        {
            Return result = new Return();
            // This message has no second hint line, unlike the E0x05000006 text in the
            // one-argument overload.
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000006)))
            {
                result.Code = code;
                result.Message = "文档中存在无效的签署";
                result.Result = res;
            }
            return result;
        }
        /// <summary>
        /// Maps codes E0x05000001 to E0x05000015 to user messages, each a reason and a hint
        /// separated by a line break. Any other code, including E0x05000000 and the E0x05001001 to
        /// E0x05002003 ones, returns a Return with Code null.
        /// </summary>
        public static Return codeStr(string code)
        {
            Return result = new Return();
            // These are separate if statements, not else-if. Since the member names differ, at
            // most one branch can match, so their order does not change the result. Each test
            // calls DES again, which repeats the reflection lookup.
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000001)))
            {
                result.Code = code;
                result.Message = "缺少参数或参数格式错误\r\n请确认输入数据是否正确";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000002)))
            {
                result.Code = code;
                result.Message = "找不到签章框\r\n请确认PDF是否有签章，此PDF可能不被支持盖章，请确认PDF格式";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000003)))
            {
                result.Code = code;
                result.Message = "没有找到指定DN对应的证书\r\n请确认证书是否存在或DN是否正确";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000004)))
            {
                result.Code = code;
                result.Message = "上传文件须加盖电子签章\r\n请检查文件签章是否完成";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000005)))
            {
                result.Code = code;
                result.Message = "服务器文件摘要不正确\r\n请确认客户端版本是否正确";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000006)))
            {
                result.Code = code;
                result.Message = "文档中存在无效的签署\r\n请确认文档是否被纂改了";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000007)))
            {
                result.Code = code;
                result.Message = "您选择的文件不是PDF\r\n请选择PDF进行签章";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000008)))
            {
                result.Code = code;
                result.Message = "不是最新的签章，不能删除\r\n找到最新的签章并做删除";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000009)))
            {
                result.Code = code;
                result.Message = "找不到关键字\r\n请确定PDF中关键字是否存在且不换行";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000010)))
            {
                result.Code = code;
                result.Message = "找不到签署文件\r\n请确定文件是否存在";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000011)))
            {
                result.Code = code;
                result.Message = "找不到证书文件\r\n请确定文件是否存在";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000012)))
            {
                result.Code = code;
                result.Message = "找不到签章数据文件\r\n请确定文件是否存在";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000013)))
            {
                result.Code = code;
                result.Message = "UID错误\r\n电子钥匙驱动出现了异常，请卸载并尝试重新安装";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000014)))
            {
                result.Code = code;
                // The hint part is empty, so this message ends with a bare line break.
                result.Message = "PDF可能损坏了\r\n";
            }
            if (code.Equals(UTCENUM.DES(CODECLA.E0x05000015)))
            {
                result.Code = code;
                result.Message = "签署失败\r\n请重新签署";
            }
            return result;
        }
    }
    /// <summary>
    /// Message and Result are typed object, but the mappings shown put only strings in them.
    /// </summary>
    public class Return
    {
        /// <summary>
        /// Holds either the matched input code or null, so a null Code tells the caller that no
        /// mapping applied.
        /// </summary>
        public string Code { get; set; }
        public object Message { get; set; }
        public object Result { get; set; }
    }
}
