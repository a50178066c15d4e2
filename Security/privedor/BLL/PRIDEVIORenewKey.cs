/*
 * Renews a certificate on a PKCS#11 token. After checking the arguments, it sets a start and end
 * time through PRIDEVIOAuth.SetLicTime, writes the new certificate with UTCert.SetCert, and then
 * asks UTCert to delete a certificate by serial number. The string overload opens the slot itself
 * with the PIN, stores it in privedor.Service._selectedSlot, and returns JSON; its finally logs
 * out and unloads the library. The PridevioResult overload works on a slot the caller already
 * holds, passes an empty PIN to SetCert, and leaves logout to the caller. In both overloads a
 * profile switch can skip all work and report success.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
using TorbeRio;
using ErrCode = Pridevio.Entities.UtcErrs.ErrCode;
using PridevioResult = Pridevio.Entities.UtcResult;

namespace PriveDor.BLL
{
    class PRIDEVIORenewKey
    {
        /// <summary>
        /// One logger instance is shared by both overloads. The PridevioResult overload logs its
        /// caught exceptions through Globals.logger instead.
        /// </summary>
        static NLogger logger = NLogger.GetInstance();
        /// <summary>
        /// JSON-returning variant that opens the slot with pin itself and publishes it as
        /// privedor.Service._selectedSlot.
        /// </summary>
        public string RenewCert(
            string certInfo,
            string cspName,
            string keyAlgorithm,
            int keyLength,
            string containerName,
            int certType,
            Dictionary<string, string> recordData,
            string dn,
            string pin,
            string startTime,
            string endTime,
            string oldCertSN = ""
            )
        {
            // Every early exit reassigns rtn, and UServices.HandleException also fills it through
            // its out parameter.
            Return rtn = new Return();
            PRIDEVIOServices UServices = new PRIDEVIOServices();
            PRIDEVIORemote UKRemote = new PRIDEVIORemote();
            PRIDEVIOAuth UKAuth = new PRIDEVIOAuth();
            UTCert UKCert = new UTCert();
            // The incoming certType is overwritten with 1 here, so the type check further down
            // sees 1 and SetCert always receives 1.
            certType = 1;//UTC先默认认证证书
            // _slot starts as whatever slot is currently shared and is replaced once
            // GetSelectedSlot succeeds below.
            Pkcs11Slot _slot = privedor.Service._selectedSlot;
            PridevioResult result = new PridevioResult();
            // readProfile returns an array and only its first element is inspected. Any value
            // containing "false" makes the call return code "0" and "success" without checking
            // arguments or opening the token. An empty array throws IndexOutOfRangeException here,
            // before any try block.
            if (TorbeRio.PRIDEVIOEnDe.readProfile("Cert", "NeedSetCert")[0].Contains("false"))
            {
                rtn.Code = "0";
                rtn.Result = "success";
                return PRIDEVIOFn.SerializeToJson(rtn);
            }
            // Every argument failure below maps to the same code E0x03000001; only the log line
            // tells them apart. These returns happen before the try, so the finally that logs out
            // does not run and the token is never touched.
            if (certInfo == null || certInfo.Equals(string.Empty))
            {
                logger.Error("证书内容为空");
                rtn = UTConvert.ToFormatRet(ErrCode.E0x03000001);
                return PRIDEVIOFn.SerializeToJson(rtn);
            }
            if (cspName == null || cspName.Equals(string.Empty))
            {
                logger.Error("csp内容为空");
                rtn = UTConvert.ToFormatRet(ErrCode.E0x03000001);
                return PRIDEVIOFn.SerializeToJson(rtn);
            }
            if (keyAlgorithm == null || keyAlgorithm.Equals(string.Empty))
            {
                logger.Error("算法内容为空");
                rtn = UTConvert.ToFormatRet(ErrCode.E0x03000001);
                return PRIDEVIOFn.SerializeToJson(rtn);
            }
            // The accepted lengths are 1024, 2048 and 4096, plus 256 through the default branch.
            // For example, 3072 falls into default, fails the 256 test and is rejected with
            // E0x03000001.
            switch (keyLength)
            {
                case 1024:
                    break;
                case 2048:
                    break;
                case 4096:
                    break;
                default:
                    if (keyLength != 256)
                    {
                        logger.Error("密钥长度不正确:" + keyLength.ToString());
                        rtn = UTConvert.ToFormatRet(ErrCode.E0x03000001);
                        return PRIDEVIOFn.SerializeToJson(rtn);
                    }
                    break;
            }

            if (containerName == null || containerName.Equals(string.Empty))
            {
                logger.Error("证书容器为空");
                rtn = UTConvert.ToFormatRet(ErrCode.E0x03000001);
                return PRIDEVIOFn.SerializeToJson(rtn);
            }
            if (certType != 1 && certType != 2)
            {
                logger.Error("证书类型不能为空:" + certType.ToString());
                rtn = UTConvert.ToFormatRet(ErrCode.E0x03000001);
                return PRIDEVIOFn.SerializeToJson(rtn);
            }

            try
            {
                // The slot from GetSelectedSlot(pin) is published in the shared field before
                // SetLicTime and SetCert run; neither receives the slot as an argument in this
                // overload. An exception is turned into the JSON result by HandleException, and
                // the outer finally still logs out and disposes the library.
                try
                {
                    _slot = UServices.GetSelectedSlot(pin);
                    privedor.Service._selectedSlot = _slot;
                }
                catch (Exception ex)
                {
                    return UServices.HandleException(ex, out rtn);
                }
                bool setLicTime = false;

                try
                {
                    // A false return, as distinct from an exception, becomes E0x03000058 and stops
                    // before SetCert.
                    setLicTime = UKAuth.SetLicTime(startTime, endTime, PRIDEVIOAuth.compname);
                }
                catch (Exception ex)
                {
                    return UServices.HandleException(ex, out rtn);
                }
                if (!setLicTime)
                {
                    rtn = UTConvert.ToFormatRet(ErrCode.E0x03000058);
                    return PRIDEVIOFn.SerializeToJson(rtn);
                }

                Return setCertResul;

                // SetCert reports through Return.Code. Any code other than "0" ends the renewal,
                // and its Return is serialized unchanged, so the caller sees SetCert's own code
                // and message and the delete step does not run.
                setCertResul = UKCert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, pin);
                if (setCertResul.Code != "0")
                {
                    return PRIDEVIOFn.SerializeToJson(setCertResul);
                }

                bool resultDelCert = false;
                try
                {
                    // With no oldCertSN, certInfo is decoded from Base64 into an X509Certificate2
                    // and the new certificate's SerialNumber, a hex string, is handed to
                    // DelOldCert. With oldCertSN given, DelCertBySN gets that serial instead. A
                    // certInfo that is not valid Base64 or DER throws here and is handled by the
                    // catch below.
                    if (string.IsNullOrEmpty(oldCertSN))
                    {
                        System.Security.Cryptography.X509Certificates.X509Certificate2 certTemp =
                    new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(certInfo));
                        resultDelCert = UKCert.DelOldCert(_slot, certTemp.SerialNumber);
                    }
                    else
                    {
                        resultDelCert = UKCert.DelCertBySN(_slot, oldCertSN);
                    }

                }
                catch (Exception ex)
                {
                    return UServices.HandleException(ex, out rtn);
                }

                // Only a true delete result yields success. False gives E0x03000019 even though
                // SetCert has already written the new certificate.
                if (resultDelCert)
                {
                    return PRIDEVIOFn.SerializeToJson(UTConvert.ToSuccessRet("success"));
                }
                else
                {
                    logger.Error("删除证书：" + resultDelCert.ToString());
                    rtn = UTConvert.ToFormatRet(ErrCode.E0x03000019);
                    return PRIDEVIOFn.SerializeToJson(rtn);
                }
            }
            catch (Exception ex)
            {
                // The outer catch receives exceptions not handled by the inner blocks, such as
                // those thrown by SetCert.
                logger.Error(UServices);
                return UServices.HandleException(ex, out rtn);
            }
            finally
            {
                // Runs for every return inside the try, including success, so the session opened
                // by GetSelectedSlot is closed and the library unloaded; the next token call must
                // load them again. privedor.Service._selectedSlot is not cleared here and keeps
                // the slot set above.
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
            }
        }
        /// <summary>
        /// For callers that already hold an open slot. It runs the same checks and steps as the
        /// JSON overload, but results are PridevioResult objects built with ToErrRet, exceptions
        /// become E0x03000000 carrying the exception message, and there is no logout or library
        /// disposal.
        /// </summary>
        public PridevioResult RenewCert(Pkcs11Slot _slot,
            string certInfo,
            string cspName,
            string keyAlgorithm,
            int keyLength,
            string containerName,
            int certType,
            Dictionary<string, string> recordData,
            string dn,
            string startTime,
            string endTime)
        {
           
            PRIDEVIOServices UServices = new PRIDEVIOServices();
            PRIDEVIORemote UKRemote = new PRIDEVIORemote();
            PRIDEVIOAuth UKAuth = new PRIDEVIOAuth();
            UTCert UKCert = new UTCert();
            // As in the other overload, certType is forced to 1 before validation.
            certType = 1;//UTC先默认认证证书
            PridevioResult rt = new PridevioResult();
            // The profile check comes first and returns code "0" with "success" before any
            // argument is checked or the slot is used.
            if (TorbeRio.PRIDEVIOEnDe.readProfile("Cert", "NeedSetCert")[0].Contains("false"))
            {
                rt.Code = "0";
                rt.Result = "success";
                return rt;
            }
            if (certInfo == null || certInfo.Equals(string.Empty))
            {
                logger.Error("证书内容为空");
                rt = UTConvert.ToErrRet(ErrCode.E0x03000001);
                return rt;
            }
            if (cspName == null || cspName.Equals(string.Empty))
            {
                logger.Error("csp内容为空");
                rt = UTConvert.ToErrRet(ErrCode.E0x03000001);
                return rt;
            }
            if (keyAlgorithm == null || keyAlgorithm.Equals(string.Empty))
            {
                logger.Error("算法内容为空");
                rt = UTConvert.ToErrRet(ErrCode.E0x03000001);
                return rt;
            }
            switch (keyLength)
            {
                case 1024:
                    break;
                case 2048:
                    break;
                case 4096:
                    break;
                default:
                    if (keyLength != 256)
                    {
                        logger.Error("密钥长度不正确:" + keyLength.ToString());
                        rt = UTConvert.ToErrRet(ErrCode.E0x03000001);
                        return rt;
                    }
                    break;
            }

            if (containerName == null || containerName.Equals(string.Empty))
            {
                logger.Error("证书容器为空");
                rt = UTConvert.ToErrRet(ErrCode.E0x03000001);
                return rt;
            }
            if (certType != 1 && certType != 2)
            {
                logger.Error("证书类型不能为空:" + certType.ToString());
                rt = UTConvert.ToErrRet(ErrCode.E0x03000001);
                return rt;
            }
            try
            {
                bool setLicTime = false;

                try
                {
                    // Here SetLicTime receives the caller's slot explicitly, as a first argument.
                    setLicTime = UKAuth.SetLicTime(_slot, startTime, endTime, PRIDEVIOAuth.compname);
                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex);
                    return UTConvert.ToErrRet(ErrCode.E0x03000000, ex.Message);
                }
                if (!setLicTime)
                {
                    rt = UTConvert.ToErrRet(ErrCode.E0x03000058);
                    return rt;
                }

                Return setCertResul;
                // An empty string is passed as the PIN, so this overload gives SetCert no PIN. A
                // non-"0" result is converted with ToFormatRet and returned as it stands.
                setCertResul = UKCert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, "");

                if (setCertResul.Code != "0")
                {
                    return UTConvert.ToFormatRet(setCertResul);
                }
                bool resultDelCert = false;
                // The certificate is parsed outside the inner try, so a Base64 or DER error
                // reaches the outer catch and yields E0x03000000 with the exception message. This
                // overload always uses the new certificate's serial and has no oldCertSN option.
                System.Security.Cryptography.X509Certificates.X509Certificate2 certTemp =
                    new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(certInfo));
                try
                {
                    resultDelCert = UKCert.DelOldCert(_slot, certTemp.SerialNumber);
                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex);
                    return UTConvert.ToErrRet(ErrCode.E0x03000000, ex.Message);
                }

                // True gives success. False gives E0x03000019 after SetCert has already written
                // the new certificate.
                if (resultDelCert)
                {
                    return UTConvert.ToSuccessRet("success");
                }
                else
                {
                    logger.Error("删除证书：" + resultDelCert.ToString());
                    rt = UTConvert.ToErrRet(ErrCode.E0x03000019);
                    return rt;
                }

            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return UTConvert.ToErrRet(ErrCode.E0x03000000, ex.Message);
            }
            finally
            {
                // On every path inside the try, the caller's slot becomes
                // privedor.Service._selectedSlot.
                privedor.Service._selectedSlot = _slot;
            }
        }
    }
}
