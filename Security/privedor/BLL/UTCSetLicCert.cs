/*
 * Writes a product license, a certificate and, in most overloads, seal data onto a key device,
 * through five overloads of SetLicCertSeal that differ in how seal data arrives and how the result
 * is returned. Each overload first rejects empty required arguments with error E0x03000001. It
 * then selects a slot with GetSelectedSlot(keyPin) and stores it in the shared static
 * privedor.Service._selectedSlot, which later steps read. Next it runs the license step
 * (SetAllLic), the certificate step (SetCert) and the seal step, in an order that varies by
 * overload, and a failed step ends the call. The string overloads end every run inside their try
 * block with UTCServices.LogoutSlot and DisposeLibrary, while the overload that takes a slot
 * leaves those calls to its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRio;
using Pridevio.Utils;
using Pridevio.Cores;
using Net.Pkcs11Admin;
using Newtonsoft.Json.Linq;
using Pridevio.Entities;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCAuth = Pridevio.Cores.PRIDEVIOAuth;
using UTCRemote = Pridevio.Cores.PRIDEVIORemote;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace PriveDor.BLL
{
    /// <summary>
    /// Holds no per-instance state: every call builds fresh helper objects, and the only data
    /// shared between calls are the static logger and the static slot field
    /// privedor.Service._selectedSlot.
    /// </summary>
    class UTCSetLicCert
    {
        /// <summary>
        /// One logger instance shared by all overloads; SKF-path initialization errors go to
        /// Globals.logger instead.
        /// </summary>
        static Pridevio.Utils.NLog.NLogger logger = Pridevio.Utils.NLog.NLogger.GetInstance(); //引入日志记录
        /// <summary>
        /// 授权证书印章处理
        /// </summary>
        /// <param name="saveType">是否保存录制数据</param>
        /// <param name="certInfo">证书链Base64编码</param>
        /// <param name="cspName">算法库名称</param>
        /// <param name="keyAlgorithm">密钥算法</param>
        /// <param name="keyLength">密钥长度</param>
        /// <param name="containerName">容器名称</param>
        /// <param name="certType">证书类型</param>
        /// <param name="startTime">有效期起始时间</param>
        /// <param name="endTime">有效期结束时间</param>
        /// <param name="proID">授权产品ID</param>
        /// <param name="keyPin">密码</param>
        /// <param name="sealInfos">印章信息</param>
        /// <param name="recordData"></param>
        /// <returns></returns>
        public string SetLicCertSeal(string saveType, string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType, string startTime, string endTime, string proID, string keyPin, JArray sealInfos, Dictionary<string, string> recordData)
        {
            // Starts empty; only the success branches set Code to "0", and error branches replace
            // the whole object with the formatted error.
            Return result = new Return();
            UTCServices utcapi = new UTCServices();
            UTCRemote remote = new UTCRemote();
            UTCAuth auth = new UTCAuth();
            UTCert cert = new UTCert();
            Pridevio.Cores.ZalneLio seal = new Pridevio.Cores.ZalneLio();
            // Seeded from the shared field but overwritten by GetSelectedSlot before the seal step
            // reads it, so the seal step always gets the slot selected in this call.
            Pkcs11Slot selectedSlot = privedor.Service._selectedSlot;

            // These checks return before the try block, so a rejected call never reaches the
            // finally and never calls LogoutSlot or DisposeLibrary; the first failing check wins,
            // all with code E0x03000001.
            if (startTime == null || startTime.Equals(string.Empty))
            {
                logger.Error("授权开始时间为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return UTCFn.SerializeToJson(result);
            }

            if (endTime == null || endTime.Equals(string.Empty))
            {
                logger.Error("授权结束时间为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return UTCFn.SerializeToJson(result);
            }

            if (proID == null || proID.Equals(string.Empty))
            {
                logger.Error("授权码为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return UTCFn.SerializeToJson(result);
            }

            // An empty JArray is rejected the same way as a null one, so at least one seal entry
            // is required.
            if (sealInfos == null || sealInfos.Count <= 0)
            {
                logger.Error("印章ID为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return UTCFn.SerializeToJson(result);
            }

            // The PIN is needed both to select the slot and later by SetCert, so an empty one
            // stops the call before the device is touched.
            if (keyPin == null || keyPin.Equals(string.Empty))
            {
                logger.Error("印章名称为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return UTCFn.SerializeToJson(result);
            }

            // Each step below has its own catch that turns an exception into a JSON error through
            // HandleException and returns at once. The outer catch therefore only sees exceptions
            // thrown outside those blocks, and the finally runs after every return inside.
            try
            {
                try
                {
                    // The slot is kept in the local variable for SaveSealOrSign and also published
                    // to the shared field so that other components reading
                    // privedor.Service._selectedSlot use the same slot.
                    selectedSlot = utcapi.GetSelectedSlot(keyPin);
                    privedor.Service._selectedSlot = selectedSlot;
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                try
                {
                    // Only this overload passes the caller's saveType through; the others pass an
                    // empty string. A false result becomes code E0x03000003 rather than an
                    // exception.
                    if (!auth.SetAllLic(proID, startTime, endTime, UTCAuth.compname, saveType))
                    {
                        logger.Error("写入预处理数据失败");
                        result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000003);
                        return UTCFn.SerializeToJson(result);
                    }
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                // If SetCert throws, the catch returns before cc is inspected, so this default
                // instance is only read when SetCert returned normally.
                Return cc = new Return();
                try
                {
                    cc = cert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, keyPin);
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                // A non-"0" code from SetCert is returned unchanged, so the caller sees the
                // certificate step's own error. The seal step is skipped, and nothing here
                // reverses the license already written.
                if(cc.Code != "0")
                {
                    return cc.SerializeToJson();
                }

                try
                {
                    // In this overload the seal step runs last and receives the selected slot and
                    // the certificate chain together with the JArray, unlike the list overloads,
                    // which call SetSealOrSign with the seal list only.
                    if (seal.SaveSealOrSign(selectedSlot, sealInfos, certInfo))
                    {
                        result.Code = "0";
                        result.Result = "success";
                        return result.SerializeToJson();
                    }
                    else
                    {
                        logger.Error("写入章数据失败");
                        result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000003);
                        return result.SerializeToJson();
                    }
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }
            }
            catch (Exception e)
            {
                // Reached only for exceptions raised outside the inner try blocks, such as during
                // serialization of the success result.
                logger.Error(utcapi);
                return utcapi.HandleException(e, out result);
            }
            finally
            {
                // Runs after every path inside the try, success included, so each call ends with
                // the slot logged out and the library released; a later call needs its own
                // GetSelectedSlot.
                UTCServices.LogoutSlot();
                UTCServices.DisposeLibrary();
            }
        }

        /// <summary>
        /// 授权证书接口，主要方便UTCOM、EXCEL等调用
        /// </summary>
        /// <param name="certInfo"></param>
        /// <param name="cspName"></param>
        /// <param name="keyAlgorithm"></param>
        /// <param name="keyLength"></param>
        /// <param name="containerName"></param>
        /// <param name="certType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="proID"></param>
        /// <param name="keyPin"></param>
        /// <param name="recordData"></param>
        /// <returns></returns>
        internal string SetLicCertSeal(string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType, string startTime, string endTime, string proID, string keyPin, Dictionary<string, string> recordData)
        {
            // Certificate-only variant: it takes no seal data and performs only slot selection,
            // the license step and the certificate step, in that order.
            Return result = new Return();
            UTCServices utcapi = new UTCServices();
            UTCRemote remote = new UTCRemote();
            UTCAuth auth = new UTCAuth();
            UTCert cert = new UTCert();
            Pridevio.Cores.ZalneLio seal = new Pridevio.Cores.ZalneLio();

            if (startTime == null || startTime.Equals(string.Empty))
            {
                logger.Error("授权开始时间为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }

            if (endTime == null || endTime.Equals(string.Empty))
            {
                logger.Error("授权结束时间为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }

            if (proID == null || proID.Equals(string.Empty))
            {
                logger.Error("授权码为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }

            // There is no seal check here because this overload never writes seal data.
            if (keyPin == null || keyPin.Equals(string.Empty))
            {
                logger.Error("密码为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }

            try
            {
                try
                {
                    // Only the shared field is updated; nothing in this method reads the slot back
                    // directly.
                    privedor.Service._selectedSlot = utcapi.GetSelectedSlot(keyPin);
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                try
                {
                    // saveType is always an empty string here, so the license step behaves as for
                    // an ordinary write.
                    if (!auth.SetAllLic(proID, startTime, endTime, UTCAuth.compname, ""))
                    {
                        logger.Error("写入预处理数据失败");
                        result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000003);
                        return result.SerializeToJson();
                    }
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                Return cc = new Return();
                try
                {
                    cc = cert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, keyPin);
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                // As in the other overloads, a certificate error code is passed straight back as
                // JSON instead of being mapped to E0x03000003.
                if (cc.Code != "0")
                {
                    return cc.SerializeToJson();
                }

                // Success is reported only after both the license and the certificate steps have
                // completed.
                result.Code = "0";
                result.Result = "success";
                return result.SerializeToJson();
            }
            catch (Exception e)
            {
                logger.Error(utcapi);
                return utcapi.HandleException(e, out result);
            }
            finally
            {
                UTCServices.LogoutSlot();
                UTCServices.DisposeLibrary();
            }
        }

        /// <summary>
        /// 授权证书印章接口，主要方便UTCOM、EXCEL等调用
        /// </summary>
        /// <param name="certInfo"></param>
        /// <param name="cspName"></param>
        /// <param name="keyAlgorithm"></param>
        /// <param name="keyLength"></param>
        /// <param name="containerName"></param>
        /// <param name="certType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="proID"></param>
        /// <param name="keyPin"></param>
        /// <param name="sealInfos">印章信息，相关的字段，JOBJECT的方式传入，其余详见文档</param>
        /// <param name="recordData"></param>
        /// <returns></returns>
        public string SetLicCertSeal(string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType, string startTime, string endTime, string proID, string keyPin, List<Dictionary<string, string>> sealInfos, Dictionary<string, string> recordData, UtcEnums.SealSignType sealType = UtcEnums.SealSignType.NoEncSealStr)
        {
            // The seal list arrives as dictionaries, and the seal step runs before the certificate
            // step, so a certificate failure leaves both the license and the seal data written.
            Return result = new Return();
            UTCServices utcapi = new UTCServices();
            UTCRemote remote = new UTCRemote();
            UTCAuth auth = new UTCAuth();
            UTCert cert = new UTCert();
            // The seal writer is built with the requested SealSignType, NoEncSealStr unless the
            // caller passes another value.
            Pridevio.Cores.ZalneLio seal = new Pridevio.Cores.ZalneLio(sealType);

            if (startTime == null || startTime.Equals(string.Empty))
            {
                logger.Error("授权开始时间为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }

            if (endTime == null || endTime.Equals(string.Empty))
            {
                logger.Error("授权结束时间为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }

            if (proID == null || proID.Equals(string.Empty))
            {
                logger.Error("授权码为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }
            
            // A list with zero entries is rejected like null, with code E0x03000001.
            if (sealInfos == null || sealInfos.Count<=0)
            {
                logger.Error("印章ID为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }

            if (keyPin == null || keyPin.Equals(string.Empty))
            {
                logger.Error("印章名称为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }

            try
            {
                try
                {
                    // Same slot selection as the other overloads; a failure here returns before
                    // any license or seal data is written.
                    privedor.Service._selectedSlot = utcapi.GetSelectedSlot(keyPin);
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                try
                {
                    if (!auth.SetAllLic(proID, startTime, endTime, UTCAuth.compname, ""))
                    {
                        logger.Error("写入预处理数据失败");
                        result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000003);
                        return result.SerializeToJson();
                    }
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                try
                {
                    // The seal list is handed over without a slot or certificate argument; a false
                    // return becomes code E0x03000003.
                    if (!seal.SetSealOrSign(sealInfos))
                    {
                        logger.Error("写入章数据失败");
                        result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000003);
                        return result.SerializeToJson();
                    }
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                Return cc = new Return();
                try
                {
                    // Runs only after license and seal succeeded; its non-"0" code is returned to
                    // the caller unchanged.
                    cc = cert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, keyPin);
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                if (cc.Code != "0")
                {
                    return cc.SerializeToJson();
                }

                result.Code = "0";
                result.Result = "success";
                return result.SerializeToJson();
            }
            catch (Exception e)
            {
                logger.Error(utcapi);
                return utcapi.HandleException(e, out result);
            }
            finally
            {
                UTCServices.LogoutSlot();
                UTCServices.DisposeLibrary();
            }
        }

        /// <summary>
        /// 授权证书印章接口
        /// </summary>
        /// <param name="certInfo"></param>
        /// <param name="cspName"></param>
        /// <param name="keyAlgorithm"></param>
        /// <param name="keyLength"></param>
        /// <param name="containerName"></param>
        /// <param name="certType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="proID"></param>
        /// <param name="keyPin"></param>
        /// <param name="sealInfos">印章信息，相关的字段，JOBJECT的方式传入，其余详见文档</param>
        /// <param name="recordData"></param>
        /// <returns></returns>
        public string SetLicCertSeal(string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType, string startTime, string endTime, string proID, string keyPin, List<Dictionary<string, string>> sealInfos, Dictionary<string, string> recordData, UtcEnums.SealSignType sealType = UtcEnums.SealSignType.NoEncSealStr,UtcEnums.InterFaceType InterfaceType= UtcEnums.InterFaceType.P11)
        {
            // Adds an interface choice: SKF goes through a separate device API with its own
            // cleanup, and every other value, P11 included, takes the slot-based path below.
            Return result = new Return();
            UTCServices utcapi = new UTCServices();
            UTCRemote remote = new UTCRemote();
            UTCAuth auth = new UTCAuth();
            UTCert cert = new UTCert();
            Pridevio.Cores.ZalneLio seal = new Pridevio.Cores.ZalneLio(sealType);

            // string.IsNullOrEmpty gives the same null-or-empty test the earlier overloads spell
            // out by hand.
            if (string.IsNullOrEmpty(startTime))
            {
                logger.Error("授权开始时间为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }
            if (string.IsNullOrEmpty(endTime))
            {
                logger.Error("授权结束时间为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }
            if (string.IsNullOrEmpty(proID))
            {
                logger.Error("授权码为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }
            if (sealInfos == null || sealInfos.Count <= 0)
            {
                logger.Error("印章ID为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }
            if (string.IsNullOrEmpty(keyPin))
            {
                logger.Error("印章名称为空");
                result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001);
                return result.SerializeToJson();
            }
            // Because the second comparison already excludes P11, this test is true exactly when
            // InterfaceType is SKF.
            if (InterfaceType != UtcEnums.InterFaceType.P11 && InterfaceType == UtcEnums.InterFaceType.SKF)
            {
                // Declared outside the try so the finally can reach it; it stays null if CoreApi
                // construction throws.
                Skf.API.CoreApi skfadapi = null;
                try
                {
                    // The PIN stored in SKF_APP takes precedence, and the caller's keyPin is used
                    // only when it is null or empty; for example, a stored "" with keyPin "1234"
                    // opens the device with "1234".
                    string _keypin = Skf.SEntity.SKF_APP.KeyPin;
                    if (string.IsNullOrEmpty(_keypin))
                    {
                        _keypin = keyPin;
                    }
                    // Opened with the device and application handles held in SKF_APP; the
                    // constructor reports its status in rtn rather than by throwing.
                    skfadapi = new Skf.API.CoreApi(Skf.SEntity.SKF_APP.phdev, Skf.SEntity.SKF_APP.ppapp, _keypin);
                    try
                    {
                        // Any non-zero rtn stops the call with code E0x03000066, and the raw rtn
                        // value is logged for diagnosis.
                        if (skfadapi.rtn != 0)
                        {
                            result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000066);
                            Globals.logger.Error("初始化失败：" + skfadapi.rtn.ToString());
                            return result.SerializeToJson();
                        }
                    }
                    catch (Exception e) { return utcapi.HandleException(e, out result); }

                    try
                    {
                        // The SKF license writer takes no saveType argument, so there is no
                        // equivalent of the empty string the P11 path passes.
                        if (!auth.SetAllLic_Skf(proID, startTime, endTime, UTCAuth.compname))
                        {
                            logger.Error("写入预处理数据失败");
                            result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000003);
                            return result.SerializeToJson();
                        }
                    }
                    catch (Exception e) { return utcapi.HandleException(e, out result); }

                    try
                    {
                        // Same seal list as the P11 path, written through the SKF-specific method
                        // with its flag set to true.
                        if (!seal.SetSealOrSign_Skf(sealInfos,true))
                        {
                            logger.Error("写入章数据失败");
                            result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000003);
                            return result.SerializeToJson();
                        }
                    }
                    catch (Exception e) { return utcapi.HandleException(e, out result); }

                    Return cc = new Return();
                    try
                    {
                        // The certificate step is the same SetCert call as on the P11 path and
                        // receives the caller's keyPin, not the _keypin chosen above.
                        cc = cert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, keyPin);
                    }
                    catch (Exception e) { return utcapi.HandleException(e, out result); }

                    if (cc.Code != "0")
                    {
                        return cc.SerializeToJson();
                    }
                    // Success requires the device open plus all three writes; any earlier failure
                    // has already returned.
                    result.Code = "0";
                    result.Result = "success";
                    return result.SerializeToJson();
                }
                catch (Exception e)
                {
                    logger.Error(utcapi);
                    return utcapi.HandleException(e, out result);
                }
                finally
                {
                    // Every SKF return, success included, passes through here. The empty catch
                    // keeps a failing EndInitKey, or a null skfadapi after a constructor
                    // exception, from replacing the value being returned. The SKF branch never
                    // reaches the LogoutSlot and DisposeLibrary finally below, because that try
                    // starts after it.
                    try { skfadapi.EndInitKey(); } catch { }
                }
            }

            
            // P11 path: same license, seal and certificate order as the previous overload, with
            // one retry of slot selection.
            try
            {//插拔USBKEY兼容问题
                try
                {
                    privedor.Service._selectedSlot = utcapi.GetSelectedSlot(keyPin);
                }
                catch (Exception) {
                    // The first failure's exception is discarded and selection is tried once more;
                    // only a second failure is reported through HandleException.
                    try
                    {
                        privedor.Service._selectedSlot = utcapi.GetSelectedSlot(keyPin);
                    }
                    catch (Exception ex) { return utcapi.HandleException(ex, out result); }
                }

                try
                {
                    // Same license write as the previous overload, with an empty saveType.
                    if (!auth.SetAllLic(proID, startTime, endTime, UTCAuth.compname, ""))
                    {
                        logger.Error("写入预处理数据失败");
                        result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000003);
                        return result.SerializeToJson();
                    }
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                try
                {
                    // The seal writer was built with sealType, so the same list can be stored
                    // differently depending on that value.
                    if (!seal.SetSealOrSign(sealInfos))
                    {
                        logger.Error("写入章数据失败");
                        result = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000003);
                        return result.SerializeToJson();
                    }
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                Return cc = new Return();
                try
                {
                    cc = cert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, keyPin);
                }
                catch (Exception e) { return utcapi.HandleException(e, out result); }

                // The certificate step is last, so its failure leaves license and seal data in
                // place and returns SetCert's own code.
                if (cc.Code != "0")
                {
                    return cc.SerializeToJson();
                }
                
                result.Code = "0";
                result.Result = "success";
                return result.SerializeToJson();
            }
            catch (Exception e)
            {
                logger.Error(utcapi);
                return utcapi.HandleException(e, out result);
            }
            finally
            {
                // Applies to the P11 path only; the SKF branch returned earlier and cleaned up
                // through EndInitKey.
                UTCServices.LogoutSlot();
                UTCServices.DisposeLibrary();
            }
        }


        /// <summary>
        /// Slot-based variant: it takes an already selected slot and no PIN, returns a UtcResult
        /// object instead of JSON, and lets exceptions propagate to the caller instead of
        /// converting them.
        /// </summary>
        public UtcResult SetLicCertSeal(Pkcs11Slot _slot, string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType, string startTime, string endTime, string proID, List<Dictionary<string, string>> sealInfos, Dictionary<string, string> recordData, UtcEnums.SealSignType sealType = UtcEnums.SealSignType.NoEncSealStr)
        {
            // Errors are built with ToErrRet to match the UtcResult return type, rather than with
            // the ToFormatRet used by the string overloads.
            UtcResult result = new UtcResult();
            UTCServices utcapi = new UTCServices();
            UTCRemote remote = new UTCRemote();
            UTCAuth auth = new UTCAuth();
            UTCert cert = new UTCert();
            Pridevio.Cores.ZalneLio seal = new Pridevio.Cores.ZalneLio(sealType);

            if (startTime == null || startTime.Equals(string.Empty))
            {
                logger.Error("授权开始时间为空");
                result = UTConvert.ToErrRet(UtcErrs.ErrCode.E0x03000001);
                return result;
            }

            if (endTime == null || endTime.Equals(string.Empty))
            {
                logger.Error("授权结束时间为空");
                result = UTConvert.ToErrRet(UtcErrs.ErrCode.E0x03000001);
                return result;
            }

            if (proID == null || proID.Equals(string.Empty))
            {
                logger.Error("授权码为空");
                result = UTConvert.ToErrRet(UtcErrs.ErrCode.E0x03000001);
                return result;
            }

            // There is no PIN check because this overload has no PIN parameter and never selects a
            // slot itself.
            if (sealInfos == null || sealInfos.Count <= 0)
            {
                logger.Error("印章ID为空");
                result = UTConvert.ToErrRet(UtcErrs.ErrCode.E0x03000001);
                return result;
            }
            try
            {

                try
                {
                    // The license is written to the given slot through the slot-taking SetAllLic
                    // overload.
                    if (!auth.SetAllLic(_slot, proID, startTime, endTime, UTCAuth.compname,""))
                    {
                        logger.Error("写入预处理数据失败");
                        result = UTConvert.ToErrRet(UtcErrs.ErrCode.E0x03000003);
                        return result;
                    }
                }
                catch (Exception e) { throw e; }
                finally
                {
                    // Runs whether the license step succeeds, fails or throws. From here on, _slot
                    // holds whatever the shared field contains after SetAllLic, and the seal step
                    // uses that slot rather than the argument.
                    _slot = privedor.Service._selectedSlot;
                }
                UtcResult rr = new UtcResult();
                try
                {
                    // The seal writer returns a UtcResult. Any non-"0" code is replaced by the
                    // generic E0x03000003, so its specific code does not reach the caller.
                    rr = seal.SetSealOrSignInfo(_slot,sealInfos,true);
                    if (rr.Code!="0")
                    {
                        logger.Error("写入章数据失败");
                        result = UTConvert.ToErrRet(UtcErrs.ErrCode.E0x03000003);
                        return result;
                    }
                }
                catch (Exception e) { throw e; }

                Return cc = new Return();
                try
                {
                    // Called with an empty PIN, unlike every other overload, which forwards
                    // keyPin.
                    cc = cert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType,"");
                }
                catch (Exception e) { throw e; }

                if (cc.Code != "0")
                {
                    // Converts the certificate step's Return into a UtcResult so the caller still
                    // receives that step's code.
                    return UTConvert.ToFormatRet(cc);
                }
                result.Code = "0";
                result.Result = "success";
                return result;
            }
            catch (Exception e)
            {
                // Logs and rethrows, so callers of this overload must handle exceptions
                // themselves, unlike the string overloads, which always return JSON.
                logger.Error(utcapi);
                throw e;
            }
            finally
            {
                // Publishes the slot used for the seal step back to the shared field. This
                // overload calls neither LogoutSlot nor DisposeLibrary and forces a garbage
                // collection instead.
                privedor.Service._selectedSlot = _slot;
                GC.Collect();
            }
        }
    }
}
