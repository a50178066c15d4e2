/*
 * Finds, filters, picks, deletes and enrolls certificates from two sources: the current user's
 * Windows personal store and a PKCS#11 token slot. Store lookups first run an acceptance test on
 * each certificate. The test passes when the subject contains a configured fragment, or else when
 * the certificate's CSP name is on an allow-list chosen by configuration; some lookups then also
 * filter by key usage, and SelectSingleCert shows a picker when several remain. Token lookups read
 * certificates from a Pkcs11Slot and filter them by the usage CertUtil reports. Token deletions
 * remove a certificate object and then the key object whose CKA_ID matches. Enrollment drives the
 * CA component through UTCWinApiAndComR in a fixed order of steps, using privedor.Service's
 * getType and InstanceOB, while the signing-certificate lookup reads and writes the certificate,
 * DN, algorithm and PIN cached in UtcEUkey.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using TorbeRio;
using Pridevio.Entities;
using Pridevio.Entities.Enums;
using Pridevio.Ins.Utils;
using Pridevio.Utils;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace Pridevio.Cores
{
    /// <summary>
    /// Has no instance fields; the instance methods work only on the slot or CA component they are
    /// given or fetch from privedor.Service, and all members share the logger below and the
    /// UtcEUkey cache.
    /// </summary>
    class UTCert
    {
        /// <summary>
        /// Shared by every member; several methods also write ordinary progress, such as
        /// certificate counts, at Error level.
        /// </summary>
        static Pridevio.Utils.NLog.NLogger logger = Pridevio.Utils.NLog.NLogger.GetInstance();

        #region 证书管理

        /// <summary>
        /// Returns true on the first store certificate whose subject name contains both fragments
        /// as plain substrings, so partial values also match (SNo "12" matches a subject holding
        /// "1234"). It relies on GetAvailableCertList, so it is always false while
        /// UTCFn.UsingCert() is off.
        /// </summary>
        public static bool CheckCertIsExist(string Cname, string SNo)
        {
            X509Certificate2Collection certs = GetAvailableCertList();
            foreach (X509Certificate2 xc2 in certs)
            {
                String certinfo = xc2.SubjectName.Name;
                if (certinfo.Contains(Cname) && certinfo.Contains(SNo))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps only certificates whose key-usage extension includes DigitalSignature;
        /// certificates without a key-usage extension are dropped. The test compares enum text, so
        /// a combined value such as "NonRepudiation, DigitalSignature" still matches.
        /// </summary>
        public static X509Certificate2Collection GetSignCert(X509Certificate2Collection certs)
        {
            X509Certificate2Collection signCerts = new X509Certificate2Collection();

            foreach (X509Certificate2 xc2 in certs)
            {
                foreach (X509Extension extension in xc2.Extensions)
                {
                    if (extension is X509KeyUsageExtension)
                    {
                        X509KeyUsageExtension keyUsage = (X509KeyUsageExtension)extension;

                        X509KeyUsageFlags flags = keyUsage.KeyUsages;
                        string cert_flag = flags.ToString();

                        if (cert_flag.Contains(X509KeyUsageFlags.DigitalSignature.ToString()))
                        {
                            signCerts.Add(xc2);
                            // Stops scanning this certificate's remaining extensions so it is
                            // added at most once.
                            break;
                        }
                    }
                }
            }

            return signCerts;
        }

        /// <summary>
        /// Returns the whole CurrentUser personal store with no filtering, or an empty collection
        /// when UTCFn.UsingCert() is false or opening the store throws (the error is only logged).
        /// </summary>
        public static X509Certificate2Collection GetAvailableCertList()
        {
            X509Certificate2Collection certs = new X509Certificate2Collection();
            if (!UTCFn.UsingCert())
            {
                return certs;
            }

            try
            {
                X509Store xStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                xStore.Open(OpenFlags.ReadOnly);
                certs = xStore.Certificates;
            }
            catch (Exception e)
            {
                logger.Error("GetAvailableCertList Fail " + e.Message);
            }

            return certs;
        }

        /// <summary>
        /// Token variant: with fewer than two certificates on the token every parsed certificate is
        /// returned whatever the usage. With two or more, ENC_DEC certificates are kept unless
        /// revoked, and the rest are kept for SIGN only when SIGN or SIGN_ORG, for ENC only when
        /// ENC or ENC_ORG, and for any other requested usage unconditionally. A null slot or
        /// UsingCert() off gives an empty collection.
        /// </summary>
        public static X509Certificate2Collection GetAvailableCertList(Pkcs11Slot solt, CertUsage usage)
        {
            X509Certificate2Collection availableCertList = new X509Certificate2Collection();

            if (!UTCFn.UsingCert())
            {
                return availableCertList;
            }

            try
            {
                if (solt != null)
                {
                    List<Pkcs11CertificateInfo> x509Certs = null;
                    // With the CFCA library the list cached in UtcEUkey.x509cers is used first,
                    // and the slot is read only when that cache is null or empty.
                    if (UTCFn.AreLibraryCfca())
                    {
                        x509Certs = UtcEUkey.x509cers;
                        if (x509Certs == null || x509Certs.Count <= 0)
                        {
                            x509Certs = solt.ReadCertificates();
                        }
                    }
                    else
                    {
                        x509Certs = solt.ReadCertificates();
                    }

                    foreach (Pkcs11CertificateInfo info in x509Certs)
                    {
                        // Parses the DER value in CkaValue; bytes that are not a certificate
                        // throw, and the catch ends the whole scan, returning whatever was
                        // collected before that entry.
                        X509Certificate2 availableCert = new X509Certificate2(info.CkaValue);
                        if (availableCert != null)
                        {
                            // The usage filter applies only when the token holds at least two
                            // certificates; a single certificate goes straight to the Add at the
                            // end.
                            if (x509Certs.Count >= 2)
                            {
                                var certUsage = CertUtil.GetCertUsage(availableCert);
                                // ENC_DEC certificates ignore the requested usage: they come back
                                // for both SIGN and ENC requests as long as CertUtil does not
                                // report them revoked.
                                if (certUsage == CertUsage.ENC_DEC)
                                {
                                    if (!CertUtil.AreX509CertRevoked(availableCert))
                                    {
                                        availableCertList.Add(availableCert);
                                        continue;
                                    }
                                    else
                                    {
                                        // A revoked ENC_DEC certificate is removed from the token
                                        // itself, not just skipped, and DelPkcs11Cert also deletes
                                        // its key object with the same CKA_ID.
                                        DelPkcs11Cert(solt, info);
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (usage == CertUsage.SIGN)
                                    {
                                        if (certUsage == usage || certUsage == CertUsage.SIGN_ORG)
                                        {
                                            availableCertList.Add(availableCert);
                                            continue;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else if (usage == CertUsage.ENC)
                                    {
                                        // A matching ENC certificate falls through to the shared
                                        // Add below instead of being added here.
                                        if (certUsage != usage && certUsage != CertUsage.ENC_ORG)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }

                            // Reached for single-certificate tokens, for ENC matches, and for any
                            // requested usage other than SIGN or ENC.
                            availableCertList.Add(availableCert);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("GetAvailableCertList by P11 Error " + e.ToString());
            }

            return availableCertList;
        }

        /// <summary>
        /// 根据指定的Slot获取指定的那个证书
        /// </summary>
        /// <param name="solt"></param>
        /// <returns></returns>
        public static X509Certificate2Collection GetAvailableCertList(Pkcs11Slot solt)
        {
            // Defaults to SIGN, so on a token with two or more certificates only SIGN, SIGN_ORG
            // and non-revoked ENC_DEC certificates come back.
            return GetAvailableCertList(solt, CertUsage.SIGN);
        }

        /// <summary>
        /// Maps a certificate to the UtcEX509Cert transfer object, or returns null for a null
        /// input. Validity dates go through UTConvert.FormatTime with "/" as its separator
        /// argument. TbsPublicKey is filled only when withPubKey is true and
        /// ValidationUtil.AreSM2Alg accepts the signature OID, and it holds Base64 of the whole DER
        /// encoding (RawData), not just the key.
        /// </summary>
        public static Pridevio.Entities.UtcEX509Cert ToUtcX509Cert(X509Certificate2 xc2, bool withPubKey = true)
        {
            Pridevio.Entities.UtcEX509Cert certX = null;

            if (xc2 != null)
            {
                var certAlg = xc2.SignatureAlgorithm.Value;

                certX = new Pridevio.Entities.UtcEX509Cert
                {
                    SerialNumber = xc2.SerialNumber,
                    IssuerName = xc2.IssuerName.Name,
                    SubjectName = xc2.SubjectName.Name,
                    NotBefore = UTConvert.FormatTime(xc2.NotBefore, "/"),
                    NotAfter = UTConvert.FormatTime(xc2.NotAfter, "/"),
                    CertAlg = certAlg
                };

                if (withPubKey && ValidationUtil.AreSM2Alg(certAlg))
                {
                    certX.TbsPublicKey = System.Convert.ToBase64String(xc2.RawData);
                }
            }

            return certX;
        }

        /// <summary>
        /// Returns null for a null or empty collection, the sole element when there is one, and
        /// otherwise shows the Windows certificate picker in single-selection mode. If the user
        /// cancels, the picker returns an empty collection, indexing it throws, and the empty catch
        /// turns that into null.
        /// </summary>
        public static X509Certificate2 SelectSingleCert(X509Certificate2Collection certs)
        {
            X509Certificate2 certSelect = null;

            try
            {
                if (certs == null || certs.Count == 0)
                {
                    return certSelect;
                }

                if (certs.Count == 1)
                {
                    certSelect = certs[0];
                }
                else
                {
                    X509Certificate2Collection collectSelect = X509Certificate2UI.SelectFromCollection(certs, "选择数字证书", "",
                        X509SelectionFlag.SingleSelection);

                    certSelect = collectSelect[0];
                }
            }
            catch
            {
            }

            return certSelect;
        }

        /// <summary>
        /// Looks for the store certificate that expires last among those not yet expired, comparing
        /// Unix times from UTConvert.ToUnixTime. With now at 1600000000 and expiries of 1500000000,
        /// 1700000000 and 1800000000, the first is skipped and the third wins; on equal expiries
        /// the earlier certificate stays because the comparison is strict. If nothing qualifies,
        /// the returned object keeps the values it was created with.
        /// </summary>
        public static Pridevio.Entities.UtcECert GetAvailableLatestCert()
        {
            Pridevio.Entities.UtcECert eCert = new Pridevio.Entities.UtcECert();

            try
            {
                X509Certificate2Collection certs = GetAvailableCertList();

                if (certs.Count > 0)
                {
                    foreach (X509Certificate2 cert in certs)
                    {
                        int startTime = UTConvert.ToUnixTime(cert.NotBefore);
                        int expireTime = UTConvert.ToUnixTime(cert.NotAfter);

                        // A certificate expiring in the current second still counts as available
                        // because of >=.
                        if (expireTime >= UTConvert.ToUnixTime(System.DateTime.Now))
                        {
                            if (expireTime > eCert.ExpireUnixTime)
                            {
                                eCert.ExpireUnixTime = expireTime;
                                eCert.StartUnixTime = startTime;
                                eCert.CertDN = cert.SubjectName.Name;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetAvailableLatestCert Fail " + ex.Message);
            }

            return eCert;
        }

        /// <summary>
        /// 根据DN获取证书
        /// </summary>
        /// <param name="dn">dn</param>
        /// <param name="bSafeDn">dn是否安全格式</param>
        /// <param name="keyUsage">密钥用途</param>
        /// <returns></returns>
        public static X509Certificate2 GetAvailableX509Cert(string dn, bool bSafeDn = false, string keyUsage = "signer")
        {
            // Looks up a store certificate by DN and usage. With keyUsage "win" every store
            // certificate is accepted. Otherwise a certificate must pass AreOurCert or, failing
            // that, AvailableCSP on its provider name, and then AreSigCert for "signer" or
            // AreEncCert for "enc"; other values skip the usage test. Any exception, including one
            // rethrown by GetCertCSP, is logged and gives null.
            try
            {
                X509Store xStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                xStore.Open(OpenFlags.ReadOnly);


                X509Certificate2Collection certs = xStore.Certificates;
                X509Certificate2Collection selCerts = new X509Certificate2Collection();
                foreach (X509Certificate2 xcert in certs)
                {
                    string xDn = xcert.Subject;
                    // This branch adds before the dn test, so a dn passed together with "win" has
                    // no effect and the user may be asked to pick.
                    if (keyUsage == "win")
                    {
                        selCerts.Add(xcert);
                        continue;
                    }
                    // Configured DN fragments are tried first; the CSP lookup runs only for
                    // certificates that fail that test.
                    bool bOur = AreOurCert(xDn);
                    if (!bOur)
                    {
                        string cspName = GetCertCSP(xcert);
                        if (!string.IsNullOrEmpty(cspName))
                        {
                            bOur = AvailableCSP(cspName);
                        }
                    }
                    if (!bOur)
                    {
                        continue;
                    }
                    if ("signer".Equals(keyUsage) && !AreSigCert(xcert))
                    {
                        continue;
                    }
                    if ("enc".Equals(keyUsage) && !AreEncCert(xcert))
                    {
                        continue;
                    }

                    X509Certificate2 sel = null;

                    if (!string.IsNullOrEmpty(dn))
                    {
                        // In safe mode dn is not DN text but must equal the uppercased
                        // CipherUtil.SM3DigestHMac value of the full subject; otherwise dn only
                        // has to be a substring of Subject.
                        if (bSafeDn)
                        {
                            if (AreSafeCertDn(xDn, dn))
                            {
                                sel = xcert;
                            }
                        }
                        else
                        {
                            if (xDn.Contains(dn))
                            {
                                sel = xcert;
                            }
                        }

                        // A non-matching certificate is skipped. Because dn is the same for every
                        // certificate, selCerts stays empty on this path, and with no match
                        // SelectSingleCert returns null without showing a picker.
                        if (sel == null)
                        {
                            continue;
                        }

                        // Only this DN path records the choice through UTCFn.SetGlobalVarsECert; a
                        // certificate chosen from the list below is not recorded here.
                        UTCFn.SetGlobalVarsECert(sel);

                        return sel;
                    }
                    else
                    {
                        selCerts.Add(xcert);
                    }
                }

                return SelectSingleCert(selCerts);
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());

                return null;
            }
        }

        /// <summary>
        /// Same as passing a null DN: signer usage, with a picker when several certificates
        /// qualify; GetAvailableSignerCert below behaves identically.
        /// </summary>
        public static X509Certificate2 GetAvailableX509Cert()
        {
            return GetAvailableX509Cert(null);
        }

        /// <summary>
        /// 员工证书，签名
        /// </summary>
        /// <returns></returns>
        public static X509Certificate2 GetAvailableSignerCert()
        {
            return GetAvailableX509Cert(null);
        }

        /// <summary>
        /// 业务证书，加解密
        /// </summary>
        /// <returns></returns>
        public static X509Certificate2 GetAvailableEncCert()
        {
            // Uses the "enc" usage filter with no DN, so every accepted encryption certificate
            // goes to the picker.
            return GetAvailableX509Cert(null, false, "enc");
        }

        /// <summary>
        /// 获取签名证书，优先SM2
        /// </summary>
        /// <param name="certAlg">指定算法</param>
        /// <param name="certDn">指定DN</param>
        /// <param name="bEvery"></param>
        /// <returns></returns>
        internal static X509Certificate2 GetSignerCertRSM(string certAlg, string certDn, bool bEvery = false)
        {
            // Resolves the signing certificate, starting from the one cached in UtcEUkey. The
            // algorithm comes from AnalyCertAlg; if that is still empty, the token's SIGN
            // certificate is read and its OID and subject are adopted. An SM2-family algorithm
            // keeps the cached or token certificate. Any other algorithm falls back to the store
            // lookup by DN when bEvery is set, nothing is cached, or the cached certificate has no
            // private key.
            bool bGotFromSys = false;
            X509Certificate2 signerCert = Pridevio.Entities.UtcEUkey.GetX509Cert(); //取静态变量
            certAlg = AnalyCertAlg(certAlg, certDn, signerCert);

            if (string.IsNullOrEmpty(certAlg))
            {
                // This replaces the cached certificate even when the token returns null; certAlg
                // then stays empty, AreSM2Alg rejects it, and the store lookup below runs with the
                // caller's certDn.
                signerCert = GetX509CertByPkcs();
                if (signerCert != null)
                {
                    certAlg = signerCert.SignatureAlgorithm.Value;
                    certDn = signerCert.Subject;
                    bGotFromSys = true;
                }
            }

            // This class's own AreSM2Alg, which also accepts SM3 identifiers.
            if (AreSM2Alg(certAlg))
            {
                if (signerCert == null)
                {
                    signerCert = GetX509CertByPkcs();
                    bGotFromSys = true;
                }
            }
            else if (bEvery || signerCert == null || signerCert.PrivateKey == null) //RSA
            {
                // Uses the default "signer" usage; with an empty certDn the user may be shown the
                // picker.
                signerCert = GetAvailableX509Cert(certDn);
                bGotFromSys = true;
            }

            //从系统获取时，验证及设置变量
            if (bGotFromSys && signerCert != null)
            {
                // Only certificates fetched during this call are validated; the error text is
                // discarded, and on failure null is returned and the cache keeps its earlier
                // value.
                string errMessage = "";
                if (!CertUtil.ValidX509Cert(signerCert, out errMessage))
                {
                    return null;
                }

                // Later calls read this cached certificate first, so they skip the token and the
                // store while it stays set.
                Pridevio.Entities.UtcEUkey.SetX509Cert(signerCert); //记录签名证书
            }

            return signerCert;
        }

        /// <summary>
        /// 根据用途获取证书
        /// </summary>
        /// <param name="usage"></param>
        /// <returns></returns>
        public static X509Certificate2 GetX509CertByPkcs(CertUsage usage)
        {
            // Reads the slot returned by UTCKey.GetPkcs11SlotVary and filters it with
            // GetAvailableCertList(slot, usage). One result is returned directly and several go to
            // the picker. A missing slot, an empty list or any exception yields null, with nothing
            // logged.
            try
            {
                Pkcs11Slot jkPkcs11Slot = UTCKey.GetPkcs11SlotVary();
                if (jkPkcs11Slot != null)
                {
                    X509Certificate2Collection availableCertList = GetAvailableCertList(jkPkcs11Slot, usage);

                    if (availableCertList != null && availableCertList.Count > 0)
                    {
                        if (availableCertList.Count == 1)
                        {
                            return availableCertList[0];
                        }
                        else
                        {
                            return SelectSingleCert(availableCertList); // 选择证书
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }

            return null;
        }

        /// <summary>
        /// 返回的是有效的签名证书
        /// </summary>
        /// <returns></returns>
        public static X509Certificate2 GetX509CertByPkcs()
        {
            // Because the SIGN filter also lets non-revoked ENC_DEC certificates through, the
            // result can be one of those when the token holds two or more certificates.
            return GetX509CertByPkcs(CertUsage.SIGN);
        }

        /// <summary>
        /// 获取GMT证书程序可用的证书列表
        /// </summary>
        /// <returns></returns>
        public static X509Certificate2Collection GetAvailableX509CertList(OpenFlags flags= OpenFlags.ReadOnly)
        {
            // Applies the same acceptance test as GetAvailableX509Cert, configured DN fragment or
            // else accepted CSP name, but with no usage or DN filter and no picker. The flags only
            // choose how the store is opened. An exception during the scan is logged and the
            // certificates collected so far are returned.
            X509Certificate2Collection availableCertList = new X509Certificate2Collection();

            try
            {
                X509Store xStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                xStore.Open(flags);


                X509Certificate2Collection certs = xStore.Certificates;
                foreach (X509Certificate2 xcert in certs)
                {
                    string xDn = xcert.Subject;
                    bool bOur = AreOurCert(xDn);
                    if (!bOur)
                    {
                        string cspName = GetCertCSP(xcert);
                        if (!string.IsNullOrEmpty(cspName))
                        {
                            bOur = AvailableCSP(cspName);
                        }
                    }
                    if (bOur)
                    {
                        availableCertList.Add(xcert);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("GetAvailableX509CertList Exception：" + e.ToString());
            }

            return availableCertList;
        }

        /// <summary>
        /// 删除证书(by sn)
        /// </summary>
        /// <param name="_selectedSlot"></param>
        /// <returns></returns>
        internal bool DelOldCert_Todel(Pkcs11Slot _selectedSlot)
        {
            // Deletes one certificate chosen by NotBefore time. Labeled certificates go into a
            // dictionary keyed by NotBefore, holding serial numbers. With exactly one entry
            // nothing is deleted and true is returned. Otherwise the list from UTCFn.SortDics is
            // taken, and the serial in its last entry is passed to DelCertBySN, so which
            // certificate goes depends on that sort order. Two certificates with the same
            // NotBefore make Dictionary.Add throw, which the catch reports as false.
            var Certs = new List<Pkcs11CertificateInfo>();
            var DelOldValue = string.Empty;
            // A null slot falls back to the slot stored in privedor.Service.
            if (_selectedSlot == null) _selectedSlot = privedor.Service._selectedSlot;
            try
            {
                Certs = _selectedSlot.ReadCertificates();
                // An empty token skips this block, leaves DelOldValue empty and ends at the false
                // return below.
                if (Certs.Count > 0)
                {
                    logger.Error("所有证书的数量：" + Certs.Count.ToString());
                    if (Certs != null && Certs.Count > 0)
                    {
                        //组装一个每个证书的SN和有效时间的队列
                        Dictionary<DateTime, string> jw = new Dictionary<DateTime, string>();
                        List<KeyValuePair<DateTime, String>> tjw;
                        foreach (Pkcs11CertificateInfo CertElement in Certs)
                        {
                            if (CertElement != null && CertElement.CkaLabel != null)
                            {
                                X509Certificate2 cert = null;
                                cert = new X509Certificate2(CertElement.CkaValue);
                                var sn = cert.GetSerialNumberString();
                                var ne = cert.NotBefore;

                                jw.Add(ne, sn);
                            }
                        }

                        tjw = null;
                        if (jw.Count == 1) return true;
                        tjw = UTCFn.SortDics(jw);
                        logger.Error("搜索出来的所有的证书DN以及有效截止日期：" + tjw?.ToString());
                        if (tjw == null) return false;
                        // The last entry of the sorted list is the deletion target; which end of
                        // the time range that is follows from SortDics.
                        var DelOld = tjw[tjw.Count - 1];
                        DelOldValue = DelOld.Value;
                        logger.Error("要删除的dn名称被搜索出来了:" + DelOldValue);
                    }
                    else
                    {
                        logger.Error("没有证书");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("删除证书报错：" + e.ToString());
                return false;
            }
            //删除dn此次不是要比对的是SN

            if (!string.IsNullOrEmpty(DelOldValue))
                return DelCertBySN(_selectedSlot, DelOldValue);
            logger.Error("DN获取出来为空");
            return false;
        }

        /// <summary>
        /// 删除所有旧的证书
        /// </summary>
        /// <param name="_selectedSlot"></param>
        /// <returns></returns>
        internal bool DelOldCert(Pkcs11Slot _selectedSlot, string newSN)
        {
            // Deletes every labeled certificate on the token except the one whose serial equals
            // newSN, compared case-insensitively, so "0A1B" keeps a certificate reported as
            // "0a1b". It returns false only when reading the slot or parsing a certificate throws,
            // including a null newSN once a labeled certificate is reached. An empty token returns
            // true, since the empty list skips the delete loop.
            var Certs = new List<Pkcs11CertificateInfo>();
            if (_selectedSlot == null) _selectedSlot = privedor.Service._selectedSlot;
            List<string> delSNList = new List<string>();
            try
            {
                Certs = _selectedSlot.ReadCertificates();
                if (Certs.Count > 0)
                {
                    logger.Error("所有证书的数量：" + Certs.Count.ToString());
                    if (Certs != null && Certs.Count > 0)
                    {

                        foreach (Pkcs11CertificateInfo CertElement in Certs)
                        {
                            if (CertElement != null && CertElement.CkaLabel != null)
                            {
                                X509Certificate2 cert = null;
                                cert = new X509Certificate2(CertElement.CkaValue);
                                var oldSN = cert.GetSerialNumberString();
                                if (oldSN.ToLower() != newSN.ToLower())
                                {
                                    delSNList.Add(oldSN);
                                }
                            }
                        }

                        if (delSNList.Count == 0) return true;
                    }
                    else
                    {
                        logger.Error("没有证书");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("删除证书报错：" + e.ToString());
                return false;
            }
            //删除dn此次不是要比对的是SN
            foreach (var i in delSNList)
            {
                // Deletion runs after the try, so each serial is attempted in turn; DelCertBySN
                // catches its own errors, and a failure here is only logged while the method still
                // returns true.
                if (!DelCertBySN(_selectedSlot, i))
                {
                    Pridevio.Entities.Globals.logger.Error("删除老证书失败：" + i);
                }
            }

            return true;
        }

        /// <summary>
        /// Reports whether the slot holds at least one certificate, as Code "0" with Result true or
        /// false. A read failure, including a null list reaching the Count in the log line, comes
        /// back as the E0x03000000 error carrying the exception message.
        /// </summary>
        internal UtcResult HashECert(Pkcs11Slot _selectedSlot)
        {
            Pridevio.Entities.UtcResult rt = new Pridevio.Entities.UtcResult();
            UtcResult a = new Pridevio.Entities.UtcResult();
            try
            {
                List<Pkcs11CertificateInfo> Certs = _selectedSlot.ReadCertificates();
                logger.Error("所有证书的数量：" + Certs.Count.ToString());
                if (Certs != null && Certs.Count >= 1)
                {
                    rt.Code = "0";
                    rt.Result = true;
                    return rt;
                }
                else
                {
                    rt.Code = "0";
                    rt.Result = false;
                    return rt;
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                a = UTConvert.ToErrRet(UtcErrs.ErrCode.E0x03000000, e.Message);
                return a;
            }
        }

        /// <summary>
        /// 判断是否是新证书
        /// </summary>
        /// <param name="_selectedSlot"></param>
        /// <param name="NewSerialNo"></param>
        /// <returns></returns>
        internal bool IsNewCert(Pkcs11Slot _selectedSlot, string NewSerialNo)
        {
            // Returns true when any labeled certificate on the slot has a SerialNumber exactly
            // equal to NewSerialNo. The comparison is case-sensitive, so the caller must pass the
            // uppercase hex form that SerialNumber produces. Errors are logged and give false.
            try
            {
                List<Pkcs11CertificateInfo> Certs = _selectedSlot.ReadCertificates();
                if (Certs != null && Certs.Count >= 1)
                {
                    foreach (Pkcs11CertificateInfo CertElement in Certs)
                    {
                        if (CertElement != null && CertElement.CkaLabel != null)
                        {
                            X509Certificate2 cert = null;
                            cert = new X509Certificate2(CertElement.CkaValue);
                            if (cert.SerialNumber == NewSerialNo)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("删除证书报错：" + e.ToString());
            }

            return false;
        }

        /// <summary>
        /// 通过序列号删除证书
        /// </summary>
        /// <param name="_selectedSlot"></param>
        /// <param name="serialNo"></param>
        /// <returns></returns>
        public bool DelCertBySN(Pkcs11Slot _selectedSlot, string serialNo)
        {
            // Deletes the first labeled certificate whose SerialNumber exactly equals serialNo,
            // then the first key object with the same CKA_ID. Reading is retried up to three
            // times, 100 ms apart, while the slot reports no certificates; if it still has none,
            // the method returns true because there is nothing to delete. It returns false when no
            // certificate matches or when a deletion fails.
            CKR err = CKR.CKR_OK;
            Pridevio.Entities.UtcResult rt = new Pridevio.Entities.UtcResult();
            try
            {
                List<Pkcs11CertificateInfo> Certs = null;
                for (int attempTimes = 0; attempTimes < 3; attempTimes++)
                {
                    Certs = _selectedSlot.ReadCertificates();
                    if (Certs != null && Certs.Count != 0) break;
                    logger.Error("DelCertBySN Get Cert Less One");
                    Thread.Sleep(100);
                }
                if (Certs != null && Certs.Count > 0)
                {
                    // Keys are read once before any deletion, so the list still holds the key
                    // paired with the certificate.
                    List<Pkcs11KeyInfo> Keys = _selectedSlot.ReadKeys();
                    foreach (Pkcs11CertificateInfo CertElement in Certs)
                    {
                        if (CertElement != null && CertElement.CkaLabel != null)
                        {
                            X509Certificate2 cert = null;
                            cert = new X509Certificate2(CertElement.CkaValue);
                            var sn = cert.SerialNumber;
                            if (serialNo == sn)
                            {
                                err = _selectedSlot.DeleteObject(CertElement);
                                if (err == CKR.CKR_OK)
                                {
                                    // CKA_ID bytes of the certificate and of each key are compared
                                    // as strings decoded with Encoding.Default, so identical byte
                                    // arrays always compare equal.
                                    string CertId = System.Text.Encoding.Default.GetString(CertElement.CkaId);
                                    foreach (Pkcs11KeyInfo KeyElement in Keys)
                                    {
                                        string KeyId = System.Text.Encoding.Default.GetString(KeyElement.CkaId);
                                        if (CertId.Equals(KeyId))
                                        {
                                            // err now holds the key deletion result; if no key
                                            // shares the ID, err keeps CKR_OK from the certificate
                                            // deletion and the method reports success.
                                            err = _selectedSlot.DeleteObject(KeyElement);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    Pridevio.Entities.Globals.logger.Error("DelCertBySN失败：" + serialNo);
                                }

                                if (err == CKR.CKR_OK)
                                {
                                    return true;
                                }
                                else
                                {
                                    rt = UTConvert.ToErrRet(UtcErrs.ErrCode.E0x03000019, "");
                                    logger.Error(JsonConvert.SerializeObject(rt) + "|" + err.ToString());
                                    // Thrown only to reach the catch below, which logs it and
                                    // makes the method return false.
                                    throw new Exception(rt.Code + "UTCError" + rt.Message);
                                }
                            }
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                logger.Error("删除证书报错：" + e.ToString());
            }

            return false;
        }

        /// <summary>
        /// 删除CKA证书内部删除证书算法
        /// </summary>
        /// <param name="pci"></param>
        /// <returns></returns>
        public static bool DelPkcs11Cert(Pkcs11Slot _selectedSlot, Pkcs11CertificateInfo pci)
        {
            // Deletes a certificate object and then its key, matched by CKA_ID decoded with
            // Encoding.Default. Returns true only when both deletions succeed. A null entry or
            // null label, a failed certificate deletion, or no key with the same ID gives false,
            // and in the last case the certificate is already gone. Slot exceptions are not caught
            // here.
            if (pci == null || pci.CkaLabel == null) return false;
            if (_selectedSlot.DeleteObject(pci) == CKR.CKR_OK)
            {
                string CertId = System.Text.Encoding.Default.GetString(pci.CkaId);
                List<Pkcs11KeyInfo> Keys = _selectedSlot.ReadKeys();
                foreach (Pkcs11KeyInfo KeyElement in Keys)
                {
                    string KeyId = System.Text.Encoding.Default.GetString(KeyElement.CkaId);
                    if (CertId.Equals(KeyId))
                    {
                        CKR getEr = _selectedSlot.DeleteObject(KeyElement);
                        if (getEr == CKR.CKR_OK)
                        {
                            Pridevio.Entities.Globals.logger.Error("DelPkcs11Cert run success");
                        }
                        else
                        {
                            Pridevio.Entities.Globals.logger.Error("DelPkcs11Cert run failed");
                        }

                        return getEr == CKR.CKR_OK;
                    }
                }
            }

            return false;
        }

        #endregion

        #region 证书申请

        public TorbeRio.Return SetCert(string certInfo, string cspName, string keyAlgorithm, int keyLength,
            string containerName, int certType, string keyPin = "")
        {
            // Imports an issued certificate through the CA component in a fixed order: set the key
            // algorithm, set CSP info (key length and CSP name), log in to the key, then import.
            // Only certType 1 performs the import; any other type, or CSP info returning false,
            // ends with E0x03000059. Each failing step maps to its own error code, and the outer
            // catch turns anything else into E0x03000000 with the message.
            TorbeRio.Return retCode = new TorbeRio.Return();

            bool bSetKeyAlg = false;
            bool bSetCSPInfo = false;

            try
            {
                try
                {
                    bSetKeyAlg = UTCWinApiAndComR.CFCA_SetKeyAlgorithm(keyAlgorithm, privedor.Service.getType, privedor.Service.InstanceOB);
                }
                catch (Exception ex)
                {
                    logger.Error(ex.ToString());
                    // A message starting with the Chinese null-reference text is reported as
                    // E0x03000049 instead of the general algorithm error E0x03000041.
                    if (ex.Message.Contains("未将对象引用设置到"))
                    {
                        retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000049, "");
                        return retCode;
                    }

                    logger.Error(ex.ToString() + UTCWinApiAndComR.GetLastErrorDesc(privedor.Service.getType, privedor.Service.InstanceOB));

                    retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000041, "");

                    return retCode;
                }

                if (!bSetKeyAlg)
                {
                    logger.Error("设置CSP失败，返回了flse");
                    retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000042, "");
                    return retCode;
                }

                //第三步：设置CSP信息
                try
                {
                    bSetCSPInfo = UTCWinApiAndComR.CFCA_SetCSPInfo(keyLength, cspName, privedor.Service.getType, privedor.Service.InstanceOB);
                }
                catch (Exception ex)
                {
                    logger.Error(ex.ToString() + UTCWinApiAndComR.GetLastErrorDesc(privedor.Service.getType, privedor.Service.InstanceOB));
                    retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000042, "");
                    return retCode;
                }

                // 第四步：导入签名证书
                if (bSetCSPInfo && certType == 1)
                {
                    try
                    {
                        // The PIN falls back to the cached UtcEUkey.KeyPin; with neither, no login
                        // is tried. Login failures are swallowed, so the import still runs.
                        if (string.IsNullOrEmpty(keyPin))
                        {
                            keyPin = Pridevio.Entities.UtcEUkey.KeyPin;
                        }
                        if (!string.IsNullOrEmpty(keyPin))
                        {
                            UTCKey.LoginKey(keyPin);
                        }
                    }
                    catch { }
                    try
                    {
                        // On false the component's last error text is logged and E0x03000043 is
                        // returned; a throwing call gives the same code.
                        if (UTCWinApiAndComR.CFCA_ImportSignCert(certType, certInfo, containerName, privedor.Service.getType, privedor.Service.InstanceOB))
                        {
                            retCode.Code = "0";
                            retCode.Result = "Success";
                            return retCode;
                        }
                        else
                        {
                            string lastErrorDesc = UTCWinApiAndComR.GetLastErrorDesc(privedor.Service.getType, privedor.Service.InstanceOB);
                            logger.Error("接口返回false：" + lastErrorDesc);
                            retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000043, "");
                            return retCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("单证：" + ex.ToString() + UTCWinApiAndComR.GetLastErrorDesc(privedor.Service.getType, privedor.Service.InstanceOB));
                        retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000043, "");
                        return retCode;
                    }
                }

                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000059, "");
                return retCode;
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000000, e.Message);
                return retCode;
            }
        }

        public TorbeRio.Return GetPKCS10(int certType, string dn, string cspName,
            int keyLength, string keyAlgorithm, string hashAlg, string keyPin = "")
        {
            // Generates a PKCS#10 request through the CA component and returns it in Result
            // together with the key container name. Parameters are validated first, then exactly
            // one key type must be detected. The steps then run in order: version probe,
            // permission check, CSP info, key algorithm, login, request generation, container
            // lookup. Parameter and step failures return coded results, but an unexpected key-type
            // count throws to the caller.
            TorbeRio.Return retCode = new TorbeRio.Return();

            bool bDetectPermission = false;
            string pkcs10 = string.Empty;
            string containerName = string.Empty;
            // certType is overwritten with 1 before validation, so the caller's value is not used
            // and requests are generated as type 1.
            certType = 1;
            UTCServices Utcs = new UTCServices();
            logger.Error("certType:" + certType.ToString() + "dn:" + dn + "cspName:" + cspName + "keyLength:" + keyLength.ToString() + "keyAlgorithm:" + keyAlgorithm + "hashAlg:" + hashAlg);
            //必须参数检查
            if (string.IsNullOrEmpty(dn))
            {
                logger.Error("dn不能为空");
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001, "");
                return retCode;
            }

            // Accepted key lengths are 1024, 2048, 4096 and 256; anything else gives E0x03000001,
            // the same code every parameter check returns.
            if (keyLength != 2048 && keyLength != 1024 && keyLength != 4096 && keyLength != 256)
            {
                logger.Error("密钥长度不正确:" + keyLength.ToString());
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001, "");
                return retCode;
            }

            if (string.IsNullOrEmpty(keyAlgorithm))
            {
                logger.Error("算法内容为空");
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001, "");
                return retCode;
            }

            if (string.IsNullOrEmpty(cspName))
            {
                logger.Error("csp名字为空");
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001, "");
                return retCode;
            }

            if (string.IsNullOrEmpty(hashAlg))
            {
                logger.Error("has算法不能为空");
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001, "");
                return retCode;
            }

            if (certType != 2 && certType != 1)
            {
                logger.Error("证书类型不能为空:" + certType.ToString());
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000001, "");
                return retCode;
            }

            // getKeyTypeAndLoadDll must report exactly one key type; zero or several both raise
            // E0x03000006 as an exception outside any try, so it leaves this method.
            List<string> keyTypeList = Utcs.getKeyTypeAndLoadDll();
            if (keyTypeList.Count <= 0)
            {
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000006, "");
                logger.Error(JsonConvert.SerializeObject(retCode));
                throw new Exception(retCode.Code + "UTCError" + retCode.Message);
            }
            else if (keyTypeList.Count > 1)
            {
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000006, "");
                logger.Error(JsonConvert.SerializeObject(retCode));
                throw new Exception(retCode.Code + "UTCError" + retCode.Message);
            }

            //第一步：调用ca服务器组件获取版本信息,相比之前没有什么用，只是用一下，测试一下服务器组件是否可用
            try
            {
                // The version string is unused; the call only probes the component. Only the
                // null-reference text stops the method (E0x03000049); other exceptions are logged
                // and ignored.
                string strVer = UTCWinApiAndComR.CFCA_GetVersion(privedor.Service.getType, privedor.Service.InstanceOB);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                if (ex.Message.Contains("未将对象引用设置到"))
                {
                    retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000049, "");
                    return retCode;
                }
            }

            //第二步：用户操作判断。CFCA SDK规范提供。建议开发商进行UI配合提示。DCS应用中该项操作基本不用处理，直接为True.
            try
            {
                // A throw here maps to E0x03000000; a false result maps to E0x03000046 in the next
                // block.
                bDetectPermission = UTCWinApiAndComR.CFCA_HavePermissiontoGenerateKeyPair(privedor.Service.getType, privedor.Service.InstanceOB);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString() + "||" + UTCWinApiAndComR.GetLastErrorDesc(privedor.Service.getType, privedor.Service.InstanceOB));
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000000, "");
                return retCode;
            }

            try
            {
                if (!bDetectPermission)
                {
                    retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000046, "");

                    return retCode;
                }

                // CSP info is set before the key algorithm here, the reverse of SetCert's order.
                if (!UTCWinApiAndComR.CFCA_SetCSPInfo(keyLength, cspName, privedor.Service.getType, privedor.Service.InstanceOB))
                {
                    retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000042, "");

                    return retCode;
                }

                bool setBitLen = UTCWinApiAndComR.CFCA_SetKeyAlgorithm(keyAlgorithm, privedor.Service.getType, privedor.Service.InstanceOB);

                if (!setBitLen)
                {
                    retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000041, "");

                    return retCode;
                }

                try
                {
                    try
                    {
                        if (string.IsNullOrEmpty(keyPin))
                        {
                            keyPin = Pridevio.Entities.UtcEUkey.KeyPin;
                        }
                        if (!string.IsNullOrEmpty(keyPin))
                        {
                            UTCKey.LoginKey(keyPin);
                        }
                    }
                    catch { }
                    //第六步：生成PKCS10
                    if (hashAlg.ToUpper().Equals("MD5"))
                    {
                        // A case-insensitive "MD5" selects the MD5 request call; every other hash
                        // name uses the standard call, so hashAlg is otherwise checked only for
                        // being non-empty. Both calls receive certType 1 and 0 as their third
                        // argument.
                        pkcs10 = UTCWinApiAndComR.CFCA_PKCS10CertRequisitionwithMD5(dn, certType, 0, privedor.Service.getType, privedor.Service.InstanceOB);
                    }
                    else
                    {
                        pkcs10 = UTCWinApiAndComR.CFCA_PKCS10CertRequisition(dn, certType, 0, privedor.Service.getType, privedor.Service.InstanceOB);
                    }
                }
                catch (Exception e)
                {
                    // Failures other than the null-reference text are logged and ignored, leaving
                    // pkcs10 empty; the container is still queried, and the empty request is
                    // reported later as E0x03000051.
                    logger.Error(e.ToString());
                    if (e.Message.Contains("未将对象引用设置到"))
                    {
                        retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000034, "");
                        return retCode;
                    }
                }

                //第七步，获取容器名称
                try
                {
                    containerName = UTCWinApiAndComR.CFCA_GetContainer(privedor.Service.getType, privedor.Service.InstanceOB);
                }
                catch (Exception e)
                {
                    logger.Error(e.ToString() + "||" + UTCWinApiAndComR.GetLastErrorDesc(privedor.Service.getType, privedor.Service.InstanceOB));
                    retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000048, "");
                    return retCode;
                }

                // The container check runs before the request check, so when both are empty the
                // caller sees E0x03000052.
                if (string.IsNullOrEmpty(containerName))
                {
                    retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000052, "");
                    return retCode;
                }

                if (string.IsNullOrEmpty(pkcs10))
                {
                    retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000051, "");
                    return retCode;
                }

                retCode.Code = "0";
                // For a request "MIIB..." and container "C1", Result becomes "MIIB...||C1".
                retCode.Result = pkcs10 + "||" + containerName;
                return retCode;
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString() + "||" + UTCWinApiAndComR.GetLastErrorDesc(privedor.Service.getType, privedor.Service.InstanceOB));
                retCode = UTConvert.ToFormatRet(UtcErrs.ErrCode.E0x03000000, ex.ToString());
                return retCode;
            }
        }

        #endregion

        #region 帮助方法

        /// <summary>
        /// 清空所有的证书
        /// </summary>
        internal static void RemoveX509StoreCert()
        {
            // Opens the CurrentUser personal store for writing and removes every certificate that
            // passes the same acceptance test as the lookups, logging each subject. Any exception,
            // including one rethrown by GetCertCSP, ends the loop silently, so certificates after
            // the failing one stay in the store.
            try
            {
                X509Store xStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                xStore.Open(OpenFlags.ReadWrite);
                X509Certificate2Collection certs = xStore.Certificates;
                foreach (X509Certificate2 xcert in certs)
                {
                    string xDn = xcert.Subject;
                    bool bOur = AreOurCert(xDn);
                    if (!bOur)
                    {
                        string cspName = GetCertCSP(xcert);
                        if (!string.IsNullOrEmpty(cspName))
                        {
                            bOur = AvailableCSP(cspName);
                        }
                    }
                    if (bOur)
                    {
                        xStore.Remove(xcert);
                        Pridevio.Entities.Globals.logger.Info("Try RemoveX509StoreCert:" + xcert.Subject);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 清除内存中的Key
        /// </summary>
        /// <param name="xcert"></param>
        internal static void ClearRsaPrivateKey(X509Certificate2 xcert)
        {
            // Skips SM2-family certificates; otherwise casts the private key to
            // RSACryptoServiceProvider and calls Clear on it. A certificate without a private key
            // leaves nothing to clear, and a key of another type makes the cast throw, which the
            // empty catch ignores.
            try
            {
                string alg = xcert.SignatureAlgorithm.Value;
                if (AreSM2Alg(alg)) return;

                var rsa = (System.Security.Cryptography.RSACryptoServiceProvider)xcert.PrivateKey;
                if (rsa != null)
                    rsa.Clear();
            }
            catch { }
        }

        /// <summary>
        /// 考虑内存久驻算法，找到签名证书
        /// </summary>
        /// <param name="certAlg"></param>
        /// <param name="certDn"></param>
        /// <param name="xcert"></param>
        /// <returns></returns>
        internal static string AnalyCertAlg(string certAlg, string certDn, X509Certificate2 xcert)
        {
            // Chooses the algorithm OID for a signing DN. When certDn equals the cached
            // UtcEUkey.CertDn and a cached CertAlg exists, the cached value wins even over a
            // caller-supplied certAlg. Otherwise an empty certAlg is taken from xcert when its
            // Subject equals certDn exactly, and a non-empty certAlg is returned unchanged.
            // Example: certDn "CN=A", cached DN "CN=B", empty certAlg and xcert subject "CN=A"
            // give xcert's signature OID.
            if (AreSameDn(certDn))
            {
                string alg = Pridevio.Entities.UtcEUkey.CertAlg;
                if (!string.IsNullOrEmpty(alg))
                    return alg;
            }

            if (string.IsNullOrEmpty(certAlg) && xcert != null && AreSameDn(certDn, xcert.Subject))
            {
                return xcert.SignatureAlgorithm.Value;
            }

            if (string.IsNullOrEmpty(certAlg) && AreSameDn(certDn))
            {
                certAlg = Pridevio.Entities.UtcEUkey.CertAlg;
            }

            return certAlg;
        }

        /// <summary>
        /// Checks a CSP name against a list chosen by UECfgs.CertSelection. "1" allows eight
        /// UTCKEYTAG names, "2" only microsoftCsp, and "3" twelve names including microsoftCsp but
        /// not UltraSec. "4" and any other value reject everything. Names are compared
        /// case-insensitively, and an empty name is always rejected.
        /// </summary>
        private static bool AvailableCSP(String cspName)
        {
            if (string.IsNullOrEmpty(cspName)) return false;

            string certSelection = UECfgs.CertSelection;
            if (certSelection.Equals("1"))
            {
                if (cspName.ToLower().Equals(UTCKEYTAG.feitianCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.longmaicfcaCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.jinkeCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.cfcaCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.longmaiYTCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.ulancfca.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.UltraSec.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.FTYTCsp.ToLower())
                    )
                    return true;
                else
                    return false;
            }
            else if (certSelection.Equals("2"))
            {
                if (cspName.ToLower().Equals(UTCKEYTAG.microsoftCsp.ToLower()))
                    return true;
                else
                    return false;
            }
            else if (certSelection.Equals("3"))
            {
                if (cspName.ToLower().Equals(UTCKEYTAG.feitianCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.longmaiCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.cfcaCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.hzyhCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.jinkeCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.YTCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.csptool.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.longmaicfcaCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.microsoftCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.longmaiYTCsp.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.ulancfca.ToLower()) ||
                    cspName.ToLower().Equals(UTCKEYTAG.FTYTCsp.ToLower())
                    )
                {
                    return true;
                }
                else
                    return false;
            }
            else if (certSelection.Equals("4"))
            {
                return false;
            }
            else
                return false;
        }
        
        /// <summary>
        /// Delegates to CertUtil.ChkCertUsage with mask 0x80; GetAvailableX509Cert uses it for the
        /// "signer" filter.
        /// </summary>
        private static bool AreSigCert(X509Certificate2 cert)
        {
            return CertUtil.ChkCertUsage(cert, 0x80);
        }

        /// <summary>
        /// Same check with mask 0x10, used for the "enc" filter.
        /// </summary>
        private static bool AreEncCert(X509Certificate2 cert)
        {
            return CertUtil.ChkCertUsage(cert, 0x10);
        }

        private static string GetCertCSP(X509Certificate2 cert)
        {
            // Reads the CERT_KEY_PROV_INFO_PROP_ID property with two calls: the first, with a null
            // buffer, only reports the needed size in cbData; then a buffer one byte larger is
            // allocated, filled and marshaled to CRYPT_KEY_PROV_INFO. Returns the provider name,
            // or "" when the first call returns false or the name is empty.
            const int CERT_KEY_PROV_INFO_PROP_ID = 2;
            try
            {
                int cbData = 1000;
                IntPtr ptr = IntPtr.Zero;

                if (UTCWinApiAndComR.CertGetCertificateContextProperty(cert.Handle,
                    CERT_KEY_PROV_INFO_PROP_ID, ptr, ref cbData))
                {
                    ptr = Marshal.AllocHGlobal(cbData + 1);
                    UTCWinApiAndComR.CertGetCertificateContextProperty(cert.Handle, CERT_KEY_PROV_INFO_PROP_ID,
                        ptr, ref cbData);

                    CRYPT_KEY_PROV_INFO keyProvInfo =
                        (CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(ptr, typeof(CRYPT_KEY_PROV_INFO));

                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptr);
                    }

                    if (keyProvInfo.pwszProvName != null && !keyProvInfo.pwszProvName.Equals(""))
                    {
                        return keyProvInfo.pwszProvName;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                // Rethrown after logging, so the caller's catch decides the outcome:
                // GetAvailableX509Cert returns null, GetAvailableX509CertList returns its partial
                // list, and RemoveX509StoreCert stops.
                throw e;
            }

            return "";
        }

        /// <summary>
        /// Treats a subject as accepted when it contains any comma-separated fragment of
        /// UECfgs.NSCfg.ZOUS, as a case-sensitive substring; a setting "O=X,OU=Y" accepts any
        /// subject containing "OU=Y". A null or empty subject or setting gives false. Empty entries
        /// between commas are dropped, so they cannot match every subject.
        /// </summary>
        private static bool AreOurCert(string dn)
        {
            if (string.IsNullOrEmpty(dn))
            {
                return false;
            }

            string nsId = UECfgs.NSCfg.ZOUS;
            if (!string.IsNullOrEmpty(nsId))
            {
                string[] ours = nsId.Split(new[] { ",", }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string our in ours)
                {
                    if (dn.Contains(our))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// safeDn must exactly equal the uppercased CipherUtil.SM3DigestHMac result for the
        /// subject, so a lowercase safeDn never matches. A null safeDn throws, which
        /// GetAvailableX509Cert's catch turns into null.
        /// </summary>
        private static bool AreSafeCertDn(string dn, string safeDn)
        {
            return safeDn.Equals(Pridevio.Utils.CipherUtil.SM3DigestHMac(dn).ToUpper());
        }

        /// <summary>
        /// Returns certAlg, or, when it is empty and certDn matches the cached DN, the cached
        /// UtcEUkey.CertAlg; a null from either becomes string.Empty.
        /// </summary>
        private static string CheckCertAlg(string certAlg, string certDn)
        {
            if (string.IsNullOrEmpty(certAlg) && AreSameDn(certDn))
            {
                certAlg = Pridevio.Entities.UtcEUkey.CertAlg;
            }

            if (string.IsNullOrEmpty(certAlg))
            {
                return string.Empty;
            }

            return certAlg;
        }

        /// <summary>
        /// Compares with the DN cached in UtcEUkey.
        /// </summary>
        private static bool AreSameDn(string certDn)
        {
            return AreSameDn(certDn, Pridevio.Entities.UtcEUkey.CertDn);
        }

        /// <summary>
        /// Exact, case-sensitive equality; a null or empty certDn never matches, even when keyDn is
        /// empty too.
        /// </summary>
        private static bool AreSameDn(string certDn, string keyDn)
        {
            return !string.IsNullOrEmpty(certDn) && certDn.Equals(keyDn);
        }

        /// <summary>
        /// 是否是SM2 算法
        /// </summary>
        /// <param name="alg"></param>
        /// <returns></returns>
        public static bool AreSM2Alg(string alg)
        {
            // Accepts alg when it equals the first fixed OID string, contains the second as a
            // substring, or passes AreSM3Digest; a null alg fails all three tests and returns
            // false.
            var flag = alg == "1.2.156.10197.1.501" || (alg != null && alg.Contains("1.2.156.10197.1.301"));
            if (!flag)
            {
                flag = AreSM3Digest(alg);
            }

            return flag;
        }

        /// <summary>
        /// 是否是SM3算法
        /// </summary>
        /// <param name="alg"></param>
        /// <returns></returns>
        public static bool AreSM3Digest(string alg)
        {
            // Exact, case-sensitive match against one OID string or the names "SM3" and "SM-3", so
            // "sm3" is rejected.
            return alg == "1.2.156.10197.1.401" || "SM3".Equals(alg) || "SM-3".Equals(alg);
        }

        #endregion
    }
}
