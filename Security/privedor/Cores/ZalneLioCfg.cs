/*
 * Stores seal entries (sealID, sealType, sealName and optionally signature) on the token as one
 * encrypted data object. AddSealCFG reads the data objects of the shared slot and takes the first
 * whose label is "0" or "0\0". It decrypts and parses that object, drops an entry with the same
 * sealID, deletes the object, appends the new entry and writes the list back through DoSealParm
 * and CreateObjectToKey. If no such object exists, it falls back to SetSealParmWithOutLogOut,
 * which writes a fresh one-entry list. Neither method logs in or out, so the caller must already
 * hold a session on privedor.Service._selectedSlot. Failures are thrown as exceptions whose
 * message is the code, then "PRIDEVIOError", then the message.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.HighLevelAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
using TorbeRio;
using ErrCode = Pridevio.Entities.UtcErrs.ErrCode;
using PRIDEVIOKey = Pridevio.Cores.UTCKey;
using ObjectAttribute = Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute;

namespace PriveDor.Cores
{
    /// <summary>
    /// Keeps the list of seals as a JSON array, encrypted and stored in one data object on
    /// privedor.Service._selectedSlot. The key is the token serial number followed by
    /// UTCKEYTAG.utckey, so reading and writing must derive it the same way.
    /// </summary>
    class ZalneLioCfg
    {
        private static NLogger logger = NLogger.GetInstance();
        /// <summary>
        /// Builds the attribute template for a new data object, with authStr encrypted under
        /// KidAndUTCkey as its value. Each attribute in the configured
        /// DataObjectAttributes.CommonAttributes is paired by position with an entry of
        /// objAttrValues, so the configuration order decides which value each attribute receives. A
        /// list longer than eight entries would run past the array and throw
        /// IndexOutOfRangeException.
        /// </summary>
        internal List<ObjectAttribute> DoSealParm(string authStr, string KidAndUTCkey, bool isNotEmptySealParm)
        {
            PRIDEVIOServices UServices = new PRIDEVIOServices();
            string SealParm = "";
            // Encoding.Default turns the text into bytes before encryption. AddSealCFG decodes
            // decrypted bytes with Encoding.Default too, so both sides must keep the same
            // encoding.
            SealParm = PRIDEVIOEnDe.PRIDEVIOEncryptString(Encoding.Default.GetBytes(authStr), KidAndUTCkey);

            List<ObjectAttribute> dataAttrs = new List<ObjectAttribute>();
            ClassAttributesDefinition doParam = Pkcs11Admin.Instance.Config.DataObjectAttributes;

            string objectAttributeName = null;
            string objectAttributeValue = null;
            // Positional values for the common attributes. An entry equal to "" (position 6 here)
            // leaves its attribute out of the template. The bool true at position 2 is kept,
            // because "".Equals(true) is false.
            object[] objAttrValues = { "CKO_DATA",
                                            "True",
                                            true,
                                            "False",
                                            "0",
                                            "sealParm",
                                            "",
                                            SealParm};
            int outloop = 0;
            // CKA_APPLICATION is always set to the UTF-8 bytes of "sealParm", whatever the
            // positional value.
            byte[] applicationByte = Encoding.UTF8.GetBytes("sealParm".ToString());

            foreach (var attr in doParam.CommonAttributes)
            {
                ObjectAttribute temp = null;
                // Each attribute starts from its configured default. Its name is then looked up to
                // decide which override below applies.
                temp = StringUtils.GetDefaultAttribute(attr.Value, attr.CreateDefaultValue);
                StringUtils.GetAttributeNameAndValue(temp, out objectAttributeName, out objectAttributeValue);
                // Bytes of the positional value, used only by the CKA_LABEL and CKA_VALUE
                // overrides.
                byte[] ObjByte = Encoding.Default.GetBytes(objAttrValues[outloop].ToString());
                // The overrides make the object a token object that is private and not modifiable.
                // AddSealCFG therefore changes a stored list by deleting the object and creating a
                // new one.
                if ("CKA_TOKEN".Equals(objectAttributeName))
                {
                    temp = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(temp.Type, true);
                }
                if ("CKA_PRIVATE".Equals(objectAttributeName))
                {
                    temp = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(temp.Type, true);
                }
                if ("CKA_MODIFIABLE".Equals(objectAttributeName))
                {
                    temp = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(temp.Type, false);
                }
                if ("CKA_LABEL".Equals(objectAttributeName))
                {
                    temp = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(temp.Type, ObjByte);
                }
                if ("CKA_VALUE".Equals(objectAttributeName))
                {
                    temp = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(temp.Type, ObjByte);
                }
                if ("CKA_APPLICATION".Equals(objectAttributeName))
                {
                    temp = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(temp.Type, applicationByte);
                }

                if (!"".Equals(objAttrValues[outloop]))
                {
                    dataAttrs.Add(temp);
                }
                outloop = outloop + 1;
            }
            if (dataAttrs != null)
            {
                return dataAttrs;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Writes a fresh seal list holding only the given entry, with no signature field. The
        /// non-empty check on the three arguments throws before the try. Every later failure,
        /// including those thrown inside the try, is caught and rethrown with code E0x03000000.
        /// </summary>
        internal bool SetSealParmWithOutLogOut(string sealID, string sealType, string sealName)
        {
            PRIDEVIOServices UServices = new PRIDEVIOServices();
            Return rtn = new Return();
            string pSealId = "sealID";
            string pSealType = "sealType";
            string pSealName = "sealName";

            if (sealID == null || sealID.Equals("") || sealType == null || sealType.Equals("") || sealName == null || sealName.Equals(""))
            {
                rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000001));
                throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
            }
            try
            {
                // A null from ReadDataObjects is reported as E0x03000006. An empty list simply
                // leads to creating the first object.
                List<Pkcs11DataObjectInfo> p11doiList = privedor.Service._selectedSlot.ReadDataObjects();
                if (p11doiList == null)
                {
                    rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000006));
                    logger.Error(JsonConvert.SerializeObject(rtn));
                    throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
                }
                Pkcs11TokenInfo ukTokenInfo = privedor.Service._selectedSlot.ReadTokenInfo();
                if (ukTokenInfo == null)
                {
                    rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rtn));
                    throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
                }
                // The key is computed the same way as in AddSealCFG, so AddSealCFG can decrypt
                // what is written here.
                var sn = ukTokenInfo.SerialNumber;
                var pin = sn + UTCKEYTAG.utckey;
                logger.Info("p11doi的元素个数" + p11doiList.Count.ToString());

                JArray jsonSealParmArray = new JArray();
                JObject jsonSealParm = new JObject();

                jsonSealParm.Add(pSealId, sealID);
                jsonSealParm.Add(pSealType, sealType);
                jsonSealParm.Add(pSealName, sealName);

                jsonSealParmArray.Add(jsonSealParm);
                // The single entry is still serialized inside a JSON array, since AddSealCFG casts
                // the stored text to JArray.
                string DoSealCfg = JsonConvert.SerializeObject(jsonSealParmArray);

                List<ObjectAttribute> parmList;
                // Every data object labelled "0" or "0\0" (a label with a trailing NUL) is
                // deleted, not just the first, so earlier seal lists are removed before the new
                // one is written. A delete failure aborts before anything is written.
                foreach (var item in p11doiList)
                {
                    string itemCKALabel = "";
                    itemCKALabel = item.CkaLabel;
                    logger.Info("CkaApplication:" + item.CkaApplication + "，CkaLabel：" + itemCKALabel);
                    if (item == null || (itemCKALabel != null && (itemCKALabel.Equals("0\0") || itemCKALabel.Equals("0"))))
                    {
                        try
                        {
                            PRIDEVIOKey.DeleteObjectFormKey(privedor.Service._selectedSlot, item);
                        }
                        catch (Exception ex)
                        {
                            rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000000), ex);
                            logger.Error(ex.ToString());
                            throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
                        }

                    }
                }
                // The encrypted template goes to CreateObjectToKey, and its bool is returned as
                // this method's result.
                parmList = DoSealParm(DoSealCfg, pin, false);
                return PRIDEVIOKey.CreateObjectToKey(privedor.Service._selectedSlot, parmList);
            }
            catch (Exception ex)
            {
                rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000000), ex);
                logger.Error(ex.ToString());
                throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
            }
        }
        /// <summary>
        /// Adds or replaces one seal entry. sealDigital is stored under "signature" only when an
        /// existing list is found; the fallback to SetSealParmWithOutLogOut does not receive it.
        /// </summary>
        internal bool AddSealCFG(string sealID, string sealType, string sealName, string sealDigital = "")
        {
            Return rtn = new Return();
            string pSealId = "sealID";
            string pSealType = "sealType";
            string pSealName = "sealName";
            bool rn = false;

            if (sealID == null || sealID.Equals("") || sealType == null || sealType.Equals("") || sealName == null || sealName.Equals(""))
            {
                rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000001));
                throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
            }

            try
            {
                List<Pkcs11DataObjectInfo> p11doiList = privedor.Service._selectedSlot.ReadDataObjects();
                if (p11doiList == null)
                {
                    rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000006));
                    logger.Error(JsonConvert.SerializeObject(rtn));
                    throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
                }
                Pkcs11TokenInfo ukTokenInfo = privedor.Service._selectedSlot.ReadTokenInfo();
                if (ukTokenInfo == null)
                {
                    rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rtn));
                    throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
                }

                var sn = ukTokenInfo.SerialNumber;
                var pin = sn + UTCKEYTAG.utckey;
                // Set on the first matching object so later objects are ignored. Once it is set,
                // the branch below either returns or throws.
                bool isExitSealParm = false;

                logger.Info("p11doi的元素个数" + p11doiList.Count.ToString());
                foreach (var item in p11doiList)
                {
                    string itemCKALabel = "";
                    itemCKALabel = item.CkaLabel;
                    logger.Info("CkaApplication:" + item.CkaApplication + "，CkaLabel：" + itemCKALabel);
                    if (!isExitSealParm)
                    {
                        // Same label test as in SetSealParmWithOutLogOut: "0", or "0" followed by
                        // a NUL.
                        if (item == null || (itemCKALabel != null && (itemCKALabel.Equals("0\0") || itemCKALabel.Equals("0"))))
                        {
                            isExitSealParm = true;
                            try
                            {
                                string label = null;
                                byte[] value = null;

                                // 导出属性
                                privedor.Service._selectedSlot.ExportDataObject(item, out label, out value);
                                // The exported value is read as UTF-8 text, decrypted with the
                                // serial-based key, and the plaintext is decoded with
                                // Encoding.Default before parsing. A wrong key, or a value that is
                                // not a JSON array, throws and ends in E0x03000000.
                                string tempStr = System.Text.Encoding.UTF8.GetString(value);
                                //对获取的值进行解密
                                byte[] decode = PRIDEVIOEnDe.PRIDEVIODecryptString(tempStr, pin);
                                tempStr = Encoding.Default.GetString(decode);
                                JArray jsonSealParmArray = null;
                                JArray jsonSealParmArrayRn = null;
                                jsonSealParmArray = (JArray)JsonConvert.DeserializeObject(tempStr);
                                jsonSealParmArrayRn = jsonSealParmArray;

                                try
                                {
                                    // Only the first entry whose sealID equals the new one is
                                    // removed. The loop breaks at once, because removing from a
                                    // JArray while enumerating its children would break the
                                    // enumeration. For example, stored [A, B] plus a new A gives
                                    // [B, A], with the new A after B. E0x03000029 is only logged,
                                    // not returned. An entry without a sealID key makes
                                    // SelectToken return null, and ToString then throws.
                                    foreach (JToken row in jsonSealParmArray.Children())
                                    {

                                        if (row.SelectToken(pSealId).ToString().Equals(sealID))
                                        {
                                            rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000029));
                                            logger.Error(JsonConvert.SerializeObject(rtn));
                                            jsonSealParmArray.Remove(row);
                                            jsonSealParmArrayRn = jsonSealParmArray;
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000000), ex);
                                    logger.Error(ex.ToString());
                                    throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
                                }


                                try
                                {
                                    try
                                    {
                                        // Deletion happens first, so between this point and
                                        // CreateObjectToKey the token holds no seal list.
                                        PRIDEVIOKey.DeleteObjectFormKey(privedor.Service._selectedSlot, item);
                                    }
                                    catch (Exception ex)
                                    {
                                        rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000000), ex);
                                        logger.Error(ex.ToString());
                                        throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
                                    }

                                    // The new entry carries the signature field even when
                                    // sealDigital is the default empty string.
                                    var jsonSealParm = new JObject();
                                    jsonSealParm.Add(pSealId, sealID);
                                    jsonSealParm.Add(pSealType, sealType);
                                    jsonSealParm.Add(pSealName, sealName);
                                    jsonSealParm.Add("signature", sealDigital);
                                    jsonSealParmArrayRn.Add(jsonSealParm);
                                    rn = true;
                                }
                                catch (Exception ex)
                                {
                                    rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000000), ex);
                                    logger.Error(ex.ToString());
                                    throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
                                }

                                // The updated list is re-serialized, encrypted by DoSealParm and
                                // written as a new object. The bool from CreateObjectToKey is
                                // returned.
                                tempStr = JsonConvert.SerializeObject(jsonSealParmArrayRn);
                                if (rn)
                                {
                                    List<ObjectAttribute> parmList = DoSealParm(tempStr, pin, true);
                                    return PRIDEVIOKey.CreateObjectToKey(privedor.Service._selectedSlot, parmList);
                                }
                                else
                                {
                                    rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000028));
                                    logger.Error(JsonConvert.SerializeObject(rtn));
                                    throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
                                }
                            }
                            catch (Exception ex)
                            {
                                rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000000), ex);
                                logger.Error(ex.ToString());
                                throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
                            }
                        }
                    }
                }
                // No labelled object was found, for example on a token with no data objects, so a
                // new list is started with this entry alone.
                if (!isExitSealParm)
                {
                    return SetSealParmWithOutLogOut(sealID, sealType, sealName);
                }
            }
            catch (Exception ex)
            {
                rtn = UTCENUM.codeStr(UTCENUM.DES(ErrCode.E0x03000000), ex);
                logger.Error(ex.ToString());
                throw new Exception(rtn.Code + "PRIDEVIOError" + rtn.Message);
            }
            return false;
        }
    }
}
