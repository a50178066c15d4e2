/*
 * Keeps a list of seal parameters on a PKCS#11 token as one encrypted data object, and reads,
 * replaces, adds to and updates that list. SetSealParm, GetSealParm, AddSealParm and
 * UpdateSealParm each call their WithOutLogOut counterpart and then, in a finally block, log out
 * of the slot and dispose the library. The WithOutLogOut variants leave the session open, so they
 * can call one another, as AddSealParmWithOutLogOut does with SetSealParmWithOutLogOut. Each
 * operation reads the token's data objects and token info, builds the cipher key from the serial
 * number plus UTCKEYTAG.utckey, finds the target object by its label ("0" for seal parameters,
 * "10" in SetLisence) and decrypts its value. Changes are written through the shared _selectedSlot
 * by deleting the old object and creating a new one from an attribute list, and every result is a
 * serialized TorbeRio.Return.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.Pkcs11Admin;

namespace privedor
{
    /// <summary>
    /// 对UKEY的操作
    /// </summary>
    partial class Service
    {
        /// <summary>
        /// 签章参数信息封装
        /// </summary>
        /// <param name="authStr"></param>
        /// <param name="KidAndUTCkey"></param>
        /// <returns></returns>
        [Obsolete]
        public List<Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute> DoSealParm(string authStr, string KidAndUTCkey, bool isNotEmptySealParm)
        {
            // Builds the attribute list for a new seal-parameter data object. authStr is encrypted
            // into authStrEncry, and each configured common attribute is filled, or left out,
            // according to the keyParm entry at the same position.
            string authStrEncry = "";
            // authStr is turned into bytes with Encoding.Default, and the readers in this file
            // decode decrypted bytes with Encoding.Default too, so the round trip holds only when
            // writer and reader use the same default encoding.
            authStrEncry = TorbeRio.PRIDEVIOEnDe.UTCEncryptString(Encoding.Default.GetBytes(authStr), KidAndUTCkey);
            List<Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute> pattList = new List<Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute>();
            // The attribute set comes from the Pkcs11Admin configuration for data objects, and
            // only its CommonAttributes are walked below.
            Net.Pkcs11Admin.Configuration.ClassAttributesDefinition laCad = Pkcs11Admin.Instance.Config.DataObjectAttributes;
            String key = null;
            String value = null;
            // keyParm is paired with CommonAttributes by position: entry i gives the bytes for the
            // i-th attribute, so the loop needs at most eight common attributes, or keyParm[8]
            // throws IndexOutOfRangeException. The readers look for the label "0", which is entry
            // 4, and the encrypted text is entry 7, so they reach CKA_LABEL and CKA_VALUE only
            // when those attributes sit at positions 4 and 7.
            object[] keyParm = new object[8] { "CKO_DATA", "True", true, "False", "0", "sealParm", "", authStrEncry };
            int keyParmIndex = 0;
            // CKA_APPLICATION always gets these UTF-8 bytes, whatever keyParm holds at its
            // position.
            byte[] CkaAppLabel = Encoding.UTF8.GetBytes("sealParm".ToString());

            foreach (var aDataAtt in laCad.CommonAttributes)
            {
                // Each attribute starts from its configured default and is replaced below only
                // when its name is one of the six handled ones.
                Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute aDataObjAtt = Net.Pkcs11Admin.Configuration.StringUtils.GetDefaultAttribute(
                    aDataAtt.Value, aDataAtt.CreateDefaultValue);
                // key receives the attribute's name, which picks the override below. value is
                // filled in but not read.
                Net.Pkcs11Admin.Configuration.StringUtils.GetAttributeNameAndValue(aDataObjAtt, out key, out value);

                // This is computed for every attribute but used only by CKA_LABEL and CKA_VALUE.
                // Non-string entries go through ToString, so the bool true becomes "True".
                byte[] keyParmBytes = Encoding.Default.GetBytes(keyParm[keyParmIndex].ToString());
                if ("CKA_TOKEN".Equals(key))
                {
                    // The object is kept on the token and, through the next two overrides, is
                    // private and not modifiable, so its value cannot be changed in place. The
                    // callers delete and recreate it instead.
                    aDataObjAtt = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(aDataObjAtt.Type, true);
                }
                if ("CKA_PRIVATE".Equals(key))
                {
                    aDataObjAtt = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(aDataObjAtt.Type, true);
                }
                if ("CKA_MODIFIABLE".Equals(key))
                {
                    aDataObjAtt = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(aDataObjAtt.Type, false);
                }
                if ("CKA_LABEL".Equals(key))
                {
                    // Label and value both take the keyParm bytes for the current position,
                    // encoded with Encoding.Default.
                    aDataObjAtt = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(aDataObjAtt.Type, keyParmBytes);
                }
                if ("CKA_VALUE".Equals(key))
                {
                    aDataObjAtt = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(aDataObjAtt.Type, keyParmBytes);
                }
                if ("CKA_APPLICATION".Equals(key))
                {
                    aDataObjAtt = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(aDataObjAtt.Type, CkaAppLabel);
                }
                // An attribute whose keyParm entry is the empty string is left out of the list.
                // Entry 6 is "", so the seventh common attribute is never sent. The bool entry at
                // index 2 is not a string, never equals "", and its attribute is kept.
                if (!"".Equals(keyParm[keyParmIndex]))
                {
                    pattList.Add(aDataObjAtt);
                }
                // The index moves on for skipped attributes too, which keeps the positional
                // pairing with keyParm.
                keyParmIndex++;
            }
            if (pattList != null)
            {
                return pattList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 导入证书公钥信封（试用授权pin初始化）
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public string SetLisence(string pin)
        {
            // Makes sure the token holds the object labelled "10". If one exists, its decrypted
            // content goes to DoAuthStr and is written again. If none exists, DoAuthStr builds one
            // from an empty string.
            TorbeRio.Return rs = new TorbeRio.Return();
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();
            // A null or empty pin returns before the try, so on this path the finally that logs
            // out and disposes the library does not run.
            if (pin == null || pin.Equals(""))
            {//参数类型错误
                rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rs);
            }
            try
            {
                List<Pkcs11DataObjectInfo> p11doi = null;
                Pkcs11TokenInfo p11ti = null;
                // With no selected slot, the pin is used to fetch the data objects and token info.
                // With a slot already selected, the same pair is read from that slot, and the pin
                // is not used for it.
                if(_selectedSlot == null)
                {
                    List<object> keyList = GetKeyInfoWithOutLogout(pin);
                    // GetKeyInfoWithOutLogout returns a list whose item 0 is the data object list
                    // and item 1 the token info. The casts throw InvalidCastException if that
                    // order differs.
                    p11doi = (List<Pkcs11DataObjectInfo>)keyList[0];
                    p11ti = (Pkcs11TokenInfo)keyList[1];
                }
                else
                {
                    p11doi = _selectedSlot.ReadDataObjects();
                    p11ti = _selectedSlot.ReadTokenInfo();
                }
                // A null data object list reports the same code, E0x03000001, as the empty-pin
                // check.
                if (p11doi == null)
                {//读取序列号和kid出错
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
                if (p11ti == null)
                {//序列号错误
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
                string sn = p11ti.SerialNumber;
                // The key is the token's serial number followed by UTCKEYTAG.utckey, so each
                // token's objects are encrypted and decrypted with a key built from its own
                // serial.
                string skey = sn + TorbeRio.UTCKEYTAG.utckey;
                bool isSealParmCon = false;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (var p11d in p11doi)
                {
                    string str = "";
                    str = p11d.CkaLabel;
                    logger.Info("CkaApplication:" + p11d.CkaApplication + "，CkaLabel：" + str);
                    // && binds tighter than ||, so the test is (isSealParmCon && p11d == null) or
                    // a label that is null, "10", or "10" with a trailing NUL. p11d.CkaLabel was
                    // already read above, so in practice the label decides. The first match wins,
                    // because its block always returns.
                    if (isSealParmCon && p11d == null || (str == null || str.Equals("10\0") || str.Equals("10")))
                    {
                        isSealParmCon = true;
                        //签章信息是否存在
                        try
                        {
                            string utcValue = null;
                            byte[] utcValueB = null;
                            // ExportDataObject puts the raw value in utcValueB. Those bytes hold
                            // the encrypted text as UTF-8, decoded before decryption. The
                            // decrypted bytes are then decoded with Encoding.Default.
                            _selectedSlot.ExportDataObject(p11d, out utcValue, out utcValueB);
                            string strImportEn = System.Text.Encoding.UTF8.GetString(utcValueB);
                            byte[] strImport = TorbeRio.PRIDEVIOEnDe.UTCDecryptString(strImportEn, skey);
                            strImportEn = System.Text.Encoding.Default.GetString(strImport);
                            // Every CRLF pair is removed. A lone \r or \n stays in the text.
                            strImportEn = strImportEn.Replace("\r\n", "");
                            // The existing object p11d is passed along with the cleaned decrypted
                            // text and the key. The remaining arguments are fixed flags and empty
                            // strings.
                            List<Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute> pattList = DoAuthStr(
                                p11d, sn, strImportEn, skey,
                                true, false, "", "", false,
                                "", false, "", false,
                                "", false, "", false, "");
                            // A false result from CreateObjectToKey still gives Code "0". Success
                            // and failure differ only in Result "true" versus Message "false", and
                            // the other writers in this file follow the same rule.
                            if (Pridevio.Cores.UTCKey.CreateObjectToKey(_selectedSlot, pattList))
                            {//成功
                                rs.Code = "0";
                                rs.Result = "true";
                            }
                            else
                            {
                                rs.Code = "0";
                                rs.Message = "false";
                            }
                            return JsonConvert.SerializeObject(rs);
                        }
                        catch (Exception e)
                        {
                            // Errors from export, decryption or creation become the JSON reply
                            // through HandleException, and the outer finally still logs out and
                            // disposes.
                            return u.HandleException(e, out rs);
                        }
                    }
                }
                // No object labelled "10" was found, so DoAuthStr gets a null object and empty
                // content and builds a fresh attribute list.
                if (!isSealParmCon)
                {
                    List<Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute> dataAttributeList = DoAuthStr(
                        null, sn, "",
                        skey, false, false, "",
                        "", false, "",
                        false, "", false,
                        "", false, "", false, "");
                    if (Pridevio.Cores.UTCKey.CreateObjectToKey(_selectedSlot, dataAttributeList))
                    {//成功
                        rs.Code = "0";
                        rs.Result = "true";
                    }
                    else
                    {
                        rs.Code = "0";
                        rs.Message = "false";
                    }
                    return JsonConvert.SerializeObject(rs);
                }
            }
            catch (Exception e)
            {
                return u.HandleException(e, out rs);
            }
            finally
            {
                // Runs after every path inside the try, the early returns included, so the session
                // is closed and the library released before SetLisence returns.
                LogOutFromSlot();
                DisposeLibrary();
            }

            return JsonConvert.SerializeObject(rs);
        }

        /// <summary>
        /// 重置签章参数信息
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="sealID"></param>
        /// <param name="sealType"></param>
        /// <param name="sealName"></param>
        /// <returns></returns>
        public string SetSealParm(string pin, string sealID, string sealType, string sealName)
        {
            // Delegates to SetSealParmWithOutLogOut and always logs out and disposes afterwards,
            // so each call ends its own session.
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();
            TorbeRio.Return rs = new TorbeRio.Return();
            try
            {
                return SetSealParmWithOutLogOut(pin, sealID, sealType, sealName);
            }
            catch (Exception e)
            {
                return u.HandleException(e, out rs);
            }
            finally
            {
                LogOutFromSlot();
                DisposeLibrary();
            }
        }

        /// <summary>
        /// Replaces all seal-parameter content with a single entry. Every object labelled "0" is
        /// deleted, then one new object holding a one-element JSON array is created. The session is
        /// left open, which lets AddSealParmWithOutLogOut fall back to this method.
        /// </summary>
        [Obsolete]
        internal string SetSealParmWithOutLogOut(string pin, string sealID, string sealType, string sealName)
        {
            TorbeRio.Return rs = new TorbeRio.Return();
            String strSealID = "sealID";
            String strSealType = "sealType";
            String strSealName = "sealName";
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();
            if (pin == null || pin.Equals(""))
            {//参数类型错误
                rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rs);
            }
            try
            {
                // Unlike SetLisence, this always reads through GetKeyInfoWithOutLogout with the
                // pin, whether or not a slot is already selected.
                List<object> keyList = GetKeyInfoWithOutLogout(pin);
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)keyList[0];
                if (p11doi == null)
                {//读取序列号和kid出错
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
                Pkcs11TokenInfo p11ti = (Pkcs11TokenInfo)keyList[1];
                if (p11ti == null)
                {//序列号错误
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
                string sn = p11ti.SerialNumber;
                string skey = sn + TorbeRio.UTCKEYTAG.utckey;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                // For sealID "A1", sealType "t" and sealName "n", the stored text becomes
                // [{"sealID":"A1","sealType":"t","sealName":"n"}]. No signature field is written
                // on this path.
                JArray joa = new JArray();
                JObject job = new JObject();
                job.Add(strSealID, sealID);
                job.Add(strSealType, sealType);
                job.Add(strSealName, sealName);
                joa.Add(job);
                string strKDFDgVal = JsonConvert.SerializeObject(joa);
                foreach (var p11d in p11doi)
                {
                    string str = "";
                    str = p11d.CkaLabel;
                    logger.Info("CkaApplication:" + p11d.CkaApplication + "，CkaLabel：" + str);
                    // The loop does not stop at the first match. Every object labelled "0" or
                    // "0\0" is deleted, so earlier entries are discarded, not merged.
                    if (p11d == null || (str != null && (str.Equals("0\0") || str.Equals("0"))))
                    {
                        try
                        {
                            // A failed delete ends the call before anything new is created.
                            Pridevio.Cores.UTCKey.DeleteObjectFormKey(_selectedSlot, p11d);
                        }
                        catch (Exception e)
                        {
                            return u.HandleException(e, out rs);
                        }
                    }
                }
                // loginAndRemeberPin is called with the pin after the deletions and before the new
                // object is created.
                loginAndRemeberPin(pin);
                // DoSealParm encrypts the serialized array under skey and returns the attributes
                // that CreateObjectToKey writes.
                List<Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute> p11doiAttributeList = DoSealParm(strKDFDgVal, skey, false);
                if (Pridevio.Cores.UTCKey.CreateObjectToKey(_selectedSlot, p11doiAttributeList))
                {//成功
                    rs.Code = "0";
                    rs.Result = "true";
                }
                else
                {
                    rs.Code = "0";
                    rs.Message = "false";
                }
                return JsonConvert.SerializeObject(rs);
            }
            catch (Exception e)
            {
                return u.HandleException(e, out rs);
            }
        }

        /// <summary>
        /// 获取所有签章参数信息
        /// </summary>
        /// <param name="pin"></param>
        /// <returns></returns>
        public string GetSealParm(string pin)
        {
            // Delegates to GetSealParmWithOutLogOut and always logs out and disposes afterwards.
            TorbeRio.Return rs = new TorbeRio.Return();
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();
            try
            {
                return GetSealParmWithOutLogOut(pin);
            }
            catch (Exception e)
            {
                return u.HandleException(e, out rs);
            }
            finally
            {
                LogOutFromSlot();
                DisposeLibrary();
            }
        }

        /// <summary>
        /// Returns the decrypted text of the first object labelled "0" as Result with Code "0", or
        /// E0x03000038 when no such object exists. Unlike SetLisence, it keeps any CRLF pairs in
        /// the text.
        /// </summary>
        internal string GetSealParmWithOutLogOut(string pin)
        {
            TorbeRio.Return rs = new TorbeRio.Return();
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();

            if (pin == null || pin.Equals(""))
            {//参数类型错误
                rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rs);
            }
            try
            {
                // The token is read through the pin each time, whether or not a slot is already
                // selected.
                List<object> keyList = GetKeyInfoWithOutLogout(pin);
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)keyList[0];
                if (p11doi == null)
                {//读取序列号和kid出错
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
                Pkcs11TokenInfo p11ti = (Pkcs11TokenInfo)keyList[1];
                if (p11ti == null)
                {//序列号错误
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
                string sn = p11ti.SerialNumber;
                string skey = sn + TorbeRio.UTCKEYTAG.utckey;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                int p11doiCount = 0;
                foreach (var p11d in p11doi)
                {
                    string str = "";
                    str = p11d.CkaLabel;
                    logger.Info("CkaApplication:" + p11d.CkaApplication + "，CkaLabel：" + str);
                    if (p11d == null || (str != null && (str.Equals("0\0") || str.Equals("0"))))
                    {
                        string utcValue = null;
                        byte[] utcValueB = null;
                        _selectedSlot.ExportDataObject(p11d, out utcValue, out utcValueB);
                        string strImportEn = System.Text.Encoding.UTF8.GetString(utcValueB);
                        byte[] strImport = TorbeRio.PRIDEVIOEnDe.UTCDecryptString(strImportEn, skey);

                        strImportEn = System.Text.Encoding.Default.GetString(strImport);
                        // The first match returns at once, so p11doiCount is at most 1, and only
                        // one object is read even if several carry the label.
                        p11doiCount += 1;
                        rs.Code = "0";
                        rs.Result = strImportEn;
                        return JsonConvert.SerializeObject(rs);
                    }
                }
                // Reached only when no object matched, so the count is 0 here.
                if (p11doiCount == 0)
                {
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000038));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
            }
            catch (Exception e)
            {
                return u.HandleException(e, out rs);
            }
            return JsonConvert.SerializeObject(rs);
        }

        /// <summary>
        /// Does the same lookup as the pin overload, but works on data objects and token info the
        /// caller has already read, so it neither logs in nor reads them again. _selectedSlot must
        /// still be the slot those objects came from, because the export goes through it.
        /// </summary>
        internal string GetSealParmWithOutLogOut(List<Pkcs11DataObjectInfo> p11doi, Pkcs11TokenInfo p11ti)
        {
            TorbeRio.Return rs = new TorbeRio.Return();
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();

            // A null list or null token info returns the parameter error. An empty list passes and
            // ends with E0x03000038 below.
            if (p11doi == null || p11doi.Equals("") || p11ti == null || p11ti.Equals(""))
            {//参数类型错误
                rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rs);
            }
            try
            {
                string sn = p11ti.SerialNumber;
                string skey = sn + TorbeRio.UTCKEYTAG.utckey;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                int p11doiCount = 0;
                foreach (var p11d in p11doi)
                {
                    string str = "";
                    str = p11d.CkaLabel;
                    logger.Info("CkaApplication:" + p11d.CkaApplication + "，CkaLabel：" + str);
                    if (p11d == null || (str != null && (str.Equals("0\0") || str.Equals("0"))))
                    {
                        string utcValue = null;
                        byte[] utcValueB = null;
                        _selectedSlot.ExportDataObject(p11d, out utcValue, out utcValueB);
                        string strImportEn = System.Text.Encoding.UTF8.GetString(utcValueB);
                        byte[] strImport = TorbeRio.PRIDEVIOEnDe.UTCDecryptString(strImportEn, skey);

                        strImportEn = System.Text.Encoding.Default.GetString(strImport);
                        p11doiCount += 1;
                        rs.Code = "0";
                        rs.Result = strImportEn;
                        return JsonConvert.SerializeObject(rs);
                    }
                }
                if (p11doiCount == 0)
                {
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000038));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
            }
            catch (Exception e)
            {
                return u.HandleException(e, out rs);
            }
            return JsonConvert.SerializeObject(rs);
        }

        /// <summary>
        /// 新增签章参数信息
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="sealID"></param>
        /// <param name="sealType"></param>
        /// <param name="sealName"></param>
        /// <returns></returns>
        public string AddSealParm(string pin, string sealID, string sealType, string sealName)
        {
            // Delegates to AddSealParmWithOutLogOut with no signature, so sealDigital keeps its
            // default "", and always logs out and disposes afterwards.
            TorbeRio.Return rs = new TorbeRio.Return();
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();
            try
            {
                return AddSealParmWithOutLogOut(pin, sealID, sealType, sealName);
            }
            catch (Exception e)
            {
                return u.HandleException(e, out rs);
            }
            finally
            {
                LogOutFromSlot();
                DisposeLibrary();
            }
        }

        /// <summary>
        /// Adds or replaces one entry in the stored array. The first object labelled "0" is
        /// decrypted and parsed, any entry with the same sealID is removed, and the new entry with
        /// its signature is appended. The old object is then deleted and a new one created. With no
        /// such object, the method falls back to SetSealParmWithOutLogOut.
        /// </summary>
        public string AddSealParmWithOutLogOut(string pin, string sealID, string sealType, string sealName, string sealDigital = "")
        {
            TorbeRio.Return rs = new TorbeRio.Return();
            String strSealID = "sealID";
            String strSealType = "sealType";
            String strSealName = "sealName";
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();
            // isAdded becomes true only after the old object is deleted and the new entry
            // appended, and it gates the write below.
            bool isAdded = false;
            if (pin == null || pin.Equals(""))
            {//参数类型错误
                rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rs);
            }
            try
            {
                List<object> keyList = GetKeyInfoWithOutLogout(pin);
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)keyList[0];
                if (p11doi == null)
                {//读取序列号和kid出错
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
                Pkcs11TokenInfo p11ti = (Pkcs11TokenInfo)keyList[1];
                if (p11ti == null)
                {//序列号错误
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
                string sn = p11ti.SerialNumber;
                string skey = sn + TorbeRio.UTCKEYTAG.utckey;
                bool isSealParmCon = false;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (var p11d in p11doi)
                {
                    string str = "";
                    str = p11d.CkaLabel;
                    logger.Info("CkaApplication:" + p11d.CkaApplication + "，CkaLabel：" + str);
                    // As in SetLisence, && binds first. Here the label "0" or "0\0" selects the
                    // object, and the first match returns.
                    if (isSealParmCon && p11d == null || (str != null && (str.Equals("0\0") || str.Equals("0"))))
                    {
                        isSealParmCon = true;
                        try
                        {
                            string utcValue = null;
                            byte[] utcValueB = null;
                            _selectedSlot.ExportDataObject(p11d, out utcValue, out utcValueB);
                            string strImportEn = System.Text.Encoding.UTF8.GetString(utcValueB);
                            byte[] strImport = TorbeRio.PRIDEVIOEnDe.UTCDecryptString(strImportEn, skey);
                            strImportEn = System.Text.Encoding.Default.GetString(strImport);
                            JArray sealParmArray = null;
                            JArray resultArray = null;
                            try
                            {
                                // The cast throws if the stored JSON is not an array, and the
                                // error goes to HandleException. resultArray is the same JArray
                                // instance as sealParmArray, so the removal and the later Add act
                                // on one array.
                                sealParmArray = (JArray)JsonConvert.DeserializeObject(strImportEn);
                                resultArray = sealParmArray;
                                try
                                {
                                    // break stops the walk right after Remove changes the array
                                    // being enumerated.
                                    foreach (JToken jo in sealParmArray.Children())
                                    {
                                        // Matching is by equality of sealID. Every
                                        // stored entry must have a sealID field. Otherwise
                                        // SelectToken returns null, ToString throws and the call
                                        // ends in HandleException.
                                        if (jo.SelectToken(strSealID).ToString().Equals(sealID))
                                        {
                                            // A duplicate sealID is logged with E0x03000029 but
                                            // not rejected. The old entry is dropped and replaced
                                            // by the new one appended below.
                                            rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000029));
                                            logger.Error(JsonConvert.SerializeObject(rs));
                                            sealParmArray.Remove(jo);
                                            resultArray = sealParmArray;
                                            break;
                                        }
                                    }
                                    //存在则先删除之后添加-----------------
                                    try
                                    {
                                        // The old token object is deleted before the new one is
                                        // created. If the later create fails, the deleted object
                                        // is not put back.
                                        Pridevio.Cores.UTCKey.DeleteObjectFormKey(_selectedSlot, p11d);
                                    }
                                    catch (Exception e)
                                    {
                                        return u.HandleException(e, out rs);
                                    }
                                    // New entries go to the end. For a stored
                                    // [{"sealID":"1",...},{"sealID":"2",...}] and sealID "1", the
                                    // result is the "2" entry followed by the new "1" entry, whose
                                    // signature is sealDigital.
                                    JObject jo1 = new JObject();
                                    jo1.Add(strSealID, sealID);
                                    jo1.Add(strSealType, sealType);
                                    jo1.Add(strSealName, sealName);
                                    jo1.Add("signature", sealDigital);
                                    resultArray.Add(jo1);
                                    isAdded = true;
                                }
                                catch (Exception e)
                                {
                                    return u.HandleException(e, out rs);
                                }
                            }
                            catch (Exception e)
                            {
                                return u.HandleException(e, out rs);
                            }

                            // The array is serialized again after parsing, so the stored text is
                            // compact JSON, whatever its earlier formatting.
                            strImportEn = JsonConvert.SerializeObject(resultArray);
                            if (isAdded)
                            {//添加成功
                                List<Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute> p11doiAttributeList = DoSealParm(strImportEn, skey, true);
                                if (Pridevio.Cores.UTCKey.CreateObjectToKey(_selectedSlot, p11doiAttributeList))
                                {//成功
                                    rs.Code = "0";
                                    rs.Result = "true";
                                }
                                else
                                {
                                    rs.Code = "0";
                                    rs.Message = "false";
                                }
                                return JsonConvert.SerializeObject(rs);
                            }
                            else
                            {
                                rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000028));
                                logger.Error(JsonConvert.SerializeObject(rs));
                                return JsonConvert.SerializeObject(rs);
                            }
                        }
                        catch (Exception e)
                        {
                            return u.HandleException(e, out rs);
                        }
                    }
                }
                if (!isSealParmCon)
                {
                    // With no seal-parameter object, SetSealParmWithOutLogOut builds a fresh
                    // one-entry array and reads the token info again with the pin. sealDigital is
                    // not passed on, so that entry has no signature field.
                    return SetSealParmWithOutLogOut(pin, sealID, sealType, sealName);
                }
            }
            catch (Exception e)
            {
                return u.HandleException(e, out rs);
            }
            return JsonConvert.SerializeObject(rs);
        }

        /// <summary>
        /// 修改签章参数信息
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="sealID"></param>
        /// <param name="sealType"></param>
        /// <param name="sealName"></param>
        /// <returns></returns>
        public string UpdateSealParm(string pin, string sealID, string sealType, string sealName)
        {
            // Delegates to UpdateSealParmWithOutLogOut and always logs out and disposes
            // afterwards.
            TorbeRio.Return rs = new TorbeRio.Return();
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();
            try
            {
                return UpdateSealParmWithOutLogOut(pin, sealID, sealType, sealName);
            }
            catch (Exception e)
            {
                return u.HandleException(e, out rs);
            }
            finally
            {
                LogOutFromSlot();
                DisposeLibrary();
            }
        }

        /// <summary>
        /// Replaces the entry whose sealID matches, in the first object labelled "0". It returns
        /// E0x03000038 when there is no such object and E0x03000039 when no entry matches.
        /// Otherwise the old object is deleted and recreated holding the updated array.
        /// </summary>
        internal string UpdateSealParmWithOutLogOut(string pin, string sealID, string sealType, string sealName)
        {
            TorbeRio.Return rs = new TorbeRio.Return();
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();
            string strSealID = "sealID";
            string strSealType = "sealType";
            string strSealName = "sealName";
            bool isAdded = false;
            if (pin == null || pin.Equals(""))
            {//参数类型错误
                rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rs);
            }
            try
            {
                List<object> keyList = GetKeyInfoWithOutLogout(pin);
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)keyList[0];
                if (p11doi == null)
                {//读取序列号和kid出错
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
                Pkcs11TokenInfo p11ti = (Pkcs11TokenInfo)keyList[1];
                if (p11ti == null)
                {//序列号错误
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
                string sn = p11ti.SerialNumber;
                string skey = sn + TorbeRio.UTCKEYTAG.utckey;
                bool isSealParmCon = false;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (var p11d in p11doi)
                {
                    string str = "";
                    str = p11d.CkaLabel;
                    logger.Info("CkaApplication:" + p11d.CkaApplication + "，CkaLabel：" + str);
                    if (isSealParmCon && p11d == null || (str != null && (str.Equals("0\0") || str.Equals("0"))))
                    {
                        isSealParmCon = true;
                        try
                        {
                            string utcValue = null;
                            byte[] utcValueB = null;
                            _selectedSlot.ExportDataObject(p11d, out utcValue, out utcValueB);
                            string strImportEn = System.Text.Encoding.UTF8.GetString(utcValueB);
                            byte[] strImport = TorbeRio.PRIDEVIOEnDe.UTCDecryptString(strImportEn, skey);
                            strImportEn = System.Text.Encoding.Default.GetString(strImport);
                            int count = 0;
                            // A value that is not a JSON array makes this cast throw, and the
                            // catch around the object's block reports it through HandleException.
                            JArray sealParmArray = (JArray)JsonConvert.DeserializeObject(strImportEn);
                            try
                            {
                                foreach (JToken jo in sealParmArray.Children())
                                {
                                    // Same equality rule as in AddSealParmWithOutLogOut: updating
                                    // "12" replaces the first entry whose sealID is "12".
                                    if (jo.SelectToken(strSealID).ToString().Equals(sealID))
                                    {
                                        // count records that a match was found. Because of the
                                        // break below, it never exceeds 1.
                                        count++;
                                        sealParmArray.Remove(jo);
                                        // The replacement holds only sealID, sealType and
                                        // sealName, so a signature written by
                                        // AddSealParmWithOutLogOut is not kept. The replacement
                                        // also moves to the end of the array.
                                        JObject jo1 = new JObject();
                                        jo1.Add(strSealID, sealID);
                                        jo1.Add(strSealType, sealType);
                                        jo1.Add(strSealName, sealName);
                                        sealParmArray.Add(jo1);
                                        // strImportEn now holds the updated array, which
                                        // DoSealParm encrypts below.
                                        strImportEn = JsonConvert.SerializeObject(sealParmArray);
                                        //存在则先删除之后添加-----------------
                                        try
                                        {
                                            // As in the add path, the token object is deleted
                                            // before the new one is created. If the create fails,
                                            // the old content is not restored.
                                            Pridevio.Cores.UTCKey.DeleteObjectFormKey(_selectedSlot, p11d);
                                            isAdded = true;
                                        }
                                        catch (Exception e)
                                        {
                                            return u.HandleException(e, out rs);
                                        }
                                        // break ends the walk right after Remove and Add have
                                        // changed the array.
                                        break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                return u.HandleException(e, out rs);
                            }
                            // count stays 0 when no stored entry has the given sealID. Nothing has
                            // been deleted at that point, so the token is unchanged.
                            if (count == 0)
                            {
                                rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000039));
                                logger.Error(JsonConvert.SerializeObject(rs));
                                return JsonConvert.SerializeObject(rs);
                            }
                            if (isAdded)
                            {//添加成功
                                List<Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute> p11doiAttributeList = DoSealParm(strImportEn, skey, true);
                                if (Pridevio.Cores.UTCKey.CreateObjectToKey(_selectedSlot, p11doiAttributeList))
                                {//成功
                                    rs.Code = "0";
                                    rs.Result = "true";
                                }
                                else
                                {
                                    rs.Code = "0";
                                    rs.Message = "false";
                                }
                                return JsonConvert.SerializeObject(rs);
                            }
                            else
                            {
                                rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000028));
                                logger.Error(JsonConvert.SerializeObject(rs));
                                return JsonConvert.SerializeObject(rs);
                            }
                        }
                        catch (Exception e)
                        {
                            return u.HandleException(e, out rs);
                        }
                    }
                }
                // No object labelled "0" exists, so there is nothing to update. Unlike the add
                // path, there is no fallback that creates one.
                if (!isSealParmCon)
                {
                    rs = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(TorbeRio.CODECLA.E0x03000038));
                    logger.Error(JsonConvert.SerializeObject(rs));
                    return JsonConvert.SerializeObject(rs);
                }
            }
            catch (Exception e)
            {
                return u.HandleException(e, out rs);
            }
            return JsonConvert.SerializeObject(rs);
        }
    }
}
