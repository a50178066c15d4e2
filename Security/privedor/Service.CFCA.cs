/*
 * Writes licence records and seal images onto a PKCS#11 token in one logged-in session, and wraps
 * a late-bound component whose methods are called by reflection. SetLicCertSealWhoutLogout checks
 * its inputs, picks the first slot whose token info reads back non-null, and logs in with the PIN.
 * It then runs four phases in a chain: an authorization record, a validity period, a product id
 * and key taken from the RSA-decrypted proID, and one data object per seal picture. Each phase
 * starts only when the previous phase's serialized Code is "0", and the method never logs the
 * session out. The static wrappers share the cached type getType and instance InstanceOB, which
 * CommonReflect fills lazily.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using TorbeRio;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;
using ObjectAttribute = Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute;

namespace privedor
{
    partial class Service
    {
        /// <summary>
        /// certInfo is a Base64 certificate whose subject is looked for on the token. startTime and
        /// endTime go to the period record. proID is RSA-encrypted text of the form id|key. Each
        /// pics entry is read through its "value", "name" and "type" keys. Every outcome, success
        /// or failure, is returned as a JSON string built from a Return object.
        /// </summary>
        internal string SetLicCertSealWhoutLogout(string certInfo, string startTime, string endTime, string proID, string keyPin, List<Dictionary<string, string>> pics, Dictionary<string, string> recordData)
        {
            // One Return instance is reused by every phase, and each phase sets Code, Result or
            // Message in place. A field written by an earlier phase therefore stays in later JSON
            // unless it is overwritten. For example, a Message of "false" survives a later Result
            // of "true".
            Return result = new Return();
            // Starts as CKR_OK but is always replaced by the Login result before it is read.
            CKR rv = CKR.CKR_OK;
            UTCServices services = new UTCServices();

            // Each required input is checked in turn, and every empty one returns the same code
            // E0x03000001. certInfo is not checked here, so a bad certificate only shows up later
            // as a logged parse error.
            if (startTime == null || startTime.Equals(string.Empty))
            {
                logger.Error("授权开始时间为空");
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(result);
            }

            if (endTime == null || endTime.Equals(string.Empty))
            {
                logger.Error("授权结束时间为空");
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(result);
            }

            if (proID == null || proID.Equals(string.Empty))
            {
                logger.Error("授权码为空");
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(result);
            }

            if (pics == null || pics.Count <= 0)
            {
                logger.Error("印章ID为空");
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(result);
            }

            if (keyPin == null || keyPin.Equals(string.Empty))
            {
                logger.Error("印章名称为空");
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(result);
            }

            string authResult = string.Empty;
            List<Pkcs11DataObjectInfo> dataObjects = new List<Pkcs11DataObjectInfo>();
            List<object> keyInfo = new List<object>();
            string serialNumber = string.Empty;
            string keys = string.Empty;
            Pkcs11TokenInfo tokenInfo = null;
            string sealResult = string.Empty;

            // The library is kept in the _selectedLibrary field, which the class shares with its
            // other members, so every slot access below goes through it.
            List<string> libraryNames = services.getKeyTypeAndLoadDll();
            _selectedLibrary = services.LoadDllLibrary(libraryNames);

            if (_selectedLibrary == null)
            {
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000009));
                logger.Error(JsonConvert.SerializeObject(result));
                return JsonConvert.SerializeObject(result);
            }

            if (_selectedLibrary.Slots.Count <= 0)
            {
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000006));
                logger.Error(JsonConvert.SerializeObject(result));
                return JsonConvert.SerializeObject(result);
            }

            try
            {
                // The first slot whose ReadTokenInfo returns non-null without throwing is kept and
                // the search stops. A throwing slot is only logged, so if slot 0 throws and slot 1
                // answers, slot 1 is used.
                List<Pkcs11Slot> slots = _selectedLibrary.Slots;
                for (int i = 0; i < slots.Count; i++)
                {
                    Pkcs11TokenInfo slotTokenInfo = null;
                    try
                    {
                        slotTokenInfo = slots[i].ReadTokenInfo();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("查找钥匙信息出现错误：" + ex?.ToString());
                    }

                    if (slotTokenInfo == null)
                    {
                        logger.Info("无可用的slot");
                    }
                    else
                    {
                        _selectedSlot = slots[i];
                        logger.Info("找到可用的slot");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), ex);
                logger.Error(ex.ToString());
                return JsonConvert.SerializeObject(result);
            }

            // _selectedSlot is a field, so this check covers whatever value it holds after the
            // search loop.
            if (_selectedSlot == null)
            {
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000033));
                logger.Error(JsonConvert.SerializeObject(result));
                return JsonConvert.SerializeObject(result);
            }

            try
            {
                // Login uses the _userType field together with the caller's PIN. An exception here
                // is mapped to E0x03000000, while non-OK return codes are handled by the checks
                // below.
                rv = _selectedSlot.Login(_userType, keyPin);
            }
            catch (Exception ex)
            {
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000), ex);
                logger.Error(ex.ToString());
                return JsonConvert.SerializeObject(result);
            }

            // A wrong PIN returns E0x03000008, with the library names passed along in the error
            // result.
            if (rv == CKR.CKR_PIN_INCORRECT)
            {
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000008), libraryNames);
                logger.Error(JsonConvert.SerializeObject(result));
                return JsonConvert.SerializeObject(result);
            }

            if (rv == CKR.CKR_PIN_LOCKED)
            {
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000022));
                logger.Error(JsonConvert.SerializeObject(result));
                return JsonConvert.SerializeObject(result);
            }

            // An existing login counts as success. Only a fresh CKR_OK login stores the PIN and
            // slot in UtcEUkey's KeyPin and p11slot.
            if (rv == CKR.CKR_OK || rv == CKR.CKR_USER_ALREADY_LOGGED_IN)
            {
                if (rv == CKR.CKR_OK)
                {
                    UtcEUkey.KeyPin = keyPin;
                    UtcEUkey.p11slot = _selectedSlot;
                }

                // The certificate list is read here for the subject match below.
                List<Pkcs11CertificateInfo> certificates = _selectedSlot.ReadCertificates();
                _selectedSlot.ReadKeys();

                bool certFound = false;
                string subjectName = string.Empty;

                // If certInfo is not valid Base64 or not a certificate, the error is only logged.
                // subjectName then stays empty and can match only a token certificate whose
                // subject name is also empty.
                try
                {
                    logger.Error("certInfo:" + certInfo);
                    X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(certInfo));
                    subjectName = cert.SubjectName.Name;
                }
                catch (Exception ex)
                {
                    logger.Error("证书信息" + ex.ToString());
                }

                // Only certificates with a non-null label are compared. The match is an exact
                // string comparison of distinguished names, so "CN=A, O=B" must be
                // character-identical on both sides.
                foreach (Pkcs11CertificateInfo certificate in certificates)
                {
                    if (certificate != null && certificate.CkaLabel != null)
                    {
                        X509Certificate2 keyCert = new X509Certificate2(certificate.CkaValue);
                        string keySubjectName = keyCert.SubjectName.Name;
                        if (subjectName != null && subjectName.Equals(keySubjectName))
                        {
                            certFound = true;
                            break;
                        }
                    }
                }

                // A missing certificate writes E0x03000043 into result but does not return. The
                // later phases still run and write their own Code and Result into the same object.
                if (!certFound)
                {
                    result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000043));
                    logger.Error("可能没刷新，还没读到钥匙：" + JsonConvert.SerializeObject(result));
                }

                try
                {
                    try
                    {
                        // GetKeyInfoWithOutLogout returns a list with the data objects at index 0
                        // and the token info at index 1. A cast failure here is caught by the
                        // handler at the end of this try block.
                        keyInfo = GetKeyInfoWithOutLogout(keyPin);
                        dataObjects = (List<Pkcs11DataObjectInfo>)keyInfo[0];

                        if (dataObjects == null)
                        {
                            result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
                            logger.Error(JsonConvert.SerializeObject(result));
                            return JsonConvert.SerializeObject(result);
                        }

                        tokenInfo = (Pkcs11TokenInfo)keyInfo[1];

                        if (tokenInfo == null)
                        {
                            result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000035));
                            logger.Error(JsonConvert.SerializeObject(result));
                            return JsonConvert.SerializeObject(result);
                        }

                        serialNumber = tokenInfo.SerialNumber;
                        // The record key is the token serial number followed by UTCKEYTAG.utckey.
                        // The same key decrypts existing records and encrypts the seal data, so
                        // everything written here is bound to this token's serial.
                        keys = serialNumber + UTCKEYTAG.utckey;

                        bool authFound = false;
                        logger.Info("p11doi的元素个数" + dataObjects.Count.ToString());

                        try
                        {
                            // && binds tighter than ||, so an object matches when its label is
                            // null, "10" or "10\0", the last form being a label stored with a
                            // trailing NUL. Every matching object is rewritten, not only the first
                            // one.
                            foreach (Pkcs11DataObjectInfo dataObj in dataObjects)
                            {
                                string labelRead = "";
                                labelRead = dataObj.CkaLabel;
                                logger.Info("CkaApplication:" + dataObj.CkaApplication + "，CkaLabel：" + labelRead);

                                if (authFound && dataObj == null || (labelRead == null || labelRead.Equals("10\0") || labelRead.Equals("10")))
                                {
                                    authFound = true;
                                    try
                                    {
                                        string label = null;
                                        byte[] data = null;
                                        // The stored bytes are read as UTF-8 ciphertext text and
                                        // decrypted with keys. The plaintext is then decoded with
                                        // Encoding.Default, whose code page depends on the runtime
                                        // and system, and its CRLF pairs are removed before
                                        // DoAuthStr parses it.
                                        _selectedSlot.ExportDataObject(dataObj, out label, out data);
                                        string authStr = Encoding.UTF8.GetString(data);
                                        byte[] decrypted = UTCEnDe.UTCDecryptString(authStr, keys);
                                        authStr = Encoding.Default.GetString(decrypted);
                                        authStr = authStr.Replace("\r\n", "");

                                        // Only the leading boolean is true here. The period and
                                        // product pairs stay false with empty strings, so this
                                        // phase passes no dates or product values.
                                        List<ObjectAttribute> objectAttributes = DoAuthStr(dataObj, serialNumber, authStr, keys, true, false, "", "", false, "", false, "", false, "", false, "", false, "");
                                        if (UTCKey.CreateObjectToKey(_selectedSlot, objectAttributes))
                                        {
                                            // Both outcomes set Code to "0" and differ only in
                                            // Result or Message. The authCode check below
                                            // therefore passes whenever this step finishes without
                                            // an exception.
                                            result.Code = "0";
                                            result.Result = "true";
                                        }
                                        else
                                        {
                                            result.Code = "0";
                                            result.Message = "false";
                                        }
                                        authResult = JsonConvert.SerializeObject(result);
                                    }
                                    catch (Exception ex)
                                    {
                                        return services.HandleException(ex, out result);
                                    }
                                }
                            }

                            // With no existing record, DoAuthStr receives a null object and empty
                            // text, and the attributes it returns are written as a new object.
                            if (!authFound)
                            {
                                List<ObjectAttribute> objectAttributes = DoAuthStr(null, serialNumber, "", keys, false, false, "", "", false, "", false, "", false, "", false, "", false, "");
                                if (UTCKey.CreateObjectToKey(_selectedSlot, objectAttributes))
                                {
                                    result.Code = "0";
                                    result.Result = "true";
                                }
                                else
                                {
                                    result.Code = "0";
                                    result.Message = "false";
                                }
                                authResult = JsonConvert.SerializeObject(result);
                            }
                        }
                        catch (Exception ex)
                        {
                            return services.HandleException(ex, out result);
                        }
                    }
                    catch (Exception ex)
                    {
                        return services.HandleException(ex, out result);
                    }

                    string authCode = string.Empty;
                    if (!authResult.Equals(string.Empty))
                    {
                        // The Code is read back by deserializing the JSON that was just produced.
                        // An empty authResult leaves authCode empty, which stops every later
                        // phase.
                        authCode = ((JObject)JsonConvert.DeserializeObject(authResult))["Code"].ToString();
                    }
                    else
                    {
                        logger.Error("授权失败");
                    }

                    if (authCode.Equals("0"))
                    {
                        string timeResult = string.Empty;
                        bool timeFound = false;
                        logger.Info("p11doi的元素个数" + dataObjects.Count.ToString());

                        try
                        {
                            // The objects are read again because the authorization phase may have
                            // created or replaced objects, which would make the earlier list out
                            // of date.
                            dataObjects = _selectedSlot.ReadDataObjects();
                            foreach (Pkcs11DataObjectInfo dataObj in dataObjects)
                            {
                                string labelRead = "";
                                labelRead = dataObj.CkaLabel;
                                logger.Info("CkaApplication:" + dataObj.CkaApplication + "，CkaLabel：" + labelRead);

                                if (timeFound && dataObj == null || (labelRead == null || labelRead.Equals("10\0") || labelRead.Equals("10")))
                                {
                                    timeFound = true;
                                    try
                                    {
                                        string label = null;
                                        byte[] data = null;
                                        _selectedSlot.ExportDataObject(dataObj, out label, out data);
                                        string authStr = Encoding.UTF8.GetString(data);
                                        byte[] decrypted = UTCEnDe.UTCDecryptString(authStr, keys);
                                        authStr = Encoding.Default.GetString(decrypted);
                                        authStr = authStr.Replace("\r\n", "");

                                        // This call differs from the authorization call by its
                                        // second boolean and by passing startTime and endTime.
                                        List<ObjectAttribute> objectAttributes = DoAuthStr(dataObj, serialNumber, authStr, keys, true, true, startTime, endTime, false, "", false, "", false, "", false, "", false, "");
                                        if (UTCKey.CreateObjectToKey(_selectedSlot, objectAttributes))
                                        {
                                            result.Code = "0";
                                            result.Result = "true";
                                        }
                                        else
                                        {
                                            result.Code = "0";
                                            result.Message = "false";
                                        }
                                        timeResult = JsonConvert.SerializeObject(result);
                                    }
                                    catch (Exception ex)
                                    {
                                        return services.HandleException(ex, out result);
                                    }
                                }
                            }

                            if (!timeFound)
                            {
                                List<ObjectAttribute> objectAttributes = DoAuthStr(null, serialNumber, "", keys, false, true, startTime, endTime, false, "", false, "", false, "", false, "", false, "");
                                if (UTCKey.CreateObjectToKey(_selectedSlot, objectAttributes))
                                {
                                    result.Code = "0";
                                    result.Result = "true";
                                }
                                else
                                {
                                    result.Code = "0";
                                    result.Message = "false";
                                }
                                timeResult = JsonConvert.SerializeObject(result);
                            }
                        }
                        catch (Exception ex)
                        {
                            return services.HandleException(ex, out result);
                        }

                        string timeCode = string.Empty;
                        if (!timeResult.Equals(string.Empty))
                        {
                            // An empty timeResult leaves timeCode empty, so the product and seal
                            // phases are skipped.
                            timeCode = ((JObject)JsonConvert.DeserializeObject(timeResult))["Code"].ToString();
                        }

                        string productId = string.Empty;
                        string productKey = string.Empty;

                        if (timeCode.Equals("0"))
                        {
                            string productResult = string.Empty;

                            try
                            {
                                if (!proID.Equals("") && proID != null)
                                {
                                    logger.Error(proID);
                                    // The plaintext must contain '|', and only the first two
                                    // pieces are used. For example, "P01|K9" gives productId "P01"
                                    // and productKey "K9", and "a|b|c" gives "a" and "b". A
                                    // decryption exception returns E0x03000023.
                                    string decryptedProID = EnDeUtil.RsaDecrypt(proID, false);
                                    logger.Info("解密后的proID");
                                    if (!decryptedProID.Contains("|"))
                                    {
                                        result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000030));
                                        return JsonConvert.SerializeObject(result);
                                    }
                                    productId = decryptedProID.Split(new char[] { '|' })[0];
                                    productKey = decryptedProID.Split(new char[] { '|' })[1];
                                }
                                else
                                {
                                    productId = "";
                                    productKey = "";
                                }
                            }
                            catch (Exception ex)
                            {
                                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000023));
                                logger.Error(ex.ToString());
                                return JsonConvert.SerializeObject(result);
                            }

                            bool productFound = false;

                            try
                            {
                                // The list is read a third time so that it reflects the records
                                // written by the period phase.
                                dataObjects = _selectedSlot.ReadDataObjects();
                                foreach (Pkcs11DataObjectInfo dataObj in dataObjects)
                                {
                                    string labelRead = "";
                                    labelRead = dataObj.CkaLabel;
                                    logger.Info("CkaApplication:" + dataObj.CkaApplication + "，CkaLabel：" + labelRead);

                                    if (productFound && dataObj == null || (labelRead == null || labelRead.Equals("10\0") || labelRead.Equals("10")))
                                    {
                                        productFound = true;
                                        try
                                        {
                                            string label = null;
                                            byte[] data = null;
                                            _selectedSlot.ExportDataObject(dataObj, out label, out data);
                                            string authStr = Encoding.UTF8.GetString(data);
                                            byte[] decrypted = UTCEnDe.UTCDecryptString(authStr, keys);
                                            authStr = Encoding.Default.GetString(decrypted);
                                            authStr = authStr.Replace("\r\n", "");

                                            // The product id and key travel in the later
                                            // boolean/string pairs, while the period pair stays
                                            // off.
                                            List<ObjectAttribute> objectAttributes = DoAuthStr(dataObj, serialNumber, authStr, keys, true, false, "", "", false, "", false, "", true, productId, false, "", true, productKey);
                                            if (UTCKey.CreateObjectToKey(_selectedSlot, objectAttributes))
                                            {
                                                result.Code = "0";
                                                result.Result = "true";
                                            }
                                            else
                                            {
                                                result.Code = "0";
                                                result.Message = "false";
                                            }
                                            productResult = JsonConvert.SerializeObject(result);
                                        }
                                        catch (Exception ex)
                                        {
                                            return services.HandleException(ex, out result);
                                        }
                                    }
                                }

                                if (!productFound)
                                {
                                    List<ObjectAttribute> objectAttributes = DoAuthStr(null, serialNumber, "", keys, false, false, "", "", false, "", false, "", true, productId, false, "", true, productKey);
                                    if (UTCKey.CreateObjectToKey(_selectedSlot, objectAttributes))
                                    {
                                        result.Code = "0";
                                        result.Result = "true";
                                    }
                                    else
                                    {
                                        result.Code = "0";
                                        result.Message = "false";
                                    }
                                    productResult = JsonConvert.SerializeObject(result);
                                }
                            }
                            catch (Exception ex)
                            {
                                return services.HandleException(ex, out result);
                            }

                            string productCode = string.Empty;
                            if (!productResult.Equals(string.Empty))
                            {
                                productCode = ((JObject)JsonConvert.DeserializeObject(productResult))["Code"].ToString();
                            }

                            if (productCode.Equals("0"))
                            {
                                try
                                {
                                    int sealCount = 0;
                                    // Pictures are written in list order. A failure returns at
                                    // once, which leaves the seals already written on the token.
                                    foreach (Dictionary<string, string> pic in pics)
                                    {
                                        string sealData = string.Empty;
                                        try
                                        {
                                            // A missing "value" key throws KeyNotFoundException,
                                            // which is only logged. sealData then stays empty and
                                            // decodes to an empty byte array further down.
                                            sealData = pic["value"].ToString();
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.Error(ex.ToString());
                                        }

                                        string sealLabel = string.Empty;
                                        string sealName = string.Empty;
                                        try
                                        {
                                            sealName = pic["name"].ToString();
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.Error(ex.ToString());
                                        }

                                        string sealType = string.Empty;
                                        try
                                        {
                                            // "seal" is tested first, so a type containing both
                                            // words gets label "11". A type containing neither
                                            // word, or a missing type, leaves sealLabel empty.
                                            sealType = pic["type"].ToString();
                                            if (sealType.Contains("seal"))
                                            {
                                                sealLabel = "11";
                                            }
                                            else if (sealType.Contains("sign"))
                                            {
                                                sealLabel = "12";
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            logger.Error(ex.ToString());
                                        }

                                        string writeResult = string.Empty;

                                        // Every object already carrying this label, with or
                                        // without a trailing NUL, is deleted first, so each label
                                        // ends up holding just the new seal.
                                        dataObjects = _selectedSlot.ReadDataObjects();
                                        foreach (Pkcs11DataObjectInfo dataObj in dataObjects)
                                        {
                                            string labelRead = "";
                                            labelRead = dataObj.CkaLabel;
                                            logger.Info("CkaApplication:" + dataObj.CkaApplication + "，CkaLabel：" + labelRead);
                                            if (dataObj != null && labelRead != null)
                                            {
                                                if (labelRead.Equals(sealLabel) || labelRead.Equals(sealLabel + "\0"))
                                                {
                                                    UTCKey.DeleteObjectFormKey(_selectedSlot, dataObj);
                                                }
                                            }
                                        }

                                        // Token info is read again after the deletions so that
                                        // FreePrivateMemory includes any space they freed.
                                        tokenInfo = _selectedSlot.ReadTokenInfo();
                                        // '@' and space characters are turned into the Base64 '+'
                                        // character before decoding.
                                        sealData = sealData.Replace("@", "+");
                                        sealData = sealData.Replace(" ", "+");

                                        // The ciphertext string is what gets stored. Its length in
                                        // Encoding.Default bytes is the size checked against free
                                        // memory.
                                        string encryptedSeal = UTCEnDe.UTCEncryptString(Convert.FromBase64String(sealData), keys);
                                        byte[] sealBytes = Encoding.Default.GetBytes(encryptedSeal);
                                        ulong freeMemory = tokenInfo.FreePrivateMemory;

                                        // The check fails even when the sizes are equal. The error
                                        // carries the free memory in KB, so 2048 free bytes are
                                        // reported as "2".
                                        if (Convert.ToInt64(freeMemory) <= Convert.ToInt64(sealBytes.Length))
                                        {
                                            result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000015), ((float)freeMemory / 1024f).ToString());
                                            logger.Error("内存不足");
                                            return JsonConvert.SerializeObject(result);
                                        }

                                        try
                                        {
                                            List<ObjectAttribute> objectAttributes = new List<ObjectAttribute>();
                                            // Attribute defaults come from the Pkcs11Admin
                                            // configuration, and the loop below overrides some of
                                            // them by name.
                                            Net.Pkcs11Admin.Configuration.ClassAttributesDefinition dataObjectAttributes = Net.Pkcs11Admin.Pkcs11Admin.Instance.Config.DataObjectAttributes;
                                            string key = null;
                                            string value = null;

                                            // These values line up by position with the configured
                                            // common attributes. More than eight attributes would
                                            // make objValue[i] throw, and the surrounding catch
                                            // would handle that.
                                            object[] objValue = { "CKO_DATA", "True", true, "False", sealLabel, "utc", "", encryptedSeal };
                                            int i = 0;

                                            foreach (Net.Pkcs11Admin.Configuration.ClassAttribute attribute in dataObjectAttributes.CommonAttributes)
                                            {
                                                ObjectAttribute objectAttribute = Net.Pkcs11Admin.Configuration.StringUtils.GetDefaultAttribute(attribute.Value, attribute.CreateDefaultValue);
                                                Net.Pkcs11Admin.Configuration.StringUtils.GetAttributeNameAndValue(objectAttribute, out key, out value);
                                                // valueBytes always comes from the entry at the
                                                // current index, whatever attribute is being built.
                                                byte[] valueBytes = Encoding.Default.GetBytes(objValue[i].ToString());

                                                // The overrides mark the object as stored on the
                                                // token, private and not modifiable, whatever the
                                                // configured defaults say.
                                                if ("CKA_TOKEN".Equals(key))
                                                {
                                                    objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, true);
                                                }

                                                if ("CKA_PRIVATE".Equals(key))
                                                {
                                                    objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, true);
                                                }

                                                if ("CKA_MODIFIABLE".Equals(key))
                                                {
                                                    objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, false);
                                                }

                                                if ("CKA_LABEL".Equals(key))
                                                {
                                                    // The label is taken from valueBytes, so it equals
                                                    // sealLabel only when CKA_LABEL is the fifth
                                                    // configured attribute.
                                                    objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, valueBytes);
                                                }

                                                if ("CKA_VALUE".Equals(key))
                                                {
                                                    // CKA_VALUE receives the encrypted seal text itself
                                                    // rather than valueBytes.
                                                    objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, encryptedSeal);
                                                }

                                                if ("CKA_APPLICATION".Equals(key))
                                                {
                                                    objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, "utc");
                                                }

                                                // An attribute whose entry is exactly the empty
                                                // string is left out, which drops the seventh one.
                                                // The boolean true entry is not a string, so it is
                                                // always kept.
                                                if (!"".Equals(objValue[i]))
                                                {
                                                    objectAttributes.Add(objectAttribute);
                                                }

                                                i++;
                                            }

                                            // The creation result is kept but not checked until
                                            // after the seal parameters are recorded.
                                            bool created = UTCKey.CreateObjectToKey(_selectedSlot, objectAttributes);

                                            string sealParmResult = string.Empty;
                                            try
                                            {
                                                // The seal parameters are recorded even when
                                                // creation failed. A non-"0" Code from that call is
                                                // returned as is, ahead of the creation outcome.
                                                sealParmResult = AddSealParmWithOutLogOut(keyPin, sealLabel, sealType, sealName, "");
                                                if (!((JObject)JsonConvert.DeserializeObject(sealParmResult))["Code"].ToString().Equals("0"))
                                                {
                                                    return sealParmResult;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                return services.HandleException(ex, out result);
                                            }

                                            if (created)
                                            {
                                                result.Code = "0";
                                                result.Result = "success";
                                            }
                                            else
                                            {
                                                // A failed creation sets Code "-1", which makes the
                                                // check below return and end the loop.
                                                result.Code = "-1";
                                                result.Message = "fail";
                                            }
                                            writeResult = JsonConvert.SerializeObject(result);
                                        }
                                        catch (Exception ex)
                                        {
                                            return services.HandleException(ex, out result);
                                        }

                                        if (!((JObject)JsonConvert.DeserializeObject(writeResult))["Code"].ToString().Equals("0"))
                                        {
                                            // sealCount is zero-based here, so it names the
                                            // failing picture by its position in pics.
                                            logger.Error("第几个章写入的时候出现问题：" + sealCount.ToString());
                                            return writeResult;
                                        }

                                        sealCount++;

                                        // sealResult is set only once every picture has been
                                        // written.
                                        if (pics.Count == sealCount)
                                        {
                                            result.Code = "0";
                                            result.Result = "success";
                                            sealResult = JsonConvert.SerializeObject(result);
                                        }
                                    }

                                    // sealCount counts the pictures completed so far. These two
                                    // guards return their own codes when it is zero or short of
                                    // the list length.
                                    if (sealCount == 0)
                                    {
                                        result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000044));
                                        return JsonConvert.SerializeObject(result);
                                    }

                                    if (pics.Count != sealCount)
                                    {
                                        result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000045));
                                        return JsonConvert.SerializeObject(result);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Anything thrown inside the seal loop and not already handled
                                    // becomes E0x03000000.
                                    logger.Error(ex.ToString());
                                    result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000000));
                                    return JsonConvert.SerializeObject(result);
                                }
                            }
                        }
                    }

                    // When the seal phase never ran, sealResult is empty and that empty string is
                    // what the method returns. When its Code is "0", the shared result is
                    // serialized again.
                    string sealCode = string.Empty;
                    if (!sealResult.Equals(string.Empty))
                    {
                        sealCode = ((JObject)JsonConvert.DeserializeObject(sealResult))["Code"].ToString();
                    }

                    if (sealCode.Equals("0"))
                    {
                        return JsonConvert.SerializeObject(result);
                    }

                    return sealResult;
                }
                catch (Exception ex)
                {
                    return services.HandleException(ex, out result);
                }
            }

            // Any other login return code ends up here. services.index(rv) supplies the text that
            // is logged.
            result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000031));
            logger.Error(services.index(rv) + ",电子钥匙登录失败");
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Resolves getType from the ass assembly by className, creates InstanceOB with its
        /// parameterless constructor, and caches both in statics shared with the wrappers below.
        /// Each call then invokes the named method on that single instance.
        /// </summary>
        private static object CommonReflect(string method, Type[] types, object[] paras)
        {
            object result = null;
            try
            {
                if (getType == null)
                {
                    getType = ass.GetType(className);
                }

                // The overload is picked by exact parameter types. An unknown name makes GetMethod
                // return null, so Invoke then throws inside the try block.
                MethodInfo methodInfo = getType.GetMethod(method, types);

                if (InstanceOB == null)
                {
                    InstanceOB = Activator.CreateInstance(getType);
                }

                result = methodInfo.Invoke(InstanceOB, paras);
            }
            catch (Exception ex)
            {
                // The error description is fetched but its text is discarded, and the original
                // exception is then rethrown to the caller.
                GetLastErrorDesc().ToString();
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// The Obsolete message names the replacement member, so every call site gets a compiler
        /// warning. Each wrapper builds its Type[] from the runtime types of its arguments.
        /// </summary>
        [Obsolete("UTCWinApiAndComR.CFCA_SetCSPInfo")]
        private static bool CFCA_SetCSPInfo(int length, string csp)
        {
            // csp.GetType() throws NullReferenceException for a null csp, before anything is
            // invoked.
            Type[] types = new Type[] { length.GetType(), csp.GetType() };
            object[] paras = new object[] { length, csp };
            // The unboxing cast throws InvalidCastException if the late-bound method returns
            // anything other than a bool.
            return (bool)UTCFn.CommonReflect_CFCA("CFCA_SetCSPInfo", getType, InstanceOB, types, paras);
        }

        [Obsolete("UTCWinApiAndComR.CFCA_SetKeyAlgorithm")]
        private static bool CFCA_SetKeyAlgorithm(string alg)
        {
            Type[] types = new Type[] { alg.GetType() };
            object[] paras = new object[] { alg };
            return (bool)UTCFn.CommonReflect_CFCA("CFCA_SetKeyAlgorithm", getType, InstanceOB, types, paras);
        }

        [Obsolete("UTCWinApiAndComR.CFCA_GetContainer")]
        private static string CFCA_GetContainer()
        {
            // Parameterless targets get null type and argument arrays. Calling ToString on a null
            // return value would throw NullReferenceException.
            return UTCFn.CommonReflect_CFCA("CFCA_GetContainer", getType, InstanceOB, null, null).ToString();
        }

        [Obsolete("UTCWinApiAndComR.CFCA_PKCS10CertRequisition")]
        private static string CFCA_PKCS10CertRequisition(string dn, int type, int flags)
        {
            // The argument order dn, type, flags has to match the target method's signature
            // exactly.
            Type[] types = new Type[] { dn.GetType(), type.GetType(), flags.GetType() };
            object[] paras = new object[] { dn, type, flags };
            return UTCFn.CommonReflect_CFCA("CFCA_PKCS10CertRequisition", getType, InstanceOB, types, paras).ToString();
        }

        [Obsolete("UTCWinApiAndComR.CFCA_PKCS10CertRequisitionwithMD5")]
        private static string CFCA_PKCS10CertRequisitionwithMD5(string dn, int type, int flags)
        {
            Type[] types = new Type[] { dn.GetType(), type.GetType(), flags.GetType() };
            object[] paras = new object[] { dn, type, flags };
            return UTCFn.CommonReflect_CFCA("CFCA_PKCS10CertRequisitionwithMD5", getType, InstanceOB, types, paras).ToString();
        }

        [Obsolete("UTCWinApiAndComR.CFCA_ImportSignCert")]
        private static bool CFCA_ImportSignCert(int type, string data, string con)
        {
            Type[] types = new Type[] { type.GetType(), data.GetType(), con.GetType() };
            object[] paras = new object[] { type, data, con };
            // Convert.ToBoolean is looser than the casts in the other wrappers. It accepts numbers
            // and "True"/"False" strings, and it turns a null return value into false.
            return Convert.ToBoolean(UTCFn.CommonReflect_CFCA("CFCA_ImportSignCert", getType, InstanceOB, types, paras));
        }

        [Obsolete("UTCWinApiAndComR.CFCA_GetVersion")]
        private static string CFCA_GetVersion()
        {
            return UTCFn.CommonReflect_CFCA("CFCA_GetVersion", getType, InstanceOB, null, null).ToString();
        }

        [Obsolete("UTCWinApiAndComR.GetLastErrorDesc")]
        private static string GetLastErrorDesc()
        {
            // This wrapper and CFCA_CheckCertificateChain hand the cached getType and InstanceOB
            // straight to UTCWinApiAndComR, without going through CommonReflect_CFCA.
            return Pridevio.Utils.UTCWinApiAndComR.GetLastErrorDesc(getType, InstanceOB);
        }

        [Obsolete("UTCWinApiAndComR.CFCA_CheckCertificateChain")]
        private static bool CFCA_CheckCertificateChain()
        {
            return Pridevio.Utils.UTCWinApiAndComR.CFCA_CheckCertificateChain(getType, InstanceOB);
        }

        [Obsolete("UTCWinApiAndComR.CFCA_HavePermissiontoGenerateKeyPair")]
        private static bool CFCA_HavePermissiontoGenerateKeyPair()
        {
            // A parameterless call whose result is unboxed to bool, like CFCA_SetKeyAlgorithm, so
            // a non-bool return throws InvalidCastException.
            return (bool)UTCFn.CommonReflect_CFCA("CFCA_HavePermissiontoGenerateKeyPair", getType, InstanceOB, null, null);
        }
    }
}
