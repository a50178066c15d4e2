/*
 * Turns JSON text requests into calls on a hardware key's PIN, authorization, seal, signature and
 * certificate operations, and hands their JSON text back. Most methods follow one path: parse the
 * request into a map, pass it with a list of required keys to UTCFn.checkParams, read the values,
 * reshape some of them, call privedor.Service or a helper such as UTCKey, UTCResetKey, UTCert,
 * UTCSetLicCert, UTChangeCert or ZalneLio, and return that string. Some values are reshaped before
 * the call: '@' and spaces become '+' in proID and certInfo, keyLength and certType become
 * integers, and nested JSON is parsed again. The class keeps no instance fields, and each call
 * creates its own Service and PRIDEVIOServices. The state that calls share is static: the logger,
 * the authorization switch, and Service._selectedSlot, which SetSealInfo writes. GetCertDn and
 * GetSealImage must call Commons in a fixed order: join the wait queue under a fixed key, poll
 * until released, then leave in finally.
 */
using Pridevio.BLL;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Extensions;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using privedor;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCUnion = Pridevio.BLL.PRIDEVIOUnion;
using UTCResetKey = PriveDor.BLL.PRIDEVIOResetKey;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace PriveDor.BLL
{
    /// <summary>
    /// UTC 接口
    /// </summary>
    class UTC_InterFace
    {
        /// <summary>
        /// Each public method takes a JSON request string and returns a JSON string. Required keys
        /// are checked with checkParams. A rejected request returns error E0x03000001 with an empty
        /// message, and an exception is logged and converted by HandleException. The logger is
        /// static and shared by all instances.
        /// </summary>
        static NLogger logger = NLogger.GetInstance();
        //授权总开关
        static bool IsNeedCheckAuthorizeOn = false;

        /// <summary>
        /// 校验Pin码
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string ChkKeyPin(string parmStr)
        {
            // Needs "pin"; the Service result string is returned unchanged, and other keys in the
            // request are ignored.
            string parmStrDecry = String.Empty;
            // A new Service is built on every call. Nothing held by this instance carries over
            // from one request to the next; only Service's static members, such as _selectedSlot,
            // are seen by other calls.
            privedor.Service tfs = new privedor.Service();
            string[] ParmArry = null;
            // comm is only needed on the exception path, where HandleException builds the error
            // JSON and fills baseRet through its out parameter.
            var comm = new Pridevio.Utils.PRIDEVIOServices();
            // baseRet starts as an empty UtcResult and is replaced before any return that
            // serializes it, so this first value never reaches the caller.
            UtcResult baseRet = new UtcResult();
            try
            {
                // This array is what UTCFn.checkParams is asked to find in the map. Adding a name
                // here makes requests without that key return the E0x03000001 result before
                // Service is called.
                ParmArry = new string[] { "pin" };

                // Parsing runs inside the try. If the deserializer throws, for example on
                // malformed JSON, the exception ends in the catch below and does not reach the
                // caller.
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap, ParmArry))
                {
                    // The map is typed string to string, so ToString returns the same text. The
                    // pin is passed without trimming, so " 1234" keeps its leading space.
                    string pin = pMap["pin"].ToString();
                    return tfs.CheckKeyPin(pin);
                }
                else
                {
                    // The message argument is empty, so the caller gets only the error code and
                    // not the name of the key that failed the check.
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                // Concatenating ex calls Exception.ToString, so the log line holds the exception
                // type, message and stack trace, not only the message.
                logger.Error("检查PIN：" + ex);
                // HandleException both returns the error JSON and sets baseRet. Only the returned
                // string reaches the caller.
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 获取Key的ID
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetKeyID(string parmStr)
        {
            var parmStrDecry = string.Empty;
            // Only a Service is created here. Its GetKeyID string is returned without being parsed
            // or wrapped in a UtcResult, so the caller receives whatever format Service produces.
            privedor.Service tfs = new privedor.Service();
            // parmStr is not read. There is no try/catch, so an exception from Service reaches the
            // caller instead of becoming a JSON error.
            return tfs.GetKeyID();
        }

        /// <summary>
        /// 获取UKEY硬件信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetKeyHWInfos(string parmStr)
        {
            var parmStrDecry = string.Empty;
            // Same shape as GetKeyID: the hardware info string from Service is returned as is,
            // with no log line written for failures.
            privedor.Service tfs = new privedor.Service();
            // parmStr is not read. There is no try/catch, so an exception from Service reaches the
            // caller.
            return tfs.GetKeyHWInfos();
        }

        /// <summary>
        /// 获取授权信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetKeyAuthorization(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            var comm = new Pridevio.Utils.PRIDEVIOServices();
            var parmStrDecry = string.Empty;
            UtcResult baseRet = new UtcResult();
            string[] ParmArry = null;
            try
            {
                // Here the map is parsed before the required-key array is set. Both steps sit in
                // the same try, so a parse failure still ends in the catch.
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                // Needs "pin"; the authorization data comes back as the Service string.
                ParmArry = new string[] { "pin" };
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    string pin = pMap["pin"].ToString();
                    // The pin is the only argument. Other keys in the request are ignored, so
                    // extra fields do not change the result.
                    return tfs.getKeyAuthorization(pin);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("获取授权信息：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 获取证书的DN
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetCertDn(string parmStr)
        {
            // This literal is the only queue key GetCertDn passes to Commons, and it differs from
            // the one GetSealImage uses. parmStr is not read anywhere in this method.
            string key = "DKC7301";
            try
            {
                // Joins the wait queue under this key and polls every 10 ms while
                // CheckWaitForInvok reports true. The finally makes TaskInvokAwayQueue follow each
                // TaskInvokWaitQueue, also after an exception.
                Commons.TaskInvokWaitQueue(key);
                // The loop has no time limit. While CheckWaitForInvok keeps returning true the
                // thread sleeps in 10 ms steps, so a 2 second wait takes about 200 passes.
                while (Commons.CheckWaitForInvok(key))
                {
                    Thread.Sleep(10);
                }
                // The list from GetX509CertList is serialized directly. Errors go through
                // UTConvert.HandleException, not the UTCServices one used elsewhere.
                return UTCFn.SerializeToJson(new UTCUnion().GetX509CertList());
            }
            catch (Exception ex)
            {
                // The log text includes the queue key, so GetCertDn failures can be found in the
                // log by that string.
                logger.Error("GetCertDn,DKC7301：" + ex);
                return UTConvert.HandleException(ex);
            }
            finally
            {
                // finally runs after the return expression has been evaluated, so the queue is
                // left only once the certificate list has been fetched and serialized.
                Commons.TaskInvokAwayQueue(key);
            }
        }

        /// <summary>
        /// Needs "pin"; the check goes through UTCKey.ChkEkey rather than Service.
        /// </summary>
        public string ChkEkey(string parmStr)
        {
            var parmStrDecry = string.Empty;
            privedor.Service tfs = new privedor.Service();
            var comm = new Pridevio.Utils.PRIDEVIOServices();
            UtcResult baseRet = new UtcResult();
            string[] ParmArry = null;
            try
            {
                // String and string name the same System.String type, so this map has the same
                // shape as the ones in the other methods.
                var pMap = UTConvert.DeserializeStrToDictionary<String, String>(parmStr);
                ParmArry = new string[] { "pin" };
                if (UTCFn.checkParams(pMap, ParmArry))
                {
                    // The pin text goes into UTCKey.ChkEkey unchanged, and that method's returned
                    // string is the whole response.
                    return UTCKey.ChkEkey(pMap["pin"].ToString());
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                // The log tag here is the same as in GetKeyAuthorization, so the tag alone does
                // not tell the two apart; the stack trace in ex does.
                logger.Error("获取授权信息：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 更改Pin码
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string ChangePin(string parmStr)
        {
            var parmStrDecry = string.Empty;
            privedor.Service tfs = new privedor.Service();
            var comm = new Pridevio.Utils.PRIDEVIOServices();
            UtcResult baseRet = new UtcResult();
            string[] ParmArry = null;
            try
            {
                // Both the current pin (oPin) and the new one (nPin) must be present;
                // Service.ChangePin takes them in that order.
                ParmArry = new string[] { "oPin", "nPin" };
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap, ParmArry))
                {
                    // These lookups run only for requests that checkParams has accepted, and the
                    // values are read in oPin, nPin order.
                    string oPin = pMap["oPin"].ToString();
                    string nPin = pMap["nPin"].ToString();
                    // The two pins are not compared here, so a request whose oPin equals nPin is
                    // still forwarded to Service.
                    return tfs.ChangePin(oPin, nPin);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                // This catch uses the same log tag as GetKeyAuthorization and ChkEkey, so the
                // stack trace shows which method failed.
                logger.Error("获取授权信息：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 获取证书过期时间
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetCertValidDate(string parmStr)
        {
            var parmStrDecry = string.Empty;
            // On success only Service is used. comm and baseRet are there for the catch.
            privedor.Service tfs = new privedor.Service();
            var comm = new Pridevio.Utils.PRIDEVIOServices();
            UtcResult baseRet = new UtcResult();
            try
            {

                // parmStr is not read; any exception becomes an error result through
                // HandleException.
                return tfs.GetCertValidDate();

            }
            catch (Exception ex)
            {
                logger.Error("获取证书：" + ex);
                // Failures are logged under their own tag, which differs from the one shared by
                // the PIN and authorization methods.
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 获取电子印章信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetSealImage(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            var comm = new Pridevio.Utils.PRIDEVIOServices();
            UtcResult baseRet = new UtcResult();
            // The same fixed key is passed to Commons on every GetSealImage call, so every call to
            // this method queues under one entry.
            string key = "AKS3001";
            try
            {
                // The queue wait runs before the parameters are read, so even a request that
                // checkParams rejects takes its turn under this key. The finally below calls
                // TaskInvokAwayQueue on every path, also when the body throws.
                Commons.TaskInvokWaitQueue(key);
                // If CheckWaitForInvok never returns false, the call never gets past this loop and
                // never reaches parsing. The finally runs only once the loop or an exception ends
                // the try.
                while (Commons.CheckWaitForInvok(key))
                {
                    Thread.Sleep(10);
                }
                // ParmArry has no initial value but is assigned in both branches below, so the
                // compiler accepts its use in checkParams.
                string[] ParmArry;
                // IsNeedCheckAuthorizeOn starts false and no method here assigns it. GetSealImage
                // therefore needs only "pin" and calls the one-argument GetAllSeal.
                if (IsNeedCheckAuthorizeOn)
                {
                    ParmArry = new string[] { "pin", "proID" };
                }
                else
                {
                    ParmArry = new string[] { "pin" };
                }
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap, ParmArry))
                {
                    // rtnStr holds the service's JSON text. It is either returned as is or, in a
                    // trial build with Code "0", parsed and rebuilt.
                    String rtnStr = string.Empty;
                    string pin = string.Empty;
                    string proID = string.Empty;
                    string apiPath = string.Empty;
                    if (IsNeedCheckAuthorizeOn)
                    {
                        pin = pMap["pin"].ToString();
                        proID = pMap["proID"].ToString();
                        // Spaces and '@' are turned into '+' before proID is passed on, e.g. "ab
                        // c@d" becomes "ab+c+d". A proID that really contains a space or '@'
                        // cannot reach the key unchanged.
                        proID = proID.Replace("@", "+");
                        proID = proID.Replace(" ", "+");
                        // The two-argument GetAllSeal is reached only when IsNeedCheckAuthorizeOn
                        // is true, and only then is proID required or read.
                        rtnStr = tfs.GetAllSeal(pin, proID);
                    }
                    else
                    {
                        pin = pMap["pin"].ToString();
                        // With the switch off, proID is never read, so including it in the request
                        // has no effect.
                        rtnStr = tfs.GetAllSeal(pin);
                    }
                    //如果是试用版程序，就读取图片替换掉Value
                    if (Pridevio.Entities.UECfgs.IsTrialVer == true)
                    {
                        // A response without a "Code" entry throws here and reaches the outer
                        // catch. Only Code "0" is rewritten; any other code is passed through as
                        // the service returned it.
                        Dictionary<string, object> resJObj = UTConvert.DeserializeStrToDictionary<string, object>(rtnStr);
                        // Code is compared with "0" after ToString, so only a value whose text is
                        // exactly "0" takes the rebuild path; "00" or " 0" does not.
                        string resultCode = resJObj["Code"].ToString();
                        // filePath is reused for each entry and holds that entry's value text,
                        // which is decoded as Base64 below.
                        string filePath = "";
                        if (resultCode.Equals("0"))
                        {
                            try
                            {
                                // Result is parsed as a list of string maps read by "id", "name"
                                // and "value". If an entry lacks one of these keys, it throws, and
                                // the inner catch turns the whole call into an error.
                                List<Dictionary<string, string>> resultList = UTConvert.DeserializeStrToDictionaryList<string, string>(resJObj["Result"].ToString());
                                // Entries are added in the order the service listed them, so the
                                // output keeps that order with the skipped entries removed.
                                List<SealValue> sealValues = new List<SealValue>();
                                // An empty Result list skips the loop, and the response then
                                // carries Code "0" with an empty seal list.
                                foreach (var temp in resultList)
                                {
                                    filePath = temp["value"].ToString();
                                    // Entries with an empty value are left out, so the returned
                                    // list can be shorter than the one the key holds.
                                    if (filePath != null && !filePath.Equals(""))
                                    {
                                        // 转换回保存的图片
                                        MemoryStream strm = new MemoryStream(Convert.FromBase64String(filePath));
                                        // Convert.FromBase64String throws FormatException on text
                                        // that is not valid Base64, and Bitmap throws
                                        // ArgumentException on bytes it cannot read as an image.
                                        // Both go to the inner catch, and the whole call then
                                        // returns an error, not a partial list.
                                        Bitmap _Tmpbmp = new Bitmap(strm);
                                        // A Bitmap built from a stream stays tied to that stream.
                                        // Drawing it into a new bitmap of the same size gives an
                                        // image that no longer needs strm.
                                        Bitmap _bmp = new Bitmap(_Tmpbmp.Width, _Tmpbmp.Height);
                                        // A Bitmap built from only a width and a height uses
                                        // 32-bit ARGB pixels, so a source with a palette or
                                        // another pixel format is converted during the draw.
                                        using (Graphics gph = Graphics.FromImage(_bmp))
                                        {
                                            // The source and target rectangles have the same size,
                                            // so DrawImage copies pixel for pixel with no scaling;
                                            // a 200x80 seal stays 200x80.
                                            Rectangle destRect = new Rectangle(0, 0, _Tmpbmp.Width, _Tmpbmp.Height);
                                            Rectangle srcRect = new Rectangle(0, 0, _Tmpbmp.Width, _Tmpbmp.Height);
                                            gph.DrawImage(_Tmpbmp, destRect, srcRect, GraphicsUnit.Pixel);
                                            gph.Dispose();
                                        }
                                        // The redrawn copy, not the decoded bitmap, becomes the
                                        // string that replaces value.
                                        string resultValue = UTCFn.AndStrToPic(_bmp);
                                        // A SealValue carries only id, name and the rebuilt value.
                                        // Any other field the service sent for an entry is not
                                        // copied into the response.
                                        SealValue sealValue = new SealValue();
                                        sealValue.id = temp["id"].ToString();
                                        sealValue.name = temp["name"].ToString();
                                        sealValue.value = resultValue;
                                        sealValues.Add(sealValue);
                                    }
                                }
                                // This path always reports Code "0". Of the service response, only
                                // the rebuilt seal list is kept.
                                baseRet.Code = "0";
                                // If every entry had an empty value, Result is an empty list and
                                // Code is still "0".
                                baseRet.Result = sealValues;
                                var rets = UTCFn.SerializeToJson(baseRet);
                                return rets;
                            }
                            catch (Exception ex)
                            {
                                logger.Error("获取印章信息：" + ex);
                                // The inner catch returns at once, so the outer catch does not log
                                // the same exception a second time, while the finally still leaves
                                // the queue.
                                return comm.HandleException(ex, out baseRet);
                            }
                        }
                        else
                        {
                            return rtnStr;
                        }
                    }
                    else
                    {
                        // Outside a trial build rtnStr is not parsed at all, so even a service
                        // response that is not valid JSON is returned untouched.
                        return rtnStr;
                    }
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("获取电子印章：" + ex);
                // Exceptions from Commons while queuing, from parsing the request or from
                // GetAllSeal are caught here. They are logged under a tag that differs from the
                // inner catch's tag.
                return comm.HandleException(ex, out baseRet);
            }
            finally
            {
                Commons.TaskInvokAwayQueue(key);
            }
        }

        /// <summary>
        /// 获取缩略图印章信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetZoomSealImage(string parmStr)
        {
            var parmStrDecry = string.Empty;
            privedor.Service tfs = new privedor.Service();
            var comm = new Pridevio.Utils.PRIDEVIOServices();
            UtcResult baseRet = new UtcResult();
            string[] ParmArry = null;
            // Both branches assign the same three keys, so the switch does not change this array.
            if (IsNeedCheckAuthorizeOn)
            {
                ParmArry = new string[] { "pin", "xPercent", "yPercent" };
            }
            else
            {
                ParmArry = new string[] { "pin", "xPercent", "yPercent" };
            }
            try
            {
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                // This assignment replaces the array built above, so checkParams is given only
                // "pin"; xPercent and yPercent are read below without passing through that check.
                ParmArry = new string[] { "pin" };
                if (UTCFn.checkParams(pMap, ParmArry))
                {
                    string pin = string.Empty;
                    var proID = string.Empty;
                    pin = pMap["pin"].ToString();
                    // A missing xPercent or yPercent throws KeyNotFoundException, which the catch
                    // below turns into an error result. A non-integer such as "12.5" fails in
                    // Convert.ToInt32 and ends up the same way.
                    var xPercent = pMap["xPercent"].ToString();
                    var yPercent = pMap["yPercent"].ToString();
                    // The percentages are passed as integers in x, y order, so "50" and "25"
                    // become 50 and 25. No range check is made here, so "-10" or "500" is passed
                    // on as is.
                    return tfs.GetZoomSealImage(pin, Convert.ToInt32(xPercent), Convert.ToInt32(yPercent));
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("获取授权信息：" + ex);
                // This tag is shared with the PIN and authorization methods, so the stack trace
                // identifies this method.
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 获取证书Dn
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetLocalCertDn(string parmStr)
        {
            var parmStrDecry = string.Empty;
            privedor.Service tfs = new privedor.Service();
            var comm = new Pridevio.Utils.PRIDEVIOServices();
            UtcResult baseRet = new UtcResult();
            try
            {
                // parmStr is not read; any exception becomes an error result through
                // HandleException.
                return tfs.GetLocalCertDn();
            }
            catch (Exception ex)
            {
                logger.Error("获取授权信息：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 设置证书授权信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string SetAuthInfo(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            var comm = new Pridevio.Utils.PRIDEVIOServices();
            UtcResult baseRet = new UtcResult();
            string[] ParmArry = null;
            try
            {
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                // pin, type and term are passed on as text; their format is not checked here.
                ParmArry = new string[] { "pin", "type", "term" };
                // After the check, the values are read in pin, type, term order, which is also the
                // argument order of Service.SetAuthInfo.
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var pin = pMap["pin"].ToString();
                    var type = pMap["type"].ToString();
                    var term = pMap["term"].ToString();
                    // Empty strings are passed on as given, so "type": "" reaches Service as an
                    // empty type.
                    return tfs.SetAuthInfo(pin, type, term);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("获取授权信息：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 设置证书授权
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string SetLisence(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            try
            {
                // The fully qualified names here refer to the same types that the using directives
                // bring in for the other methods; the parsing is the same.
                Dictionary<string, string> pMap = Pridevio.Utils.UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                ParmArry = new string[] { "pin" };
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    string pin = pMap["pin"].ToString();
                    // The pin is the only input, so the request carries no licence data of its own
                    // for this call.
                    return tfs.SetLisence(pin);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("获取授权信息：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 设置证书授权时间
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string SetLisenceTime(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            try
            {
                Dictionary<string, string> pMap = Pridevio.Utils.UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                // startTime and endTime are passed on as text in the order start, end; their
                // format is not checked here.
                ParmArry = new string[] { "pin", "startTime", "endTime" };
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    string pin = pMap["pin"].ToString();
                    string sTime = pMap["startTime"].ToString();
                    string eTime = pMap["endTime"].ToString();
                    // The times go to Service in the form the request gave them. This method does
                    // not check that startTime comes before endTime.
                    return tfs.SetLisenceTime(pin, sTime, eTime);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("获取授权时间：" + ex);
                // This is the only method whose catch uses this tag, so licence-time failures are
                // easy to pick out in the log.
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 设置证书授权权限信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string SetProInfo(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            try
            {
                // Needs pin and proID; proID gets the '@' and space to '+' replacement.
                ParmArry = new string[] { "pin", "proID" };
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap, ParmArry))
                {
                    var pin = pMap["pin"].ToString();
                    var proID = pMap["proID"].ToString();
                    // The second Replace works on the result of the first. Neither inserts the
                    // other's character, so their order does not change the outcome: "a@b c"
                    // becomes "a+b+c" either way.
                    proID = proID.Replace("@", "+");
                    proID = proID.Replace(" ", "+");
                    // Service receives '+' wherever the request had '@' or a space, and all other
                    // characters of proID are passed unchanged.
                    return tfs.SetProInfo(pin, proID);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("设置授权信息：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 添加证书授权权限信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string AddProInfo(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            try
            {
                // Needs pin and proID; proID gets the '@' and space to '+' replacement.
                ParmArry = new string[] { "pin", "proID" };
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap, ParmArry))
                {
                    var pin = pMap["pin"].ToString();
                    var proID = pMap["proID"].ToString();
                    proID = proID.Replace("@", "+");
                    proID = proID.Replace(" ", "+");
                    // The inputs match SetProInfo exactly, including the proID replacement; only
                    // the Service method called differs.
                    return tfs.AddProInfo(pin, proID);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("添加授权信息：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 删除证书授权权限信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string DelProInfo(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            try
            {
                // Needs pin and proID; proID gets the '@' and space to '+' replacement.
                ParmArry = new string[] { "pin", "proID" };
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var pin = pMap["pin"].ToString();
                    var proID = pMap["proID"].ToString();
                    proID = proID.Replace("@", "+");
                    proID = proID.Replace(" ", "+");
                    // Deletion uses the same reshaped proID as SetProInfo and AddProInfo, so an
                    // entry is addressed by the same text that was used to add it.
                    return tfs.DelProInfo(pin, proID);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("删除授权信息：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 删除证书授权信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string DelAuthInfo(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            try
            {
                // Only the pin is needed to delete the authorization data.
                ParmArry = new string[] { "pin" };
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var pin = pMap["pin"].ToString();
                    // No proID is read, so unlike DelProInfo this call is not limited to one proID
                    // entry.
                    return tfs.DelAuthInfo(pin);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("删除授权信息：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 密码重置
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string ResetPwd(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            var comm = new Pridevio.Utils.PRIDEVIOServices();
            UtcResult baseRet = new UtcResult();
            string[] ParmArry = null;
            try
            {
                ParmArry = new string[] { "pin" };

                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap, ParmArry))
                {
                    // Unlike the other PIN calls, this one gets a UtcResult from
                    // UTCResetKey.InitKeyPin and serializes it here.
                    baseRet = UTCResetKey.InitKeyPin(pMap["pin"].ToString());
                    return UTCFn.SerializeToJson(baseRet);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("密码重置：" + ex);
                // The reset has its own log tag, so its failures can be told apart from the other
                // PIN operations.
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 导入电子章、手签
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string SetSealInfo(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            // The seal helper is built with the unencrypted sign type before any input is read,
            // and the request has no key to choose another, so every import here uses that type.
            Pridevio.Cores.ZalneLio seal = new Pridevio.Cores.ZalneLio(Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr);
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {
                // All five keys must be present. data is the payload that is put under "value" in
                // the record passed to the helper.
                ParmArry = new string[] { "pin", "num", "data", "sealName", "sealType" };
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var pin = pMap["pin"].ToString();
                    String num = pMap["num"].ToString();
                    String sealStr = pMap["data"].ToString();
                    string sealInfoName = pMap["sealName"].ToString();
                    string sealInfoType = pMap["sealType"].ToString();
                    // The single seal is wrapped as one record with "name", "value" and "type"
                    // keys, inside the list shape that SetSealOrSign takes.
                    List<Dictionary<string, string>> recordList = new List<Dictionary<string, string>>();
                    // Dictionary.Add throws on a duplicate key, but the three names added here are
                    // fixed and distinct, so these Adds do not fail.
                    Dictionary<string, string> recordMap = new Dictionary<string, string>();
                    recordMap.Add("name", sealInfoName);
                    recordMap.Add("value", sealStr);
                    recordMap.Add("type", sealInfoType);
                    recordList.Add(recordMap);
                    // _selectedSlot is static on Service. It is set from the pin before
                    // SetSealOrSign runs, and the value is shared with every other Service
                    // instance.
                    privedor.Service._selectedSlot = comm.GetSelectedSlot(pin);
                    // The boolean returned by SetSealOrSign is the only thing that chooses between
                    // the success response and the E0x03000000 response; no message from the
                    // helper reaches the caller.
                    if (seal.SetSealOrSign(recordList, false))
                    {
                        baseRet = UTConvert.ToSuccessRet("Success", "Success");
                        return UTCFn.SerializeToJson(baseRet);
                    }
                    else
                    {
                        // Unlike the missing-key response, this error has a fixed message text, so
                        // a caller can tell a failed import from a rejected request.
                        baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000000, "导入数据失败了");
                        return UTCFn.SerializeToJson(baseRet);
                    }
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("导入印章：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 删除电子章、手签
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string DelSealInfo(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {
                // num is passed as text, together with the pin, to Service.DelSealInfo.
                ParmArry = new string[] { "pin", "num" };
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var pin = pMap["pin"].ToString();
                    String num = pMap["num"].ToString();
                    // num is not converted to a number, so "01" and "1" reach Service as different
                    // strings.
                    return tfs.DelSealInfo(pin, num);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("删除印章：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 获取证书容器名称
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetCertCon(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {
                // No pin is needed here; length, csp and alg are passed on as text.
                ParmArry = new string[] { "length", "csp", "alg" };
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                // This is one of the few methods whose required keys include no pin, so this call
                // needs no PIN from the caller.
                if (UTCFn.checkParams(pMap, ParmArry))
                {
                    var length = pMap["length"].ToString();
                    var csp = pMap["csp"].ToString();
                    var alg = pMap["alg"].ToString();
                    // The arguments go in length, csp, alg order. length stays text here, while
                    // SetCertInfo converts keyLength to an int.
                    return tfs.GetCertCon(length, csp, alg);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("获取容器名字：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 获取P10
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetPKCS10(string parmStr)
        {
            // The request is handled by UTCert and not by Service, and the result comes back as an
            // object that this method serializes itself.
            UTCert utCert = new UTCert();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {
                ParmArry = new string[] { "certType", "dn", "cspName", "keyLength", "keyAlgorithm", "hashAlg" };
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap, ParmArry))
                {
                    // certType and keyLength must be integer text; "2048.0" or "abc" throws
                    // FormatException, which the catch below handles. keyPin is not among the
                    // checked keys, so a request may leave it out.
                    int certType = Convert.ToInt32(pMap.GetString("certType"));
                    // The values here are read through the GetString extension rather than the
                    // indexer, unlike the other methods in this class.
                    string dn = pMap.GetString("dn");
                    string cspName = pMap.GetString("cspName");
                    int keyLength = Convert.ToInt32(pMap.GetString("keyLength"));
                    string keyAlgorithm = pMap.GetString("keyAlgorithm");
                    string hashAlg = pMap.GetString("hashAlg");
                    string keyPin = pMap.GetString("keyPin");
                    // Arguments are passed in the order the keys are read, with keyPin last.
                    var result = utCert.GetPKCS10(certType, dn, cspName, keyLength, keyAlgorithm, hashAlg, keyPin);
                    // Both this success path and the missing-key path serialize with
                    // JsonUtil.Serialize, while most other methods use UTCFn.SerializeToJson.
                    return Pridevio.Utils.JsonUtil.Serialize(result);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return Pridevio.Utils.JsonUtil.Serialize(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("获取P10：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 导入证书
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string SetCertInfo(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {
                ParmArry = new string[] { "certInfo", "cspName", "keyAlgorithm", "keyLength", "containerName", "certType", "recordData" };
                System.Collections.Generic.Dictionary<string, Object> pMap = UTConvert.DeserializeStrToDictionary<string, Object>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var certInfo = pMap["certInfo"].ToString();
                    // certInfo gets the same '@' and space to '+' replacement as proID before it
                    // reaches the key.
                    certInfo = certInfo.Replace("@", "+");
                    certInfo = certInfo.Replace(" ", "+");
                    var cspName = pMap["cspName"].ToString();
                    var keyAlgorithm = pMap["keyAlgorithm"].ToString();
                    // keyLength and certType must read as integer text such as "2048" and "1". An
                    // empty string or "2048.0" throws FormatException, which the catch handles.
                    int keyLength = Convert.ToInt32(pMap["keyLength"].ToString());
                    var containerName = pMap["containerName"].ToString();
                    int certType = Convert.ToInt32(pMap["certType"].ToString());
                    // Values are read as objects here, so the nested recordData is turned back
                    // into text and parsed again into a flat string map.
                    Dictionary<string, string> recordMap = Pridevio.Utils.JsonUtil.Deserialize<Dictionary<string, string>>(pMap["recordData"].ToString());
                    // The arguments go in the order the keys are listed in ParmArry, with
                    // recordMap last, and Service's string is returned as the response.
                    return tfs.SetCertInfo(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, recordMap);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("导入证书：" + ex);
                // Any failure, whether from the integer conversions, from the recordData parse or
                // from Service, is logged under this tag and returned as error JSON.
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 设置证书、印章、证书授权信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string SetLicCertSeal(string parmStr)
        {
            // The work is done by UTCSetLicCert and not by Service. This method only chooses a
            // seal sign type and an interface type from the request and passes both on with the
            // other values.
            UTCSetLicCert licCert = new UTCSetLicCert();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {
                // Twelve keys are required. sealSignType and interfaceType are optional and get
                // defaults below.
                ParmArry = new string[] { "certInfo", "cspName", "keyAlgorithm", "keyLength", "containerName", "certType", "startTime", "endTime", "proID", "keyPin", "sealInfos", "recordData" };
                System.Collections.Generic.Dictionary<string, Object> pMap = UTConvert.DeserializeStrToDictionary<string, Object>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var certInfo = pMap["certInfo"].ToString();
                    certInfo = certInfo.Replace("@", "+");
                    certInfo = certInfo.Replace(" ", "+");
                    var cspName = pMap["cspName"].ToString();
                    var keyAlgorithm = pMap["keyAlgorithm"].ToString();
                    int keyLength = Convert.ToInt32(pMap["keyLength"].ToString());
                    var containerName = pMap["containerName"].ToString();
                    int certType = Convert.ToInt32(pMap["certType"].ToString());
                    var startTime = pMap["startTime"].ToString();
                    var endTime = pMap["endTime"].ToString();
                    // proID is required here alongside certInfo, and both get the '@' and space
                    // replacement before the call.
                    var proID = pMap["proID"].ToString();
                    proID = proID.Replace("@", "+");
                    proID = proID.Replace(" ", "+");
                    string interfaceType = string.Empty;
                    // keyPin is passed as text and is used only as an argument to the helper.
                    var keyPin = pMap["keyPin"].ToString();
                    // sealInfos and recordData are nested JSON. Each is turned back into text and
                    // parsed again into string maps.
                    List<Dictionary<string, string>> sealInfos = Pridevio.Utils.JsonUtil.Deserialize<List<Dictionary<string, string>>>(pMap["sealInfos"].ToString());
                    Dictionary<string, string> recordMap = Pridevio.Utils.JsonUtil.Deserialize<Dictionary<string, string>>(pMap["recordData"].ToString());
                    string sealSignType = string.Empty;
                    // ContainsKey itself does not throw here. The catch covers a key that is
                    // present with a null value, whose ToString fails; that case falls back to the
                    // unencrypted type as if the key were absent.
                    try
                    {
                        if (pMap.ContainsKey("sealSignType"))
                        {
                            sealSignType = pMap["sealSignType"].ToString();
                        }
                        else
                        {
                            sealSignType = ((int)Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr).ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("无此参数" + ex);
                        sealSignType = ((int)Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr).ToString();
                    }
                    // interfaceType defaults to "1". It is later converted with Convert.ToInt32
                    // and cast to InterFaceType. Non-numeric text throws and reaches the outer
                    // catch, while an integer outside the enum is cast without error.
                    try
                    {
                        if (pMap.ContainsKey("interfaceType"))
                        {
                            interfaceType = pMap["interfaceType"].ToString();
                        }
                        else
                        {
                            interfaceType = "1";
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("无此参数" + ex);
                        interfaceType = "1";
                    }
                    // sealSignType is compared with the enum's integer value written as text, so a
                    // request must send a digit string. A value that matches neither type skips
                    // both calls, and the empty resultStr is returned.
                    string sealSignTypeNoEncSealStr = ((int)Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr).ToString();
                    string sealSignTypeEncSealStr = ((int)Pridevio.Entities.UtcEnums.SealSignType.EncSealStr).ToString();
                    if (sealSignType == sealSignTypeNoEncSealStr)
                    {
                        // Both branches pass the same arguments; only the SealSignType value
                        // differs.
                        resultStr = licCert.SetLicCertSeal(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, startTime, endTime, proID, keyPin, sealInfos, recordMap, Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr, (Pridevio.Entities.UtcEnums.InterFaceType)Convert.ToInt32(interfaceType));
                    }
                    else if (sealSignType == sealSignTypeEncSealStr)
                    {
                        resultStr = licCert.SetLicCertSeal(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, startTime, endTime, proID, keyPin, sealInfos, recordMap, Pridevio.Entities.UtcEnums.SealSignType.EncSealStr, (Pridevio.Entities.UtcEnums.InterFaceType)Convert.ToInt32(interfaceType));
                    }
                    // resultStr, not baseRet, is returned. If this parse throws, the catch below
                    // returns an error result in place of resultStr.
                    baseRet = UTCFn.DeserializeJson<Pridevio.Entities.UtcResult>(resultStr);
                    return resultStr;
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("导入授权，证书，印章：" + ex);
                // Exceptions from the helper, from the nested JSON parses and from the integer
                // conversions all end here with one log tag.
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 设置证书、证书授权信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string SetLicCert(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {

                // These are the keys of SetLicCertSeal without sealInfos. sealSignType and
                // interfaceType are not read by this method.
                ParmArry = new string[] { "certInfo", "cspName", "keyAlgorithm", "keyLength", "containerName", "certType", "startTime", "endTime", "proID", "keyPin", "recordData" };
                System.Collections.Generic.Dictionary<string, Object> pMap = UTConvert.DeserializeStrToDictionary<string, Object>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var certInfo = pMap["certInfo"].ToString();
                    certInfo = certInfo.Replace("@", "+");
                    certInfo = certInfo.Replace(" ", "+");
                    var cspName = pMap["cspName"].ToString();
                    var keyAlgorithm = pMap["keyAlgorithm"].ToString();
                    int keyLength = Convert.ToInt32(pMap["keyLength"].ToString());
                    var containerName = pMap["containerName"].ToString();
                    int certType = Convert.ToInt32(pMap["certType"].ToString());
                    var startTime = pMap["startTime"].ToString();
                    var endTime = pMap["endTime"].ToString();
                    var proID = pMap["proID"].ToString();
                    proID = proID.Replace("@", "+");
                    proID = proID.Replace(" ", "+");
                    var keyPin = pMap["keyPin"].ToString();
                    Dictionary<string, string> recordMap = Pridevio.Utils.JsonUtil.Deserialize<Dictionary<string, string>>(pMap["recordData"].ToString());
                    // The seal-free Service.SetLicCertSeal is used, and its result string is
                    // returned as is.
                    var result = tfs.SetLicCertSeal(certInfo, cspName, keyAlgorithm, keyLength, containerName,
                                        certType, startTime, endTime, proID, keyPin, recordMap);
                    // As in SetLicCertSeal, the parse into baseRet does not change what is
                    // returned; if it throws, the catch answers with an error instead.
                    baseRet = UTCFn.DeserializeJson<Pridevio.Entities.UtcResult>(result);
                    return result;
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("导入授权，证书：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }
        /// <summary>
        /// 删除证书、证书授权信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string DelCertInfo(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {
                // Both dn and pin are required.
                ParmArry = new string[] { "dn", "pin" };
                System.Collections.Generic.Dictionary<string, string> pMap = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var pin = pMap["pin"].ToString();
                    var dn = pMap["dn"].ToString();
                    // The arguments go in dn, pin order, the reverse of the order the two keys are
                    // read above.
                    return tfs.DelCertInfo(dn, pin);
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("删除证书：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }


        /// <summary>
        /// 重新导入证书、证书授权信息
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string AlterCert(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {
                // Besides the import keys of SetCertInfo, dn, pin and the licence times are
                // required.
                ParmArry = new string[] { "certInfo", "cspName", "keyAlgorithm", "keyLength", "containerName", "certType", "recordData", "dn", "pin", "startTime", "endTime" };
                System.Collections.Generic.Dictionary<string, Object> pMap = UTConvert.DeserializeStrToDictionary<string, Object>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var certInfo = pMap["certInfo"].ToString();
                    certInfo = certInfo.Replace("@", "+");
                    certInfo = certInfo.Replace(" ", "+");
                    var cspName = pMap["cspName"].ToString();
                    var keyAlgorithm = pMap["keyAlgorithm"].ToString();
                    int keyLength = Convert.ToInt32(pMap["keyLength"].ToString());
                    var containerName = pMap["containerName"].ToString();
                    int certType = Convert.ToInt32(pMap["certType"].ToString());
                    Dictionary<string, string> recordMap = Pridevio.Utils.JsonUtil.Deserialize<Dictionary<string, string>>(pMap["recordData"].ToString());
                    var pin = pMap["pin"].ToString();
                    var dn = pMap["dn"].ToString();
                    var startTime = pMap["startTime"].ToString();
                    var endTime = pMap["endTime"].ToString();
                    // recordMap sits between certType and dn in this call, while SetLicCert passes
                    // it last, so the argument order differs between the two.
                    var result = tfs.AlterCert(certInfo, cspName, keyAlgorithm, keyLength, containerName,
                                     certType, recordMap, dn, pin, startTime, endTime);
                    baseRet = UTCFn.DeserializeJson<Pridevio.Entities.UtcResult>(result);
                    return result;
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                // AlterCert, AlterLicSealCert, RenewCert and DelCertInfo all log under the same
                // tag, so the stack trace is what tells them apart.
                logger.Error("删除证书：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 重新导入证书、印章
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string AlterLicSealCert(string parmStr)
        {
            // UTChangeCert does the work. This method only chooses the seal sign type and passes
            // the parsed values to it.
            UTChangeCert alterLicCert = new UTChangeCert();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {
                // The seal list key is "sealInfo" here, singular, while SetLicCertSeal reads
                // "sealInfos".
                ParmArry = new string[] { "certInfo", "cspName", "keyAlgorithm", "keyLength", "containerName", "certType", "recordData", "dn", "pin", "startTime", "endTime", "sealInfo" };
                System.Collections.Generic.Dictionary<string, Object> pMap = UTConvert.DeserializeStrToDictionary<string, Object>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var certInfo = pMap["certInfo"].ToString();
                    certInfo = certInfo.Replace("@", "+");
                    certInfo = certInfo.Replace(" ", "+");
                    var cspName = pMap["cspName"].ToString();
                    var keyAlgorithm = pMap["keyAlgorithm"].ToString();
                    int keyLength = Convert.ToInt32(pMap["keyLength"].ToString());
                    var containerName = pMap["containerName"].ToString();
                    int certType = Convert.ToInt32(pMap["certType"].ToString());
                    Dictionary<string, string> recordMap = Pridevio.Utils.JsonUtil.Deserialize<Dictionary<string, string>>(pMap["recordData"].ToString());
                    var pin = pMap["pin"].ToString();
                    var dn = pMap["dn"].ToString();
                    var startTime = pMap["startTime"].ToString();
                    var endTime = pMap["endTime"].ToString();
                    // The seal list is parsed as a list of string maps, so each seal entry must be
                    // a flat JSON object of text values.
                    List<Dictionary<string, string>> sealInfos = Pridevio.Utils.JsonUtil.Deserialize<List<Dictionary<string, string>>>(pMap["sealInfo"].ToString());
                    string sealSignType = string.Empty;
                    // A request without sealSignType throws KeyNotFoundException on this lookup.
                    // The catch is therefore the normal path for such requests: it logs and falls
                    // back to the unencrypted type.
                    try
                    {
                        sealSignType = pMap["sealSignType"].ToString();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("无此参数" + ex);
                        // The fallback is the enum member's name, such as "NoEncSealStr", which
                        // the next condition accepts through its name comparison.
                        sealSignType = Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr.ToString();
                    }
                    // Here sealSignType is compared with the enum member names and also with their
                    // integer values as in SetLicCertSeal. Text that matches neither branch leaves
                    // resultStr empty.
                    if (sealSignType == Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr.ToString() || sealSignType == ((int)Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr).ToString())
                    {
                        resultStr = alterLicCert.AlterLicSealCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, recordMap, dn, pin, startTime, endTime, sealInfos, Pridevio.Entities.UtcEnums.SealSignType.NoEncSealStr);
                    }
                    else if (sealSignType == Pridevio.Entities.UtcEnums.SealSignType.EncSealStr.ToString() || sealSignType == ((int)Pridevio.Entities.UtcEnums.SealSignType.EncSealStr).ToString())
                    {
                        resultStr = alterLicCert.AlterLicSealCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, recordMap, dn, pin, startTime, endTime, sealInfos, Pridevio.Entities.UtcEnums.SealSignType.EncSealStr);
                    }
                    // The helper's text is returned as is. A parse failure here switches the
                    // response to the error from the catch.
                    baseRet = UTCFn.DeserializeJson<Pridevio.Entities.UtcResult>(resultStr);
                    return resultStr;
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("删除证书：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 证书续期
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string RenewCert(string parmStr)
        {
            privedor.Service tfs = new privedor.Service();
            Pridevio.Utils.PRIDEVIOServices comm = new Pridevio.Utils.PRIDEVIOServices();
            Pridevio.Entities.UtcResult baseRet = new Pridevio.Entities.UtcResult();
            string[] ParmArry = null;
            String resultStr = string.Empty;
            try
            {
                // Takes the same required keys as AlterCert.
                ParmArry = new string[] { "certInfo", "cspName", "keyAlgorithm", "keyLength", "containerName", "certType", "recordData", "dn", "pin", "startTime", "endTime" };
                System.Collections.Generic.Dictionary<string, Object> pMap = UTConvert.DeserializeStrToDictionary<string, Object>(parmStr);
                if (UTCFn.checkParams(pMap,ParmArry))
                {
                    var certInfo = pMap["certInfo"].ToString();
                    certInfo = certInfo.Replace("@", "+");
                    certInfo = certInfo.Replace(" ", "+");
                    var cspName = pMap["cspName"].ToString();
                    var keyAlgorithm = pMap["keyAlgorithm"].ToString();
                    int keyLength = Convert.ToInt32(pMap["keyLength"].ToString());
                    var containerName = pMap["containerName"].ToString();
                    int certType = Convert.ToInt32(pMap["certType"].ToString());
                    Dictionary<string, string> recordMap = Pridevio.Utils.JsonUtil.Deserialize<Dictionary<string, string>>(pMap["recordData"].ToString());
                    var pin = pMap["pin"].ToString();
                    var dn = pMap["dn"].ToString();
                    var startTime = pMap["startTime"].ToString();
                    var endTime = pMap["endTime"].ToString();
                    // The last argument is an empty string literal that no request key feeds; the
                    // other arguments follow AlterCert's order.
                    return tfs.RenewCert(certInfo, cspName, keyAlgorithm, keyLength, containerName,
                                    certType, recordMap, dn, pin, startTime, endTime, "");
                }
                else
                {
                    baseRet = UTConvert.ToErrRet(Pridevio.Entities.UtcErrs.ErrCode.E0x03000001, "");
                    return UTCFn.SerializeToJson(baseRet);
                }
            }
            catch (Exception ex)
            {
                logger.Error("删除证书：" + ex);
                return comm.HandleException(ex, out baseRet);
            }
        }

        /// <summary>
        /// 获取电子章、手签个数
        /// </summary>
        /// <param name="parmStr">请求参数</param>
        /// <returns></returns>
        public string GetKeyCount(string parmStr)
        {
            var parmStrDecry = string.Empty;
            // Same shape as GetKeyID: the count comes back as Service's string, not parsed and not
            // wrapped in a UtcResult.
            privedor.Service tfs = new privedor.Service();
            // parmStr is not read. There is no try/catch, so an exception from Service reaches the
            // caller.
            return tfs.GetKeyCount();
        }
    }
}
