/*
 * Maps error codes to Chinese user messages and builds uniform Return responses, where Code "0"
 * marks success. Error enums become dictionary keys through their member names, and a lookup miss
 * falls back to a fixed unknown-error text. Exceptions are logged, then turned into responses, and
 * the JSON helpers serialize those responses through JsonUtil.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalneLio {
    class ErrsCode {
        #region 错误编码及说明
        internal const string ERR_NOSEAL = "缺少印章信息";
        internal const string ERR_WRONGCERTSN = "签章者证书使用错误";
        internal const string ERR_CERTIMEOUT = "证书过期";

        internal const int None = 0;
        /// <summary>
        /// Exp equals 0x40000000, the same value written as the dictionary key "0x40000000", which
        /// holds the generic exception message.
        /// </summary>
        internal const int Exp = 0x40000000;

        /// <summary>
        /// Keys are "0x"-prefixed eight-digit hex strings, and ErrResult and GetErrMsg look them up
        /// in exactly this form. A key spelled any other way is never matched. Messages use "\r\n"
        /// to split the problem line from the hint line.
        /// </summary>
        internal static Dictionary<String, String> ErrMsgDict = new Dictionary<string, string>()
        {
            {"0x40000000","程序执行出现了异常" },
            {"0x05000001","缺少参数或参数格式不正确\r\n" },
            {"0x05000002","找不到签章框\r\n请确认PDF是否有签章，此PDF可能不被支持盖章，请确认PDF格式" },
            {"0x05000003","没有找到指定DN对应的证书\r\n请确认证书是否存在或DN是否正确" },
            {"0x05000004","上传文件须加盖电子签章\r\n请检查文件签章是否完成" },
            {"0x05000005","服务器文件摘要不正确\r\n请确认客户端版本是否正确" },
            {"0x05000006","文档中存在无效的签署\r\n请确认文档是否被纂改了" },
            {"0x05000007","您选择的文件不是PDF\r\n请选择PDF进行签章" },
            {"0x05000008","不是最新的签章，不能删除\r\n找到最新的签章并做删除" },
            {"0x05000009","找不到关键字\r\n请确定PDF中关键字是否存在且不换行" },
            {"0x05000010","找不到签署文件\r\n请确定文件是否存在" },
            {"0x05000011","找不到证书文件\r\n请确定文件是否存在" },
            {"0x05000012","找不到签章数据文件\r\n请确定文件是否存在" },
            {"0x05000013","UID错误\r\n电子钥匙驱动出现了异常，请卸载并尝试重新安装" },
            {"0x05000014","PDF可能损坏了" },
            {"0x05000015","签署失败\r\n请重新签署" },
            {"0x05000016","PDF中无此数据\r\n请检查参数是否正确" },
            {"0x05100000","请检查PIN码是否输入正确" },
            {"0x05100001","获取安全电子印章失败\r\n请检查PIN码是否输入正确" },
            {"0x05100002","获取安全数字证书失败" },
            {"0x05100003","生成安全数字签名失败" },
            {"0x05100004","生成摘要失败" },
            {"0x05100005","验证安全电子印章失败" },
            {"0x05100006","验证安全数字签名失败" },
            {"0x05100020","数字证书已过期，请续期后再使用" },
            {"0x05600000","未获取到数字证书\r\n请检查PIN码是否输入正确" },
        };
        #endregion
    }
    class UReturn {

        internal static Return RtException(string errmsg = "") {
            return new Return {
                Code = UTCENUM.DES(CODECLA.E0x05000000),
                Message = errmsg
            };

        }

        internal static Return RtException(Exception ex, string errmsg = "") {
            Return resp = new Return();

            // Logging runs before any branching, so every exception passed in is logged, even when
            // a caller message overrides the response.
            Pridevio.Entities.Globals.logger.Error(ex.ToString());

            string strMsg = ex.Message;
            // A nonempty caller message wins: the exception text is ignored and the generic code
            // is returned with errmsg.
            if (!string.IsNullOrEmpty(errmsg)) {
                return new Return {
                    Code = UTCENUM.DES(CODECLA.E0x05000000),
                    Message = errmsg
                };
            }

            // Exception messages containing "UID" or the internal-error phrase are reported under
            // the E0x05000013 code. All others go to codeStr with the generic code and the
            // exception itself.
            if (strMsg.Contains("UID") || strMsg.Contains("出现了内部错误")) {
                resp = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000013));
            }
            else {
                resp = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000000), ex);
            }

            return resp;
        }

        /// <summary>
        /// Here "Success" goes into Result and Message stays unset. RtOK&lt;T&gt; and JsonResult
        /// instead put the data in Result and set Message to "success" and "Success" respectively.
        /// </summary>
        internal static Return RtOK() {
            return new Return {
                Code = "0",
                Result = "Success"
            };
        }

        internal static Return RtOK<T>(T data) {
            return new Return {
                Code = "0",
                Result = data,
                Message = "success"
            };
        }

        internal static string JsonResult<T>(T data, bool bIgnoreNull = true) {
            Return ret = new Return {
                Code = "0",
                Result = data,
                Message = "Success"
            };

            // When bIgnoreNull is true, SerializeIgnoreNull leaves null properties out of the
            // JSON.
            if (bIgnoreNull) {
                return Pridevio.Utils.JsonUtil.SerializeIgnoreNull(ret);
            }
            else {
                return Pridevio.Utils.JsonUtil.Serialize(ret);
            }
        }

        internal static string TraceResult(Exception ex, string errmsg = "") {
            return Pridevio.Utils.JsonUtil.Serialize(RtException(ex, errmsg));
        }

        /// <summary>
        /// 输出标准错误
        /// </summary>
        /// <param name="code"></param>
        /// <param name="extMsg"></param>
        /// <returns></returns>
        public static Return ErrResult(CODECLA code, string extMsg = null) {
            // Enum ToString yields the member name, and dropping its first character gives the
            // dictionary key. For example, E0x05000013 becomes "0x05000013", which maps to the UID
            // message.
            string strCode = code.ToString();
            if (strCode != null && strCode.Length > 1) {
                strCode = code.ToString().Substring(1);
            }

            Return res = new Return();

            if (ErrsCode.ErrMsgDict.ContainsKey(strCode)) {
                res.Code = strCode;
                res.Message = ErrsCode.ErrMsgDict[strCode];
                // extMsg is appended on a new line after the dictionary text, and only for known
                // codes.
                if (!string.IsNullOrEmpty(extMsg)) {
                    res.Message = res.Message + "\r\n" + extMsg;
                }
            }
            else {
                // An unknown code keeps the full enum name, first character included, as Code,
                // with a fixed unknown-error message.
                res.Code = code.ToString();
                res.Message = "未知错误";
            }

            return res;

        }

        public static string ErrJsonResult(CODECLA code, string extMsg = null) {
            return Pridevio.Utils.JsonUtil.Serialize(ErrResult(code, extMsg));
        }

        public static Return ErrResult(TorbeRio.Return r) {
            return new Return {
                Code = r.Code,
                Result = r.Result,
                Message = r.Message
            };
        }

        public static string ErrJsonResult(Pridevio.Entities.UErrs.ErrCode code, string errmsg = "") {
            string strCode = code.ToString();
            if (strCode != null && strCode.Length > 1) {
                // Unlike the CODECLA overload, this one replaces the first character of the name
                // with "0x" before looking it up in UErrs.ErrMsgDict.
                strCode = "0x" + code.ToString().Substring(1);
            }

            Return res = new Return {
                Code = strCode,
            };

            // A caller errmsg replaces the dictionary text entirely instead of being appended to
            // it.
            if (string.IsNullOrEmpty(errmsg)) {
                if (Pridevio.Entities.UErrs.ErrMsgDict.ContainsKey(strCode)) {
                    errmsg = Pridevio.Entities.UErrs.ErrMsgDict[strCode];
                }
                else {
                    errmsg = "未知错误";
                }
            }

            res.Message = errmsg;
            return Pridevio.Utils.JsonUtil.Serialize(res);
        }

        /// <summary>
        /// Returns the enum's underlying integer value, not the "0x" key string.
        /// </summary>
        internal static int ToErrCode(CODECLA code) {
            return (int)code;
        }

        internal static int ToErrCode(Pridevio.Entities.UErrs.ErrCode code) {

            return (int)code;
        }

        //根据错误encode 获取 错误描述
        internal static string GetErrMsg(string errCode) {
            // The local table is checked before UErrs.ErrMsgDict, so a code present in both gets
            // the local message.
            if (ErrsCode.ErrMsgDict.ContainsKey(errCode)) {
                return ErrsCode.ErrMsgDict[errCode];
            }
            else if (Pridevio.Entities.UErrs.ErrMsgDict.ContainsKey(errCode)) {
                return Pridevio.Entities.UErrs.ErrMsgDict[errCode];
            }
            else {
                return "未定义错误码";
            }
        }
    }

}
