/*
 * Offers PDF seal signing through a key device and returns result strings. The constructor creates
 * the AdobeSeal worker only when the base licence check succeeds. ESKP5105 unpacks a parameter
 * dictionary, converting x and y to floats, and forwards the values to DoPdfStdSealByKeyAllPage.
 * That method checks authorisation under the ESKP5105 name before delegating to the worker.
 * Exceptions in either step become a traced result string.
 */
using System;
using System.Collections.Generic;

using Pridevio.Utils;
using Pridevio.Extensions;
using Pridevio.Entities;

using ZalneLio;

namespace UES.API
{
    /// <summary>
    /// 提供常用印章（PDF、OFD）验证及读取印章信息等API
    /// </summary>
    public class UESealAPI : UApi
    {
        private AdobeSeal sa;
        private UESealAPI()
        {
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="apiLic">调用许可,保留参数，未使用</param>
        public UESealAPI(string apiLic = "") : base()
        {
            // If the licence check fails, sa stays null; CheckInvokeFn then also fails, so the
            // worker is never reached.
            if (CheckInvoked(apiLic))
            {
                sa = new AdobeSeal();
            }
        }
        /// <summary>
        /// [ESKP5105]基于SKF密码键盘按印章匙指定印章的dn内容,对指定的PDF文档进行电子印章签章
        /// </summary>
        /// <param name="parm">json参数说明 keyPin(印章匙Pin码) keyDn(印章匙关联的印章dn信息) sourceFile(PDF原文档路径) sealPath(印章图片路径) reason(签章原因) location(签章地点) x(印章离右边框边界的距离) y(印章离上面边界的距离) sigAlg(数字签名算法)</param>
        /// <returns></returns>
        public string ESKP5105(Dictionary<string, object> parm)
        {
            try
            {
                //示例参数 { "keyPin" : "x", "keyDn" : "C=CN, CN=示例印章, O=示例单位", "sourceFile":"Nopasswd.pdf", "sealPath":"seal.gif","reason":"test reason","location":"test location","x":"50" , "y" : "60" }
                string keyPin = parm.GetString("keyPin");
                string keyDn = parm.GetString("keyDn");
                string sourcefile = parm.GetString("sourceFile");
                string sealPath = parm.GetString("sealPath");
                string reason = parm.GetString("reason");
                string location = parm.GetString("location");
                // A missing value converts to 0, while non-numeric text throws and is caught
                // below; with the sample values, x becomes 50 and y becomes 60.
                var x = Convert.ToSingle(parm.GetString("x"));
                var y = Convert.ToSingle(parm.GetString("y"));
                string sigAlg = parm.GetString("sigAlg");
                return DoPdfStdSealByKeyAllPage(sourcefile, sealPath, keyPin, keyDn, reason, location, x, y, sigAlg);
            }
            catch (System.Exception e)
            {
                return UReturn.TraceResult(e);
            }
        }
        internal string DoPdfStdSealByKeyAllPage(string sourcefile, string sealPath, string keyPin, string keyDn, string reason, string location, float x, float y, string sigAlg)
        {
            try
            {
                // The function name is passed explicitly because CallerMemberName would otherwise
                // supply this method's own name.
                if (!CheckInvokeFn("ESKP5105"))
                {
                    return FnInvokeFail();
                }
                return sa.DoPdfStdSealByKeyAllPage(sourcefile, sealPath, keyPin, keyDn, reason, location, x, y,sigAlg);
            }
            catch (System.Exception e)
            {
                return UReturn.TraceResult(e);
            }
        }
    }
}
