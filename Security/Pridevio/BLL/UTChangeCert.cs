/*
 * Replaces the certificate on a PKCS#11 token and, in two of the three entry points, writes seal
 * data before it. Each entry point reads the NeedSetCert profile value first, then checks its
 * parameters and sets the license time. It then rejects a certificate whose subject already
 * resolves to a signer certificate, writes the new one through UTCert.SetCert, and calls
 * DelOldCert with that certificate's serial number. The two string-returning methods log into a
 * slot by PIN, store it in the shared privedor.Service._selectedSlot, and log out and dispose the
 * library in finally. The overload that takes a slot returns a PridevioResult and writes its slot
 * back to that shared field instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Net.Pkcs11Admin;
using TorbeRio;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
using static Pridevio.Entities.UtcEnums;
using privedor;
using PridevioResult = Pridevio.Entities.UtcResult;
using PridevioErrs = Pridevio.Entities.UtcErrs;

namespace Pridevio.BLL
{
    /// <summary>
    /// 变更证书，不修改印章，
    /// 2018年12月4日 变更证书时候同时变更印章
    /// </summary>
    class UTChangeCert
    {
        /// <param name="certInfo">证书信息</param>
        public string AlterCert(string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType, Dictionary<string, string> recordData
            , string dn, string pin, string startTime, string endTime)
        {
            var pridevioServices = new PRIDEVIOServices();

            var pridevioRemote = new PRIDEVIORemote();

            var pridevioAuth = new PRIDEVIOAuth();

            var utcert = new UTCert();

            // Starts as whatever slot the shared field holds. It is replaced by the logged-in slot
            // once login succeeds, and DelOldCert later works on it.
            Net.Pkcs11Admin.Pkcs11Slot slot = privedor.Service._selectedSlot;

            PridevioResult pridevioRes = new PridevioResult();

            // The caller's certType is overwritten here, so every call proceeds as type 1. The
            // 1-or-2 check below therefore always passes, and SetCert always receives 1.
            certType = 1;//增加在线制章功能，不能变更双证书用户（双证书暂时可以为了保证双证书只能更新为单证书）

            try
            {
                // Only element 0 of the profile array is read. A null or empty value gives
                // E0x03000056. An array with no elements throws at the index and ends in the outer
                // catch.
                string[] needSetCert = TorbeRio.PRIDEVIOEnDe.readProfile("Cert", "NeedSetCert");

                bool timeSet = false;

                if (string.IsNullOrEmpty(needSetCert[0]))
                {
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000056);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                // This is a case-sensitive substring test, so "False" does not match while any
                // value containing "false" does. Such a value returns code "0" without touching
                // the token, and the finally block still logs out and disposes the library.
                if (needSetCert[0].Contains("false"))
                {
                    pridevioRes.Code = "0";
                    pridevioRes.Result = "success";
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                #region 参数初始化检查
                //授权起始时间
                if (startTime == null || startTime.Equals(String.Empty))
                {
                    // Every parameter check returns the same code, E0x03000001, so only the log
                    // text shows which one failed. The first failing check in this order wins, and
                    // a missing dn logs nothing.
                    logger.Error("授权开始时间为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (pin == null || pin.Equals(String.Empty))
                {
                    logger.Error("PIN为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                //授权结束时间
                if (endTime == null || endTime.Equals(String.Empty))
                {
                    logger.Error("授权结束时间为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                //证书
                if (certInfo == null || certInfo.Equals(String.Empty))
                {
                    logger.Error("证书内容为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (cspName == null || cspName.Equals(String.Empty))
                {
                    logger.Error("csp内容为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (keyAlgorithm == null || keyAlgorithm.Equals(String.Empty))
                {
                    logger.Error("算法内容为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                // Only 1024, 2048, 4096 and 256 are accepted. Any other length, such as 3072, is
                // logged and returns E0x03000001.
                switch (keyLength)
                {
                    case 1024:
                        break;

                    case 2048:
                        break;

                    case 4096:
                        break;

                    case 256:
                        break;

                    default:
                        logger.Error("密钥长度不正确:" + keyLength.ToString());
                        pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                        return PRIDEVIOFn.SerializeToJson(pridevioRes);

                }

                if (containerName == null || containerName.Equals(String.Empty))
                {
                    logger.Error("证书容器为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (certType != 1 && certType != 2)
                {
                    logger.Error("证书类型不能为空:" + certType.ToString());
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (dn == null || dn.Equals(""))
                {
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                #endregion

                //登陆设备
                try
                {
                    // GetSelectedSlot logs in with the PIN. The slot is published to the shared
                    // field so code that reads privedor.Service._selectedSlot sees the logged-in
                    // slot. Any failure is turned into the returned JSON by HandleException, which
                    // also fills pridevioRes.
                    slot = pridevioServices.GetSelectedSlot(pin);

                    privedor.Service._selectedSlot = slot;
                }
                catch (Exception ex)
                {
                    return pridevioServices.HandleException(ex, out pridevioRes);
                }

                //设置结束时间和下次时间
                try
                {
                    // The license time is set before any certificate work. A false result gives
                    // E0x03000058, and the token has not yet been changed at that point.
                    timeSet = pridevioAuth.SetLicTime(startTime, endTime, PRIDEVIOAuth.compname);
                }
                catch (Exception e)
                {
                    return pridevioServices.HandleException(e, out pridevioRes);
                }



                if (!timeSet)
                {
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000058);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                //制作证书

                string certID = string.Empty;

                try
                {
                    logger.Error("certinfo:" + certInfo);

                    // certInfo must be the Base64 of an encoded certificate. Bad Base64 or bad
                    // certificate bytes throw here and reach the catch below, which logs the error
                    // and hands it to HandleException.
                    X509Certificate2 x509Certnew = new X509Certificate2(Convert.FromBase64String(certInfo));
                    var subjectname = x509Certnew.SubjectName.Name;

                    // If a signer certificate with the same subject name is already found, the
                    // change stops with E0x03000053 before anything is written.
                    if (PRIDEVIOServices.GetSignerCertByDN(subjectname, false) != null)
                    {
                        pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000053);
                        return PRIDEVIOFn.SerializeToJson(pridevioRes);
                    }

                    // SetCert receives the PIN that was used for login. Any code other than "0" is
                    // serialized straight from the TorbeRio.Return rather than converted to a
                    // PridevioResult.
                    TorbeRio.Return ress = utcert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, pin);

                    if (ress.Code != "0")
                    {
                        return PRIDEVIOFn.SerializeToJson(ress);
                    }

                }
                catch (Exception e)
                {
                    logger.Error("制作证书：" + e.ToString());
                    return pridevioServices.HandleException(e, out pridevioRes);
                }

                //删除旧证书

                bool sameCert = false;

                try
                {
                    // certInfo is decoded again, so the serial number passed to DelOldCert belongs
                    // to the certificate just written by SetCert.
                    X509Certificate2 oldCert = new X509Certificate2(Convert.FromBase64String(certInfo));

                    // Uses the slot obtained at login. An exception is only logged and leaves
                    // sameCert false.
                    sameCert = utcert.DelOldCert(slot, oldCert.SerialNumber);
                }
                catch(Exception e)
                {
                    logger.Error(e.ToString());
                }

                // A false result or a swallowed exception from DelOldCert gives E0x03000019, even
                // though SetCert has already succeeded by this point.
                if (!sameCert)
                {
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000019);

                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                pridevioRes = UTConvert.ToSuccessRet("success");

                return PRIDEVIOFn.SerializeToJson(pridevioRes);

            }
            catch (Exception e)
            {
                logger.Error("制作证书：" + e.ToString());
                return pridevioServices.HandleException(e, out pridevioRes);
            }
            finally
            {
                // Runs on every exit path, including the early validation returns and the
                // NeedSetCert "false" shortcut, so each call ends with the slot logged out and the
                // library disposed.
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
            }

        }

        /// <summary>
        /// 变更证书和印章
        /// </summary>
        public string AlterLicSealCert(string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType, Dictionary<string, string> recordData
            , string dn, string pin, string startTime, string endTime, List<Dictionary<string, string>> jarrs, SealSignType sealType = SealSignType.NoEncSealStr)
        {
            var pridevioServices = new PRIDEVIOServices();

            var pridevioRemote = new PRIDEVIORemote();

            var pridevioAuth = new PRIDEVIOAuth();

            var utcert = new UTCert();

            Net.Pkcs11Admin.Pkcs11Slot slot = privedor.Service._selectedSlot;

            PridevioResult pridevioRes = new PridevioResult();
            
            // As in AlterCert, the argument is replaced by 1, so the certificate-type check cannot
            // fail and SetCert always gets type 1.
            certType = 1;//增加在线制章功能，不能变更双证书用户（双证书暂时不能变更为单证书）

            try
            {
                string[] needSetCert = TorbeRio.PRIDEVIOEnDe.readProfile("Cert", "NeedSetCert");

                bool timeSet = false;

                if (string.IsNullOrEmpty(needSetCert[0]))
                {
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000056);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (needSetCert[0].Contains("false"))
                {
                    // Unlike AlterCert, the shortcut result is built through ToSuccessRet rather
                    // than by setting Code and Result by hand.
                    pridevioRes = UTConvert.ToSuccessRet("success");
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                #region 参数初始化检查
                //授权起始时间
                if (startTime == null || startTime.Equals(String.Empty))
                {
                    logger.Error("授权开始时间为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (pin == null || pin.Equals(String.Empty))
                {
                    logger.Error("PIN为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                //授权结束时间
                if (endTime == null || endTime.Equals(String.Empty))
                {
                    logger.Error("授权结束时间为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                //证书
                if (certInfo == null || certInfo.Equals(String.Empty))
                {
                    logger.Error("证书内容为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (cspName == null || cspName.Equals(String.Empty))
                {
                    logger.Error("csp内容为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (keyAlgorithm == null || keyAlgorithm.Equals(String.Empty))
                {
                    logger.Error("算法内容为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                switch (keyLength)
                {
                    case 1024:
                        break;

                    case 2048:
                        break;

                    case 4096:
                        break;

                    case 256:
                        break;

                    default:
                        logger.Error("密钥长度不正确:" + keyLength.ToString());
                        pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                        return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (containerName == null || containerName.Equals(String.Empty))
                {
                    logger.Error("证书容器为空");
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (certType != 1 && certType != 2)
                {
                    logger.Error("证书类型不能为空:" + certType.ToString());
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                if (dn == null || dn.Equals(""))
                {
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }


                #endregion

                

                //登陆设备
                try
                {
                    // This is the same PIN login as in AlterCert. The slot it returns is the one
                    // DelOldCert uses at the end.
                    slot = pridevioServices.GetSelectedSlot(pin);

                    privedor.Service._selectedSlot = slot;
                }
                catch (Exception ex)
                {
                    return pridevioServices.HandleException(ex, out pridevioRes);
                }

                //设置结束时间和下次时间
                try
                {

                    timeSet = pridevioAuth.SetLicTime(startTime, endTime, PRIDEVIOAuth.compname);
                }
                catch (Exception e)
                {
                    return pridevioServices.HandleException(e, out pridevioRes);
                }

                if (!timeSet)
                {
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000058);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                //制作证书

                string certID = string.Empty;

                try
                {

                    logger.Error("certinfo:" + certInfo);
                    
                    // Only the duplicate-subject check happens inside this try. SetCert is called
                    // later, after the seal data has been written.
                    X509Certificate2 x509Certnew = new X509Certificate2(Convert.FromBase64String(certInfo));
                    var subjectname = x509Certnew.SubjectName.Name;

                    if (PRIDEVIOServices.GetSignerCertByDN(subjectname,false) != null)
                    {
                        pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000053);

                        return PRIDEVIOFn.SerializeToJson(pridevioRes);
                    }
                    

                }catch(Exception ex)
                {
                    logger.Error("解析证书的时候出错了");

                    return pridevioServices.HandleException(ex, out pridevioRes);
                }

                #region 制章数据
                

                // sealType defaults to NoEncSealStr when the caller omits it, and it decides how
                // ZalneLio handles the entries in jarrs.
                Pridevio.Cores.ZalneLio zalneLio = new Pridevio.Cores.ZalneLio(sealType);

                bool ret = false;

                try
                {
                    // Seal data is written after login and the license-time update but before the
                    // certificate. If SetCert or DelOldCert fails afterwards, the seal data is
                    // already on the token.
                    ret = zalneLio.SetSealOrSign(jarrs, false);

                }
                catch (Exception e)
                {
                    
                    return pridevioServices.HandleException(e, out pridevioRes);
                }

                // SetSealOrSign reports failure as false, which maps to E0x03000003. Its
                // exceptions go through HandleException instead.
                if (!ret)
                {
                    logger.Error("写入章数据失败");

                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000003);
                    return PRIDEVIOFn.SerializeToJson(pridevioRes);

                }

                logger.Error("制章成功，下面操作证书");
                #endregion
              
                
                try
                {
                    // From this point the steps are the same as in AlterCert: SetCert with the
                    // PIN, then DelOldCert with the new certificate's serial number.
                    TorbeRio.Return ress = utcert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, pin);

                    if (ress.Code != "0")
                    {
                        return PRIDEVIOFn.SerializeToJson(ress);
                    }

                }
                catch (Exception e)
                {
                    logger.Error("制作证书：" + e.ToString());

                    return pridevioServices.HandleException(e, out pridevioRes);
                }
                
                //删除旧证书
                bool sameCert = false;

                try
                {
                    X509Certificate2 oldCert = new X509Certificate2(Convert.FromBase64String(certInfo));

                    sameCert = utcert.DelOldCert(slot, oldCert.SerialNumber);
                }
                catch(Exception e)
                {
                    logger.Error(e.ToString());
                }

                // Both a false return and a logged exception from DelOldCert end here with
                // E0x03000019.
                if(!sameCert)
                {
                    pridevioRes = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000019);

                    return PRIDEVIOFn.SerializeToJson(pridevioRes);
                }

                pridevioRes = UTConvert.ToSuccessRet("success");

                return PRIDEVIOFn.SerializeToJson(pridevioRes);

            }
            catch (Exception e)
            {
                logger.Error("制作证书：" + e.ToString());
                return pridevioServices.HandleException(e, out pridevioRes);
            }
            finally
            {
                // Runs on every return path, just as in AlterCert, so the token is logged out even
                // after a successful seal write.
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
            }

        }


        /// <summary>
        /// This variant works without a PIN or a login and returns a PridevioResult instead of
        /// JSON. Exceptions become E0x03000000 with the exception message rather than going through
        /// HandleException. The slot is supplied by the caller, falls back to the shared slot for
        /// the seal step, and is written back to the shared field in finally.
        /// </summary>
        public PridevioResult AlterLicSealCert(Pkcs11Slot _slot,string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType, Dictionary<string, string> recordData
            , string dn, string startTime, string endTime, List<Dictionary<string, string>> jarrs, SealSignType sealType = SealSignType.NoEncSealStr)
        {
            var pridevioServices = new PRIDEVIOServices();

            var pridevioRemote = new PRIDEVIORemote();

            var pridevioAuth = new PRIDEVIOAuth();

            var utcert = new UTCert();

            // This is read once from the shared field and never reassigned. DelOldCert therefore
            // works on the slot that was selected before the call, even when _slot points
            // elsewhere.
            Net.Pkcs11Admin.Pkcs11Slot slot = privedor.Service._selectedSlot;

            PridevioResult pridevioRes = new PridevioResult();

            // As in the other methods, the caller's certType is replaced by 1.
            certType = 1;//增加在线制章功能，不能变更双证书用户（双证书暂时不能变更为单证书）

            try
            {
                string[] needSetCert = TorbeRio.PRIDEVIOEnDe.readProfile("Cert", "NeedSetCert");

                bool timeSet = false;

                // An empty or null profile value gives E0x03000056. A value containing "false"
                // returns success without any token work.
                if (string.IsNullOrEmpty(needSetCert[0]))
                {
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000056);
                }

                if (needSetCert[0].Contains("false"))
                {
                    return UTConvert.ToSuccessRet("success");
                }

                #region 参数初始化检查
                //授权起始时间
                if (startTime == null || startTime.Equals(String.Empty))
                {
                    logger.Error("授权开始时间为空");
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                }

                //授权结束时间
                if (endTime == null || endTime.Equals(String.Empty))
                {
                    logger.Error("授权结束时间为空");
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                }

                //证书
                if (certInfo == null || certInfo.Equals(String.Empty))
                {
                    logger.Error("证书内容为空");
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                }

                if (cspName == null || cspName.Equals(String.Empty))
                {
                    logger.Error("csp内容为空");
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                }

                if (keyAlgorithm == null || keyAlgorithm.Equals(String.Empty))
                {
                    logger.Error("算法内容为空");
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                }

                switch (keyLength)
                {
                    case 1024:
                        break;

                    case 2048:
                        break;

                    case 4096:
                        break;

                    case 256:
                        break;

                    default:
                        logger.Error("密钥长度不正确:" + keyLength.ToString());
                        return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                }

                if (containerName == null || containerName.Equals(String.Empty))
                {
                    logger.Error("证书容器为空");
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                }

                if (certType != 1 && certType != 2)
                {
                    logger.Error("证书类型不能为空:" + certType.ToString());
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                }

                if (dn == null || dn.Equals(""))
                {
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
                }


                #endregion

                try
                {
                    // _slot is passed exactly as given, possibly null. The fallback to the shared
                    // slot only happens later, before the seal step.
                    timeSet = pridevioAuth.SetLicTime(_slot,startTime, endTime, PRIDEVIOAuth.compname);
                }
                catch (Exception e)
                {
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, e.Message);
                }

                if (!timeSet)
                {
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000058);
                }

                //制作证书

                string certID = string.Empty;

                try
                {

                    logger.Error("certinfo:" + certInfo);

                    X509Certificate2 x509Certnew = new X509Certificate2(Convert.FromBase64String(certInfo));
                    var subjectname = x509Certnew.SubjectName.Name;

                    // A subject that already resolves to a signer certificate stops the change
                    // with E0x03000053. Decode errors are caught and returned as E0x03000000 with
                    // their message.
                    if (PRIDEVIOServices.GetSignerCertByDN(subjectname,false) != null)
                    {
                        return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000053);
                    }

                }
                catch (Exception e)
                {
                    logger.Error("解析证书的时候出错了");

                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000,e.Message);
                }

                #region 制章数据


                Pridevio.Cores.ZalneLio zalneLio = new Pridevio.Cores.ZalneLio(sealType);

                // A null _slot is replaced by the shared slot. Because _slot is then non-null,
                // finally writes that same slot back to the shared field.
                if(_slot == null)
                {
                    _slot = privedor.Service._selectedSlot;
                }
                

                PridevioResult ret = new PridevioResult();

                try
                {
                    // Unlike the overload above, this seal writer takes the slot explicitly and
                    // reports a PridevioResult. Any Code other than "0" maps to E0x03000003.
                    ret = zalneLio.SetSealOrSignInfo(_slot,jarrs,false);

                }
                catch (Exception e)
                {
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000,e.Message);
                }

                if (ret.Code != "0")
                {
                    logger.Error("写入章数据失败");

                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000003);
                }

                logger.Error("制章成功，下面操作证书");
                #endregion


                try
                {
                    // An empty PIN is passed, so SetCert has to work with whatever session the
                    // slot already has.
                    TorbeRio.Return ress = utcert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, "");

                    if (ress.Code != "0")
                    {
                        // ToFormatRet converts the TorbeRio.Return into the PridevioResult this
                        // method returns.
                        return UTConvert.ToFormatRet(ress);
                    }

                }
                catch (Exception e)
                {
                    logger.Error("制作证书：" + e.ToString());

                    return  UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000,e.Message);
                }

                //删除旧证书
                bool sameCert = false;

                try
                {
                    X509Certificate2 oldCert = new X509Certificate2(Convert.FromBase64String(certInfo));

                    // This uses the slot captured at entry, not _slot. A false result or a logged
                    // exception gives E0x03000019.
                    sameCert = utcert.DelOldCert(slot, oldCert.SerialNumber);
                }
                catch (Exception e)
                {
                    logger.Error(e.ToString());
                }

                if (!sameCert)
                {
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000019);
                }


                return UTConvert.ToSuccessRet("success");

            }
            catch (Exception e)
            {
                logger.Error("制作证书：" + e.ToString());
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, e.Message);
            }
            finally
            {
                // Nothing here logs out or disposes the library. If _slot is still null, the shared
                // field keeps its current slot.
                if (_slot != null)
                {
                    privedor.Service._selectedSlot = _slot;
                }
            }

        }


        /// <summary>
        /// One static logger is shared by every instance. Progress messages such as the
        /// seal-success line are also written at error level.
        /// </summary>
        static NLogger logger = NLogger.GetInstance();
    }
}
