/*
 * Gathers identifiers of the local machine, runs a combined provisioning job on a PKCS#11 key (PIN
 * reset, license data, seal data, certificate write or removal), and lists or picks certificates
 * from a key or store. Results travel as PridevioResult with Code "0" for success, or an error
 * built by UTConvert.ToErrRet. Key work follows one order: obtain a Pkcs11Slot, act on it, then
 * call PRIDEVIOServices.LogoutSlot and DisposeLibrary in a finally block. The slot chosen during
 * provisioning is published through privedor.Service._selectedSlot. Certificate listing writes the
 * first certificate's subject and algorithm into the static PridevioEUkey fields.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Net.Pkcs11Admin;
using Pridevio.Utils;
using Pridevio.Entities;
using Pridevio.Cores;
using PridevioResult = Pridevio.Entities.UtcResult;
using PRIDEVIOKey = Pridevio.Cores.UTCKey;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using PridevioEX509Cert = Pridevio.Entities.UtcEX509Cert;
using PridevioErrs = Pridevio.Entities.UtcErrs;
using PridevioEnums = Pridevio.Entities.UtcEnums;

namespace Pridevio.BLL
{
    /// <summary>
    /// The only instance state is bWithPubKey; the slot and certificate details are held in static
    /// members of other classes, so separate instances still share them.
    /// </summary>
    internal class PRIDEVIOUnion
    {
        /// <summary>
        /// Passed to UTCert.ToUtcX509Cert for every certificate that GetPkcs11CertList converts.
        /// With the default false, that flag value is what the conversion receives.
        /// </summary>
        public bool bWithPubKey = false;

        /// <summary>
        /// Each of the six lookups has its own try, so a failing lookup is logged and leaves its
        /// entry as an empty string. The method still returns Code "0" even when every lookup
        /// fails.
        /// </summary>
        public PridevioResult GetPCInfo()
        {
            PridevioResult result = new PridevioResult();
            string cpuid = "";
            string diskid = "";
            string macid = "";
            string snoID = "";
            string hostName = "";
            string bioid = "";
            try { cpuid= PriveDor.Devices.PCInfo.GetCpuID(); }
            catch(Exception ex) { Globals.logger.Error("cpuid:"+ex);}
            try { diskid = PriveDor.Devices.PCInfo.GetDiskID(); }
            catch(Exception ex) { Globals.logger.Error("diskid:" + ex); }
            try { macid = PriveDor.Devices.PCInfo.GetMacID(); }
            catch (Exception ex) { Globals.logger.Error("macid:" + ex); }
            try { snoID = PriveDor.Devices.PCInfo.GetMotherBoardID(); }
            catch (Exception ex) { Globals.logger.Error("sno:" + ex); }
            try { hostName = PriveDor.Devices.PCInfo.GetHostName(); }
            catch (Exception ex) { Globals.logger.Error("hostname:" + ex); }
            try { bioid = PriveDor.Devices.PCInfo.GetBIOSID(); }
            catch (Exception ex) { Globals.logger.Error("biosid:" + ex); }
            // The keys are fixed lowercase names that callers read. "snoid" carries the value from
            // GetMotherBoardID, not a serial number lookup.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("macid", macid);
            dic.Add("diskid", diskid);
            dic.Add("cpuid", cpuid);
            dic.Add("snoid", snoID);
            dic.Add("hostname", hostName);
            dic.Add("biosid", bioid);
            result.Code = "0";
            result.Result = dic;
            return result;
        }
       
        /// <summary>
        /// Flags are ints, and a step runs only when its flag equals 1. The order is: get the slot,
        /// reset the PIN and log in again, run the pre-checks, then write license data, seals and
        /// the certificate, and finally clear the old certificate. With isSetCert=1 and
        /// isClearCert=1, the new certificate is written first and the certificate matching
        /// serialNo is deleted after it.
        /// </summary>
        public PridevioResult Synth_CertContain(
            int isSetPin, int isSetCert, int isClearCert,int needCoverSeal, int isSetCSeal, int isSetLSeal, int isSetAuthProj, int isSetAuthTime,
           string keyPin,string serialNo,string newPin, 
          string certInfo, string cspName, string keyAlgorithm, int keyLength, string containerName, int certType,
          string startTime, string endTime, string proID, List<Dictionary<string, string>> sealInfos, Dictionary<string, string> recordData,
          PridevioEnums.SealSignType sealType= PridevioEnums.SealSignType.NoEncSealStr
            )
        {
            PridevioResult pridevioResult = new PridevioResult();
            PRIDEVIOServices services = new PRIDEVIOServices();
            Pkcs11Slot selectedSlot = null;
            PRIDEVIORemote pridevioRemote = new PRIDEVIORemote();
            // needCoverSeal is left out because it only changes how a seal step runs. With every
            // other flag at 0, the call fails at once and no slot is touched.
            if(isSetPin == 0 && isSetCert == 0 && isClearCert == 0 
                && isSetCSeal == 0 && isSetLSeal == 0
                && isSetAuthProj == 0 && isSetAuthTime == 0)
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);

            try
            {
                if (isSetPin == 1)
                {
                    // No PIN is passed on the reset path. The slot is found first from PRIDEVIOKey
                    // and otherwise from the services.
                    selectedSlot = PRIDEVIOKey.GetPkcs11Slot();
                    if (selectedSlot == null)
                    {
                        selectedSlot = services.GetSelectedSlot();
                        if (selectedSlot == null) return UTConvert.ToErrRet(PridevioErrs.ErrCode.E03300002);
                    }
                }
                else if ((isSetCert == 1 || isClearCert == 1 || isSetCSeal == 1 || isSetLSeal == 1 || isSetAuthProj == 1 || isSetAuthTime == 1))
                {
                    if (selectedSlot == null) {
                        selectedSlot = services.GetSelectedSlot(keyPin);
                        Globals.logger.Error("登录钥匙成功");
                    }
                    // The slot is shared through privedor.Service._selectedSlot. It is set again
                    // at the re-login after a PIN reset.
                    privedor.Service._selectedSlot = selectedSlot;
                }               
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ex.Message);  //发生意外异常
            }
            // Only returns from this try go through the finally below. The earlier error returns
            // leave before it.
            try
            {
                if (isSetPin == 1)  //初始化PIN
                {
                    pridevioResult = PriveDor.BLL.PRIDEVIOResetKey.InitKeyPin(selectedSlot, newPin);
                    if (pridevioResult.Code != "0")
                    {
                        return pridevioResult;
                    }
                    // When resetting the PIN is the only task, the result of InitKeyPin is
                    // returned here, and the finally still logs out.
                    if (isSetCert == 0 && isClearCert == 0 && isSetCSeal == 0 && isSetLSeal == 0
                    && isSetAuthProj == 0 && isSetAuthTime == 0)
                    {
                        return pridevioResult;
                    }
                    // The session opened for the reset is closed and the library released before
                    // logging in with newPin. Every later step therefore runs under the new PIN,
                    // and _selectedSlot is refreshed to match.
                    PRIDEVIOServices.LogoutSlot();
                    PRIDEVIOServices.DisposeLibrary();

                    selectedSlot = services.GetSelectedSlot(newPin);
                    privedor.Service._selectedSlot = selectedSlot;
                }

                try
                {
                    // The existing-seal check runs only when needCoverSeal is 0. With
                    // needCoverSeal set to 1, the key's current seal state is never checked.
                    if (isSetCSeal == 1 || isSetLSeal == 1)
                    {
                        if (needCoverSeal == 0)
                        {
                            PridevioResult retHash = new Pridevio.Cores.ZalneLio(sealType).HashESeal(selectedSlot);
                            if (retHash.Code == "0" && Convert.ToBoolean(retHash.Result))
                            {
                                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000029);   //印章已存在，不允许覆盖
                            }
                            else if (retHash.Code != "0")
                            {
                                return retHash;    //返回当前错误信息
                            }
                        }
                    }

                    // Unless this call also clears a certificate, a true result from HashECert
                    // stops the whole job with E0x03000065. For example, isSetCert=1 with
                    // isClearCert=0 fails on a key where HashECert reports true, before any
                    // license, seal or certificate is written.
                    if (isClearCert == 0)
                    {
                        PridevioResult retHashCert = new UTCert().HashECert(selectedSlot);
                        if (retHashCert.Code == "0" && Convert.ToBoolean(retHashCert.Result))
                        {
                            return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000065);   //存在待清理的证书
                        }
                        else if (retHashCert.Code != "0")
                        {
                            return retHashCert;    //返回当前错误信息
                        }
                    }
                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex);
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ex.Message);  //发生意外异常
                }

                // The three license branches exclude each other by flag pair, so at most one runs.
                // Proj=1 with Time=1 calls SetAllLic, 1/0 calls SetProLic, 0/1 calls SetLicTime,
                // and 0/0 skips license data.
                if (isSetAuthProj == 1 && isSetAuthTime == 1)  //写授权产品及授权时间
                {
                    if (new PRIDEVIOAuth().SetAllLic(selectedSlot, proID, startTime, endTime, PRIDEVIOAuth.compname, "") == false)
                        return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, "写入sq数据更新失败1");   //发生意外异常
                }

                if (isSetAuthProj == 1 && isSetAuthTime == 0)
                {
                    if (new PRIDEVIOAuth().SetProLic(selectedSlot, proID, PRIDEVIOAuth.compname) == false)
                    {
                        return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, "写入sq数据更新失败2");   //发生意外异常
                    }
                }

                if (isSetAuthProj == 0 && isSetAuthTime == 1)
                {
                    if (new PRIDEVIOAuth().SetLicTime(selectedSlot, startTime, endTime, PRIDEVIOAuth.compname) == false)
                    {
                        return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, "写入sq数据更新失败3");   //发生意外异常
                    }
                }
                

                if (isSetCSeal == 1 || isSetLSeal == 1)
                {
                    Pridevio.Cores.ZalneLio zalneLio = new Pridevio.Cores.ZalneLio(sealType);
                    bool isOverlay = false;
                    // needCoverSeal 0 passes isOverlay true, and any other value passes false.
                    if (needCoverSeal == 0) isOverlay = true;
                    // The seal result is not checked for failure here. It stays in pridevioResult
                    // and is returned only if no certificate or clear step replaces it.
                    pridevioResult=  zalneLio.SetSealOrSignInfo(selectedSlot, sealInfos,isOverlay);
                }

                if (isSetCert == 1)
                {
                    UTCert uTCert = new UTCert();
                    // bSameSN becomes true only when IsNewCert returns true for the decoded
                    // certificate's serial number. Bad Base64 or an unparsable certificate is
                    // swallowed and leaves it false, so SetCert receives the raw certInfo and
                    // reports the error itself.
                    bool bSameSN = false;
                    try {
                        X509Certificate2 certTemp = new X509Certificate2(Convert.FromBase64String(certInfo));
                        bSameSN = uTCert.IsNewCert(selectedSlot,certTemp.SerialNumber);
                    }
                    catch {}

                    if(!bSameSN)
                    {
                        // The certificate is stored with newPin when the PIN was reset in this
                        // same call, because the session was reopened with that PIN.
                        pridevioResult = uTCert.SetCert(certInfo, cspName, keyAlgorithm, keyLength, containerName, certType, isSetPin == 1 ? newPin : keyPin).ToFormatRet();
                        if (pridevioResult.Code != "0")
                        {
                            return pridevioResult;
                        }
                    }
                    else
                    {
                        // When the write is skipped, a bare success replaces any earlier seal
                        // result.
                        pridevioResult = new PridevioResult() { Code = "0" };
                    }
                }

                if(isClearCert == 1 )
                {
                    UTCert uTCert = new UTCert();
                    Globals.logger.Error("待删除的证书SN：" + serialNo);
                    // A false result from DelCertBySN stops the job. The delete runs after any
                    // certificate write above.
                    if (uTCert.DelCertBySN(selectedSlot, serialNo) == false)
                    {
                        return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, "删除老证书失败");   //发生意外异常
                    }
                    pridevioResult = new PridevioResult() { Code = "0" };
                }

                // This catches a result whose Code was never filled in, for example when no step
                // assigned pridevioResult.
                if(string.IsNullOrEmpty( pridevioResult.Code)) return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, "操作失败");
                return pridevioResult;
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ex.Message);  //发生意外异常
            }
            finally
            {
                // Runs after every return or exception in the second try, including early success
                // returns. The key session and library are therefore released before the caller
                // sees the result.
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
            }
        }

        /// <summary>
        /// 获取PriveDor中的证书
        /// </summary>
        /// <returns></returns>
        public PridevioResult GetCertRawData(bool isnotkey=false)
        {
            // With isnotkey true, the certificate list comes from UTCert.GetAvailableCertList()
            // with no slot. Otherwise a slot is required, and a missing one returns E03300002. Any
            // exception while reading maps to E03300004.
            X509Certificate2Collection certCollection = null;
            X509Certificate2 certItem;
            try
            {
                if (isnotkey == true) certCollection = UTCert.GetAvailableCertList();
                else
                {
                    Pkcs11Slot selectedSlot = new PRIDEVIOServices().GetSelectedSlot();
                    if (selectedSlot == null)
                        return UTConvert.ToErrRet(PridevioErrs.ErrCode.E03300002);
                    certCollection = UTCert.GetAvailableCertList(selectedSlot);
                }
                
            }catch(Exception ex)
            {
                Globals.logger.Error("证书读取："+ex);
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E03300004);
            }
            if (certCollection == null||certCollection.Count<=0)
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000012);
            }
            else
            {
                certItem = null;
                // A single certificate is used directly. With two or more, the user picks one in a
                // single-selection dialog. Cancelling gives an empty selection and returns
                // E0x03000012, the same code as finding no certificate.
                if (certCollection.Count == 1)
                    certItem= certCollection[0];
                else
                {
                    X509Certificate2Collection selected = X509Certificate2UI.SelectFromCollection(certCollection,
                        "选择数字证书", "",X509SelectionFlag.SingleSelection);
                    if (selected.Count == 0)
                        return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000012);
                    certItem = selected[0];
                }

                //给全局变量赋值
                PRIDEVIOFn.SetGlobalVarsECert(certItem);

                // Result is the Base64 form of the certificate's DER RawData. No logout or library
                // release happens on this path.
                return new PridevioResult()
                {
                    Code = "0",
                    Result=Convert.ToBase64String(certItem.RawData)
                };
            }
        }

        public PridevioResult GetX509CertList()
        {
            // If PridevioEUkey.Ware is null, the call fails before any slot is touched.
            if (PridevioEUkey.Ware == null) return UTConvert.ToErrRet(PridevioErrs.ErrCode.E03300001);
            // A null slot from PRIDEVIOKey is not handled here. GetPkcs11CertList turns it into
            // E0x03000009.
            Pkcs11Slot slot = PRIDEVIOKey.GetPkcs11Slot();     
            return GetPkcs11CertList(slot);
        }

        /// <summary>
        /// Each certificate on the slot is converted to PridevioEX509Cert, and the list is returned
        /// in collection order. A null slot returns E0x03000009 and an empty list returns
        /// E0x03000012. Both returns sit inside the try, so the finally still runs.
        /// </summary>
        public PridevioResult GetPkcs11CertList(Pkcs11Slot slot)
        {
            try
            {
                if (slot == null)
                {
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000009);
                }
                
                X509Certificate2Collection certCollection = UTCert.GetAvailableCertList(slot);
                if (certCollection == null || certCollection.Count == 0)
                {
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000012);
                }
                List<PridevioEX509Cert> retCertList = new List<PridevioEX509Cert>();
                foreach (X509Certificate2 certItem in certCollection)
                {
                    PridevioEX509Cert ex509Cert = UTCert.ToUtcX509Cert(certItem, bWithPubKey);
                    retCertList.Add(ex509Cert);
                }
                // Only the first certificate's subject and algorithm are kept in PridevioEUkey,
                // even when several are listed.
                if (retCertList.Count >= 1)
                {
                    PridevioEUkey.CertDn = retCertList[0].SubjectName;
                    PridevioEUkey.CertAlg= retCertList[0].CertAlg;
                }
                return UTConvert.ToSuccessRet(retCertList, "Success");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the caller gets the generic E03300004
                // whatever the cause.
                Globals.logger.Error("GetX509Cert Error:" + ex.Message);
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E03300004);
            }
            finally
            {
                // The session and library are released on every path, so a caller cannot keep
                // using the slot after listing.
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
            }
        }

        public PridevioResult GetPkcs11CertList()
        {
            // Same as the parameterless listing, except the slot comes from GetPkcs11SlotVary and
            // PridevioEUkey.Ware is not checked first.
            Pkcs11Slot slot = PRIDEVIOKey.GetPkcs11SlotVary();
            return GetPkcs11CertList(slot);
        }

        /// <summary>
        /// Expiry is judged against PRIDEVIOFn.GetStampTime(), not the local clock. A certAfter
        /// equal to that time counts as not expired. For example, certAfter 10:00 with stamp time
        /// 10:00 returns false, while stamp time 10:01 returns true.
        /// </summary>
        public static bool IsOverTimeCert(DateTime certAfter)
        {
            DateTime pridevioNow = PRIDEVIOFn.GetStampTime();
            // DateTime.Compare compares ticks and ignores Kind. A UTC certAfter is therefore
            // compared as-is against a local stamp time, with no conversion.
            if (DateTime.Compare(certAfter, pridevioNow) < 0)
            {
                return true;
            }
            return false;
        }
    }
}
