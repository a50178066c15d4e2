/*
 * Writes seal and signature images onto a hardware key and reads them back, over either a PKCS#11
 * slot or an SKF device. The write methods map each item's type to label "11" (seal) or "12"
 * (sign) and delete any existing object with that label. They may Base64-decode the value and
 * encrypt it with a key built from the device serial plus utckey, then check free memory, create
 * the object and, for PKCS#11, record the seal in utccfg. The read methods list the data objects,
 * skip the bookkeeping labels, decrypt each image, watermark or re-encrypt it if asked, and attach
 * the name and type kept in the encrypted JSON list under label "0". Many methods share the static
 * Service._selectedSlot, some reading it and some setting it, and the public read entry points log
 * out and dispose the library in finally, so a session lasts one call; SaveSealOrSign instead
 * posts each seal record to a server and counts the accepted ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Pridevio.Entities;
using Pridevio.Utils;
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.HighLevelAPI;
using static Net.Pkcs11Admin.Pkcs11Admin;
using static Net.Pkcs11Admin.Configuration.StringUtils;

using static TorbeRio.UTCKEYTAG;
using static TorbeRio.PRIDEVIOEnDe;
using Pridevio.Cores;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SealSignType = Pridevio.Entities.UtcEnums.SealSignType;
using PriveDor.Cores;
using static PriveDor.Skf.SEntity;
using privedor;
using PridevioResult = Pridevio.Entities.UtcResult;
using PRIDEVIOKey = Pridevio.Cores.UTCKey;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using PridevioEAuth = Pridevio.Entities.UtcEAuth;
using PridevioESeal = Pridevio.Entities.UtcESeal;
using PridevioESealParm = Pridevio.Entities.UtcESealParm;
using PridevioErrs = Pridevio.Entities.UtcErrs;
using PRIDEVIOInk = global::ZalneLio.UTCInk;
using ObjectAttribute = Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute;

namespace Pridevio.Cores
{
    partial class ZalneLio
    {
        /// <summary>
        /// Service helper used here to log in to a slot by PIN through GetSelectedSlot when no slot
        /// is selected yet; logout and disposal go through static members of the same class
        /// instead.
        /// </summary>
        PRIDEVIOServices sers = new PRIDEVIOServices();
        /// <summary>
        /// Seal configuration store. After a PKCS#11 object is created, AddSealCFG records its id,
        /// type and file name, and a seal counts as written only when both the object and this
        /// record succeed.
        /// </summary>
        PriveDor.Cores.ZalneLioCfg utccfg = new PriveDor.Cores.ZalneLioCfg();
        /// <summary>
        /// Chooses how incoming values are stored: EncSealStr stores the string as received,
        /// NoEncSealStr Base64-decodes it and encrypts it with the device key. For any other value
        /// strmodel stays empty, so the CKA_VALUE attribute is left out of the PKCS#11 object
        /// template.
        /// </summary>
        SealSignType EncSealType = SealSignType.NoEncSealStr;
        /// <summary>
        /// Defaults to NoEncSealStr, so a plain new ZalneLio() encrypts values before writing them.
        /// </summary>
        public ZalneLio(SealSignType IsEncSeal = SealSignType.NoEncSealStr)
        {
            // Read only by the write methods; the read methods here do not consult it.
            EncSealType = IsEncSeal;
        }

        /// <summary>
        /// True only for an id that PRIDEVIOFn.IsInt accepts and that falls among the ten values
        /// from 30 up to 39 inclusive. "35" gives true, "29" and "40" give false, and a non-numeric
        /// id returns false before any parse.
        /// </summary>
        public static bool AreSealWithDigital(string sealId)
        {
            if (!PRIDEVIOFn.IsInt(sealId))
            {
                return false;
            }
            int sealLx = Int32.Parse(sealId);
            // Lower bound of the range. The upper bound is this plus 10 and is exclusive, so 30 +
            // 10 = 40 is rejected.
            int statPatt = 30;
            if (sealLx < statPatt || sealLx >= statPatt + 10)
            {
                return false;
            }
            return true;
        }

        //API接口在线导入的时候使用，逐条提交印章信息到服务器
        internal bool SaveSealOrSign(Pkcs11Slot _selectedSlot, JArray sealInfos, String certInfo)
        {
            // Submits each JSON record to the server one by one and returns true only when every
            // one is accepted. With an empty array, cot and Count are both 0, so the result is
            // true without any server call.
            JArray sealInfo = sealInfos;
            // Number of records whose server reply carried code 0.
            int cot = 0;
            Pridevio.Entities.UtcResult ur = new Pridevio.Entities.UtcResult();
            try
            {
                // Each field below is read in its own try. A missing token makes SelectToken
                // return null and ToString throw, which is logged, and the record is still sent
                // with that field left empty.
                foreach (var single in sealInfo.Children())
                {
                    String sealData = string.Empty;
                    String outModel = string.Empty;
                    try
                    {
                        sealData = single.SelectToken("sealData").ToString();
                    }
                    catch (Exception ee)
                    {
                        logger.Error(ee.ToString());
                    }
                    String certDn = "";
                    try
                    {
                        certDn = single.SelectToken("certDn").ToString();
                    }
                    catch (Exception ee)
                    {
                        logger.Error(ee.ToString());
                    }
                    String sealType = "";
                    try
                    {
                        sealType = single.SelectToken("sealType").ToString();
                    }
                    catch (Exception ee)
                    {
                        logger.Error(ee.ToString());
                    }
                    String itemCode = "";
                    try
                    {
                        itemCode = single.SelectToken("itemCode").ToString();
                    }
                    catch (Exception ee)
                    {
                        logger.Error(ee.ToString());
                    }

                    String proCode = "";
                    try
                    {
                        // The token serial is read again for every record. If TokenInfo throws,
                        // proCode stays empty and is still sent.
                        proCode = _selectedSlot.TokenInfo.SerialNumber;
                    }
                    catch (Exception ee)
                    {
                        logger.Error(ee.ToString());
                    }
                    // Stays -1 when the call or the parse of the reply throws, so such a record is
                    // simply not counted.
                    int httpcod = -1;
                    try
                    {
                        // One server call per record, in array order. A failure here does not stop
                        // the later records.
                        String httpresult = PRIDEVIORemote.RecdAuthTimeAtChk(proCode, certDn, sealData, sealType, itemCode);
                        httpcod = PRIDEVIOFn.DeserializeJson<Pridevio.Entities.CloudResult>(httpresult).code;
                    }
                    catch (Exception ee)
                    {
                        logger.Error("访问服务器：" + ee?.ToString());
                    }

                    if (0 == httpcod)
                    {
                        cot++;
                    }
                }
                // Example: 3 records with 2 accepted gives cot 2, which logs the partial count
                // below and returns false.
                if (sealInfo.Count == cot)
                {
                    return true;
                }
                if (cot > 0)
                {
                    logger.Error("导入成功了“" + cot.ToString() + "”条数据");
                }
                return false;
            }
            catch (Exception ee)
            {
                logger.Error(ee);
                return false;
            }
        }

        //用户自主制作的钥匙使用
        public  PridevioResult SetSealOrSignInfo(Pkcs11Slot _slot, List<Dictionary<String, String>> pics, bool makeynewkey= false)
        {
            // Writes each item of pics to the given slot and returns a result with Code "0" once
            // all are written. Each item is expected to carry the keys "value", "name" and "type".
            // Any failure is thrown as an exception whose message starts with an error code
            // followed by "PRIDEVIOError".
            Pridevio.Entities.UtcResult ur = new Pridevio.Entities.UtcResult();
            // Without token info there is no serial to build the key from, so the method stops
            // before touching any object.
            Pkcs11TokenInfo p11ti = _slot.ReadTokenInfo();
            if (null == p11ti)
            {
                ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000035);
                logger.Error(UTConvert.ToFormattedJson(ur));
                throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
            }

            // Encryption key for this device: its serial number followed by utckey. The read
            // methods build the same key to decrypt.
            String key = p11ti.SerialNumber + utckey;//utc传过来的区别于钥匙的秘钥
            try
            {
                // Count of items fully written, both as a key object and as a config record.
                int num = 0;
                //item是每一个文件的相关信息，每次循环是一个文件

                foreach (Dictionary<String, String> item in pics)
                {
                    bool b = false;
                    bool wf = false;
                    String objPid = string.Empty;
                    //解析每一个章里面的数据
                    try
                    {
                        // A missing "value" key throws KeyNotFoundException. That is logged,
                        // objPid stays empty, and the empty string carries on through the steps
                        // below.
                        objPid = item["value"].ToString();
                    }
                    catch (Exception ee) { logger.Error(ee.ToString()); }


                    String sealId = string.Empty;
                    String fileName = string.Empty;
                    try
                    {
                        fileName = item["name"].ToString();
                    }
                    catch (Exception ee) { logger.Error(ee.ToString()); }

                    String sealType = string.Empty;
                    try
                    {
                        // The type is matched by case-sensitive substring, with "seal" tested
                        // first, so "sealsign" maps to "11" and "Seal" matches neither. A type
                        // with neither word leaves sealId empty, which later drops the label from
                        // the template.
                        sealType = item["type"].ToString();
                        if (sealType.Contains("seal"))
                        {
                            sealId = "11";
                        }
                        else if (sealType.Contains("sign"))
                        {
                            sealId = "12";
                        }
                    }
                    catch (Exception ee) { logger.Error(ee.ToString()); }

                    //此处读取秘钥对象，在外面选择的话会导致当制作印章后，集总界面会多一个选择上传的印章类型，类似optgroup这样列
                    foreach (var single in _slot.ReadDataObjects())
                    {
                        // Every existing data object is scanned for a label equal to the new
                        // sealId. A stored label may carry one trailing NUL, so both forms are
                        // compared.
                        string cka = "";
                        cka = single.CkaLabel;
                        logger.Info("CkaApplication:" + single.CkaApplication + "，CkaLabel：" + cka);
                        if (null != single)
                        {
                            if (null != cka)
                            {
                                if (cka.Equals(sealId) || cka.Equals(sealId + "\0"))
                                {
                                    // When a new key is being made, any existing seal with the
                                    // same id aborts the whole call. The outer handler catches
                                    // this exception and rethrows it with E0x03000000 prefixed.
                                    if (makeynewkey)
                                    {
                                        throw new Exception("E0x03000000PRIDEVIOError您的电子钥匙中已经存在数据，不能重复制作");
                                    }
                                    // Otherwise the old object is deleted first, so the object
                                    // created below replaces it.
                                    PRIDEVIOKey.DeleteObjectFormKey(_slot, single);
                                    logger.Error("老的数据清除");
                                }
                            }
                        }
                    }

                    // Token info is read again after the deletions, so the free-memory figure
                    // checked below is taken after them.
                    Pkcs11TokenInfo p11ti2 = _slot.ReadTokenInfo();
                    // '@' and spaces are turned back into '+' before Base64 decoding, so that a
                    // Base64 string whose plus signs were replaced by either character decodes
                    // again.
                    objPid = objPid.Replace("@", "+");
                    objPid = objPid.Replace(" ", "+");
                    string strmodel = string.Empty;
                    if (EncSealType == SealSignType.EncSealStr)
                    {
                        strmodel = objPid;
                    }
                    else if (EncSealType == SealSignType.NoEncSealStr)
                    {
                        // In NoEncSealStr mode the decoded bytes are encrypted with the device
                        // key. A string that is not valid Base64 throws FormatException here,
                        // which falls to the outer catch.
                        strmodel = PRIDEVIOEncryptString(Convert.FromBase64String(objPid), key);
                    }
                    // The size check uses the bytes of the stored string in Encoding.Default, the
                    // same encoding the read methods use to decode.
                    byte[] bPid = Encoding.Default.GetBytes(strmodel);
                    ulong freememspace = p11ti2.FreePrivateMemory;
                    // Free memory must be strictly larger than the payload: with 2048 bytes free,
                    // a 2048-byte value is refused.
                    if (Convert.ToInt64(freememspace) > Convert.ToInt64(bPid.Length))
                    {
                        try
                        {
                            List<ObjectAttribute> p11objattr = new List<ObjectAttribute>();
                            Net.Pkcs11Admin.Configuration.ClassAttributesDefinition dataObjectAttributes = Pkcs11Admin.Instance.Config.DataObjectAttributes;

                            ObjectAttribute newobjAttribute = null;

                            string property = null;
                            string value = null;

                            // Values paired by position with the common data object attributes.
                            // The i-th entry belongs to the i-th attribute, and an entry equal to
                            // "" leaves that attribute out. Entries 5 and 6 are always left out,
                            // entry 4 (sealId) drops out when the type matched neither word, and
                            // entry 7 (strmodel) drops out when it is empty.
                            object[] objvalue = { "CKO_DATA", "True", true, "False", sealId, "", "", strmodel };
                            int i = 0;
                            foreach (var item3 in dataObjectAttributes.CommonAttributes)
                            {
                                // Each attribute starts from its configured default. Only the five
                                // attributes named below are replaced.
                                newobjAttribute = GetDefaultAttribute(item3.Value, item3.CreateDefaultValue);

                                GetAttributeNameAndValue(newobjAttribute, out property, out value);

                                // Bytes of this position's entry. They become the label only when
                                // the attribute at this position is CKA_LABEL.
                                byte[] bisneedSave = Encoding.Default.GetBytes(objvalue[i].ToString());

                                // The object is stored on the token, marked private and made not
                                // modifiable. It cannot be changed in place, so a rewrite goes
                                // through the delete above.
                                if ("CKA_TOKEN".Equals(property))
                                {
                                    newobjAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(newobjAttribute.Type, true);
                                }
                                if ("CKA_PRIVATE".Equals(property))
                                {
                                    newobjAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(newobjAttribute.Type, true);
                                }
                                if ("CKA_MODIFIABLE".Equals(property))
                                {
                                    newobjAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(newobjAttribute.Type, false);
                                }
                                if ("CKA_LABEL".Equals(property))
                                {
                                    newobjAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(newobjAttribute.Type, bisneedSave);
                                }
                                if ("CKA_VALUE".Equals(property))
                                {
                                    // The value attribute is built from the string itself, not
                                    // from bisneedSave.
                                    newobjAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(newobjAttribute.Type, strmodel);
                                }
                                if (!"".Equals(objvalue[i]))
                                {
                                    p11objattr.Add(newobjAttribute);
                                }
                                i++;
                            }
                            // b reports whether the key accepted the object. The config record is
                            // written only after it did.
                            b = PRIDEVIOKey.CreateObjectToKey(_slot, p11objattr);
                            if (b)
                            {
                                try
                                {
                                    // wf is the result of recording the id, type and file name. A
                                    // throw here is rewrapped with E0x03000000 and then caught
                                    // again by the handler just below.
                                    wf = utccfg.AddSealCFG(sealId, sealType, fileName, "");
                                }
                                catch (Exception ee)
                                {
                                    ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ee.Message);
                                    logger.Error(ee.ToString());
                                    throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                                }
                            }
                        }
                        catch (Exception ce)
                        {
                            // Every failure while building or writing the object becomes an
                            // exception prefixed with E0x03000000 and carrying the original
                            // message.
                            ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ce.Message);
                            logger.Error(ce.ToString());
                            throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                        }
                    }
                    //当目前钥匙的内存不足时，返回提示
                    else
                    {
                        // Reports the free space in KB: 1536 bytes free prints 1.5.
                        String erreason = string.Format("钥匙内存不足,剩余空间：{0}KB\r\n请尝试较小的数据或者联系服务QQ800000000协助清理不需要的数据", (float)freememspace / 1024);
                        ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000015, erreason);
                        throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                    }
                    // These checks throw, so a failed item stops the loop and leaves the earlier
                    // items already written on the key.
                    if (b != true)
                    {
                        logger.Error("第几个章写入的时候出现问题：" + num.ToString());
                        throw new Exception("写印章失败");
                    }
                    if (wf != true)
                    {
                        logger.Error("第几个章属性写入的时候出现问题：" + num.ToString());
                        throw new Exception("写印章失败");
                    }
                    // Returns as soon as the last item is counted. With 2 items, the second
                    // success makes num 2 and the method returns Code "0".
                    if (b & wf)
                    {
                        num++;
                        if (pics.Count == num)
                        {
                            ur.Code = "0";
                            return ur;
                        }
                    }
                }
                // Reached only when the loop ends without that return. An empty pics list is one
                // such case: it gives num 0 and E0x03000044.
                if (num == 0)
                {
                    ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000044, "");
                    throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                }
                if (pics.Count != num)
                {
                    ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000045, "");
                    throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                }
            }
            catch (Exception ee)
            {

                // All exceptions, including the coded ones thrown above, are logged and rethrown
                // with E0x03000000 in front, so the earlier code survives only inside the message.
                logger.Error(ee.ToString());
                ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ee.Message);
                throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
            }
            finally
            {
                // The slot passed in becomes the shared selected slot on every exit, success or
                // failure.
                Service._selectedSlot = _slot;
            }
            throw new Exception("写印章失败");
        }

        /// <summary>
        /// Same write sequence as SetSealOrSignInfo, but on Service._selectedSlot, which must be
        /// set before the call. A failed object creation or config write returns false instead of
        /// throwing. Token info, memory, Base64 and duplicate errors still throw with an error-code
        /// prefix, and the shared slot is not reassigned.
        /// </summary>
        public bool SetSealOrSign(List<Dictionary<String, String>> pics, bool makeynewkey = false)
        {
            Pridevio.Entities.UtcResult ur = new Pridevio.Entities.UtcResult();
            // Token info comes from the shared slot; if that slot is null this throws before the
            // try is entered.
            Pkcs11TokenInfo p11ti = Service._selectedSlot.ReadTokenInfo();
            if (null == p11ti)
            {
                ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000035);
                logger.Error(UTConvert.ToFormattedJson(ur));
                throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
            }

            String key = p11ti.SerialNumber + utckey;//utc传过来的区别于钥匙的秘钥
            try
            {
                int num = 0;
                //item是每一个文件的相关信息，每次循环是一个文件
                foreach (Dictionary<String, String> item in pics)
                {
                    bool b = false;
                    bool wf = false;
                    String objPid = string.Empty;
                    //解析每一个章里面的数据
                    try
                    {
                        objPid = item["value"].ToString();
                    }
                    catch (Exception ee) { logger.Error(ee.ToString()); }

                    String sealId = string.Empty;
                    String fileName = string.Empty;
                    try
                    {
                        fileName = item["name"].ToString();
                    }
                    catch (Exception ee) { logger.Error(ee.ToString()); }

                    String sealType = string.Empty;
                    try
                    {
                        sealType = item["type"].ToString();
                        if (sealType.Contains("seal"))
                        {
                            sealId = "11";
                        }
                        else if (sealType.Contains("sign"))
                        {
                            sealId = "12";
                        }
                    }
                    catch (Exception ee) { logger.Error(ee.ToString()); }

                    //此处读取秘钥对象，在外面选择的话会导致当制作印章后，集总界面会多一个选择上传的印章类型，类似optgroup这样列
                    foreach (var single in Service._selectedSlot.ReadDataObjects())
                    {
                        string cka = "";
                        cka = single.CkaLabel;
                        logger.Info("CkaApplication:" + single.CkaApplication + "，CkaLabel：" + cka);
                        if (null != single)
                        {
                            if (null != cka)
                            {
                                if (cka.Equals(sealId) || cka.Equals(sealId + "\0"))
                                {
                                    if (makeynewkey)
                                    {
                                        throw new Exception("E0x03000000PRIDEVIOError您的电子钥匙中已经存在数据，不能重复制作");
                                    }
                                    PRIDEVIOKey.DeleteObjectFormKey(Service._selectedSlot, single);
                                    logger.Error("老的数据清除");
                                }
                            }
                        }
                    }

                    // Free memory is read again after the deletions, as in SetSealOrSignInfo.
                    Pkcs11TokenInfo p11ti2 = Service._selectedSlot.ReadTokenInfo();
                    objPid = objPid.Replace("@", "+");
                    objPid = objPid.Replace(" ", "+");
                    string strmodel = string.Empty;
                    if (EncSealType == SealSignType.EncSealStr)
                    {
                        strmodel = objPid;
                    }
                    else if (EncSealType == SealSignType.NoEncSealStr)
                    {
                        strmodel = PRIDEVIOEncryptString(Convert.FromBase64String(objPid), key);
                    }
                    byte[] bPid = Encoding.Default.GetBytes(strmodel);
                    ulong freememspace = p11ti2.FreePrivateMemory;
                    if (Convert.ToInt64(freememspace) > Convert.ToInt64(bPid.Length))
                    {
                        try
                        {
                            List<ObjectAttribute> p11objattr = new List<ObjectAttribute>();
                            Net.Pkcs11Admin.Configuration.ClassAttributesDefinition dataObjectAttributes = Pkcs11Admin.Instance.Config.DataObjectAttributes;

                            ObjectAttribute newobjAttribute = null;

                            string property = null;
                            string value = null;

                            // Same positional template as in SetSealOrSignInfo: "" entries drop
                            // their attribute, and the label and value come from sealId and
                            // strmodel.
                            object[] objvalue = { "CKO_DATA", "True", true, "False", sealId, "", "", strmodel };
                            int i = 0;
                            foreach (var item3 in dataObjectAttributes.CommonAttributes)
                            {
                                newobjAttribute = GetDefaultAttribute(item3.Value, item3.CreateDefaultValue);

                                GetAttributeNameAndValue(newobjAttribute, out property, out value);

                                byte[] bisneedSave = Encoding.Default.GetBytes(objvalue[i].ToString());

                                if ("CKA_TOKEN".Equals(property))
                                {
                                    newobjAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(newobjAttribute.Type, true);
                                }
                                if ("CKA_PRIVATE".Equals(property))
                                {
                                    newobjAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(newobjAttribute.Type, true);
                                }
                                if ("CKA_MODIFIABLE".Equals(property))
                                {
                                    newobjAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(newobjAttribute.Type, false);
                                }
                                if ("CKA_LABEL".Equals(property))
                                {
                                    newobjAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(newobjAttribute.Type, bisneedSave);
                                }
                                if ("CKA_VALUE".Equals(property))
                                {
                                    newobjAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(newobjAttribute.Type, strmodel);
                                }
                                if (!"".Equals(objvalue[i]))
                                {
                                    p11objattr.Add(newobjAttribute);
                                }
                                i++;
                            }
                            // Creates the object on the shared slot with the template built above.
                            b = PRIDEVIOKey.CreateObjectToKey(Service._selectedSlot, p11objattr);
                            if (b)
                            {
                                try
                                {
                                    wf = utccfg.AddSealCFG(sealId, sealType, fileName, "");
                                }
                                catch (Exception ee)
                                {
                                    ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ee.Message);
                                    logger.Error(ee.ToString());
                                    throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                                }
                            }
                        }
                        catch (Exception ce)
                        {
                            ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ce.Message);
                            logger.Error(ce.ToString());
                            throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                        }
                    }
                    //当目前钥匙的内存不足时，返回提示
                    else
                    {
                        String erreason = string.Format("钥匙内存不足,剩余空间：{0}KB\r\n请尝试较小的数据或者联系服务QQ800000000协助清理不需要的数据", (float)freememspace / 1024);
                        ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000015, erreason);
                        throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                    }
                    // Unlike SetSealOrSignInfo, a failed write returns false here. Items written
                    // before it stay on the key.
                    if (b != true)
                    {
                        logger.Error("第几个章写入的时候出现问题：" + num.ToString());
                        return false;
                    }
                    if (wf != true)
                    {
                        logger.Error("第几个章属性写入的时候出现问题：" + num.ToString());
                        return false;
                    }
                    if (b & wf)
                    {
                        num++;
                        if (pics.Count == num)
                        {
                            return true;
                        }
                    }
                }
                // Reached only without the early return, as with an empty pics list.
                if (num == 0)
                {
                    ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000044, "");
                    throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                }
                if (pics.Count != num)
                {
                    ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000045, "");
                    throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                }
            }
            catch (Exception ee)
            {

                logger.Error(ee.ToString());
                ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ee.Message);
                throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
            }
            return false;
        }

        /// <summary>
        /// Writes the same items to an SKF device instead of a PKCS#11 slot. Each item becomes a
        /// file named by its sealId, and no config record is written.
        /// </summary>
        public bool SetSealOrSign_Skf(List<Dictionary<String, String>> pics, bool makeynewkey = false)
        {
            Pridevio.Entities.UtcResult ur = new Pridevio.Entities.UtcResult();
            uint rtn = uint.MaxValue;
            string skfid = string.Empty;
            // Device, application and PIN come from SKF_APP, so a PIN stored there by
            // GetSealImage_Skf is reused here.
            PriveDor.Skf.API.CoreApi skf = new PriveDor.Skf.API.CoreApi(SKF_APP.phdev, SKF_APP.ppapp, SKF_APP.KeyPin);
            PriveDor.Skf.API.Lm_SApi.DEVINFO devinfo = new PriveDor.Skf.API.Lm_SApi.DEVINFO();
            rtn = skf.GetKeyInfo(ref devinfo);
            if (rtn == 0)
            {
                // The device serial is turned into a key id, which takes the place of the PKCS#11
                // serial in the encryption key below.
                skfid = PriveDor.Skf.Utils.GetKeyIdBySkf(devinfo.SerialNumber);
            }
            else
            {
                ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000006);
                logger.Error(Pridevio.Utils.PRIDEVIOFn.SerializeToJson(ur));
                throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
            }

            // The read side in GetSealImage_Skf builds the same key from the same key id.
            String key = skfid + utckey;
            try
            {
                int num = 0;
                //item是每一个文件的相关信息，每次循环是一个文件
                foreach (Dictionary<String, String> item in pics)
                {
                    bool b = false;
                    String objPid = string.Empty;
                    //解析每一个章里面的数据
                    try
                    {
                        objPid = item["value"].ToString();
                    }
                    catch (Exception ee) { logger.Error(ee.ToString()); }

                    String sealId = string.Empty;
                    String fileName = string.Empty;
                    try
                    {
                        fileName = item["name"].ToString();
                    }
                    catch (Exception ee) { logger.Error(ee.ToString()); }

                    String sealType = string.Empty;
                    try
                    {
                        sealType = item["type"].ToString();
                        if (sealType.Contains("seal"))
                        {
                            sealId = "11";
                        }
                        else if (sealType.Contains("sign"))
                        {
                            sealId = "12";
                        }
                    }
                    catch (Exception ee) { logger.Error(ee.ToString()); }

                    // Existing seals are listed with an empty key in EncSealStr mode, only to find
                    // the ids to replace.
                    List<PridevioESeal> eseals = skf.EnumSealsData("", SealSignType.EncSealStr);
                    if (eseals.Count > 0)
                    {
                        foreach (PridevioESeal eseal in eseals)
                        {
                            if (eseal.Id == sealId)
                            {
                                if (makeynewkey)
                                {
                                    throw new Exception("E0x03000000PRIDEVIOError您的电子钥匙中已经存在数据，不能重复制作");
                                }
                                // A failed delete is only logged, and the write below still runs.
                                rtn = skf.DeleteFile(eseal.Id);
                                if (rtn != 0)
                                {
                                    Globals.logger.Error("删除老数据失败：" + rtn.ToString());
                                }
                            }
                        }
                    }

                    objPid = objPid.Replace("@", "+");
                    objPid = objPid.Replace(" ", "+");
                    string strmodel = string.Empty;
                    if (EncSealType == SealSignType.EncSealStr)
                    {
                        strmodel = objPid;
                    }
                    else if (EncSealType == SealSignType.NoEncSealStr)
                    {
                        strmodel = PRIDEVIOEncryptString(Convert.FromBase64String(objPid), key);
                    }
                    byte[] bPid = PriveDor.Skf.Utils.GetBytes(strmodel);
                    // Free space comes from the device info read once before the loop, so it is
                    // not updated after deletions or after earlier writes in this call.
                    ulong freememspace = devinfo.FreeSpace;
                    if (Convert.ToInt64(freememspace) > Convert.ToInt64(bPid.Length))
                    {
                        try
                        {
                            // A return code of 0 means the file was created and written. Any other
                            // code leaves b false, and the method returns false below.
                            rtn = skf.CreateAndWriteFile(sealId, strmodel);
                            if (rtn == 0)
                            {
                                b = true;
                            }
                        }
                        catch (Exception ce)
                        {
                            ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ce.Message);
                            logger.Error(ce.ToString());
                            throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                        }
                    }
                    //当目前钥匙的内存不足时，返回提示
                    else
                    {
                        String erreason = string.Format("钥匙内存不足,剩余空间：{0}KB\r\n请尝试较小的数据或者联系服务QQ800000000协助清理不需要的数据", (float)freememspace / 1024);
                        ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000015, erreason);
                        throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                    }
                    if (b != true)
                    {
                        logger.Error("第几个章写入的时候出现问题：" + num.ToString());
                        return false;
                    }
                    // Each written file counts at once, since this path has no separate config
                    // write.
                    num++;
                    if (pics.Count == num)
                    {
                        return true;
                    }
                }
                if (num == 0)
                {
                    ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000044, "");
                    throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                }
                if (pics.Count != num)
                {
                    ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000045, "");
                    throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                }
            }
            catch (Exception ee)
            {
                logger.Error(ee.ToString());
                ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ee.Message);
                throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
            }
            return false;
        }

        //用户自主制作的钥匙使用
        public PridevioResult GetSealEncInfo(string keyPin, string proID)
        {
            // Logs in with keyPin, reads every seal in re-encrypted form through
            // GetEncSealImageNoLogOut, and in finally logs out, disposes the library and clears
            // both the local and the shared slot, so every call starts a fresh session.
            Pkcs11Slot _slot = null;
            var ret = new TorbeRio.Return();
            var ur = new PridevioResult();
            try
            {
                if (null == _slot)
                {
                    // _slot is null at this point on every call, so a login by PIN always happens.
                    // The slot is also published because GetEncSealImageNoLogOut exports through
                    // Service._selectedSlot.
                    _slot = sers.GetSelectedSlot(keyPin);
                    Service._selectedSlot = _slot;
                }
                return GetEncSealImageNoLogOut(_slot);
            }
            catch (Exception ee)
            {
                // Login and read errors are returned as E0x03000000 results instead of being
                // thrown.
                logger.Error(ee);
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ee.Message);
            }
            finally
            {
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
                _slot = null;
                Service._selectedSlot = null;
            }
        }

        /// <summary>
        /// Returns the seal images of the selected slot, logging in with keyPin only when no slot
        /// is shared yet. bWater chooses watermark processing instead of TransportPic.
        /// </summary>
        public PridevioResult GetSealImageUni(string keyPin, string proId,bool bWater = false)
        {
            Pkcs11Slot _slot = Service._selectedSlot;
            try
            {
                if (_slot == null)
                {
                    _slot = sers.GetSelectedSlot(keyPin);
                    Service._selectedSlot = _slot;
                }
                return GetSealImageNoLogOut(keyPin, _slot, bWater);
            }
            catch (Exception ee)
            {
                logger.Error(ee);
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, ee.Message);
            }
            finally
            {
                // The session and library are released on every exit, while Service._selectedSlot
                // keeps its slot reference.
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
                _slot = null;
            }
        }

        public String GetSealImage(string keyPin, string proID)
        {
            // Same lookup as GetSealImageUni without a watermark, returned as a JSON string.
            return PRIDEVIOFn.SerializeToJson(GetSealImageUni(keyPin, proID));
        }

        public String GetSealImage(string keyPin)
        {
            // Convenience overload that passes an empty proID.
            return GetSealImage(keyPin, "");
        }

        /// <summary>
        /// 安全印章获取，
        /// </summary>
        /// <param name="keyPin"></param>
        /// <param name="proId"></param>
        /// <returns></returns>
        public PridevioResult GetSafeSealImage(string keyPin, string proId)
        {
            // Safe seal images are the watermarked ones, so bWater is passed as true.
            return GetSealImageUni(keyPin, proId,true);
        }


        /// <summary>
        /// Asks the server about a seal, depending on the key's authorization state, and returns
        /// JSON. PRIDEVIOAuth.GetProID is checked first: a Code of "0" is serialized and returned
        /// unchanged. Otherwise its Result, a dictionary, must carry a non-empty "saveType" before
        /// the server is asked.
        /// </summary>
        public string GetSealImage(string keyPin, string ukeyId, string itemCode, int sealType)
        {
            Pkcs11Slot _slot = Service._selectedSlot;
            var ret = new TorbeRio.Return();
            Pridevio.Entities.UtcResult ur = new Pridevio.Entities.UtcResult();
            Dictionary<String, String> dic = new Dictionary<String, String>();
            String saveType = string.Empty;
            try
            {
                String httpresult = string.Empty;
                if (null == _slot)
                {
                    // Logs in only when no slot is shared, but the finally block logs out in
                    // either case.
                    _slot = sers.GetSelectedSlot(keyPin);
                    Service._selectedSlot = _slot;
                }

                PridevioEAuth ctud = new PridevioEAuth();
                ur = PRIDEVIOAuth.GetProID(_slot, out ctud);
                if (!ur.Code.Equals("0"))
                {
                    // The non-success Result is cast to a string dictionary. A different type
                    // throws InvalidCastException, which the outer handler turns into E0x03000000.
                    dic = (Dictionary<String, String>)ur.Result;
                    var strKey = "saveType";
                    if (dic.ContainsKey(strKey) && dic.TryGetValue(strKey, out saveType))
                    {
                        // An empty saveType returns E0x03000062 without calling the server.
                        if (string.IsNullOrEmpty(saveType))
                        {
                            return PRIDEVIOFn.SerializeToJson(UTConvert.ToFormatRet(PridevioErrs.ErrCode.E0x03000062, ""));
                        }
                        else
                        {
                            try
                            {
                                // Server failures are returned as E0x03000000 with the exception
                                // message.
                                httpresult = PRIDEVIORemote.RecdAuthTimeAtChk(ukeyId, itemCode, sealType);
                            }
                            catch (Exception ee)
                            {
                                logger.Error("访问服务器失败：" + ee?.ToString());
                                return PRIDEVIOFn.SerializeToJson(UTConvert.ToFormatRet(PridevioErrs.ErrCode.E0x03000000, ee.Message));
                            }
                        }
                    }

                    try
                    {
                        // The reply code decides the result: 0 returns the server data as a
                        // success, and any other code logs the message and returns E0x03000061.
                        var cloldrst = PRIDEVIOFn.DeserializeJson<Entities.CloudResult>(httpresult);
                        if (0 == cloldrst.code)
                        {
                            return PRIDEVIOFn.SerializeToJson(UTConvert.ToFormatRet(UTConvert.ToSuccessRet(cloldrst.data)));
                        }
                        else
                        {
                            logger.Error("连接服务器失败：" + cloldrst.message);
                            return PRIDEVIOFn.SerializeToJson(UTConvert.ToFormatRet(PridevioErrs.ErrCode.E0x03000061, ""));
                        }
                    }
                    catch (Exception ee)
                    {
                        logger.Error(ee);
                        return PRIDEVIOFn.SerializeToJson(UTConvert.ToFormatRet(PridevioErrs.ErrCode.E0x03000000, ee.Message));
                    }
                }
                return PRIDEVIOFn.SerializeToJson(ur);
            }
            catch (Exception ee)
            {
                logger.Error(ee);
                return PRIDEVIOFn.SerializeToJson(UTConvert.ToFormatRet(PridevioErrs.ErrCode.E0x03000000, ee.Message));
            }
            finally
            {
                // Session and library are released on every exit, but Service._selectedSlot is
                // left set.
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
            }
        }

        /// <summary>
        /// 是否已经签名过了
        /// </summary>
        /// <param name="_selectedSlot"></param>
        /// <returns></returns>
        public PridevioResult HashESeal(Pkcs11Slot _selectedSlot)
        {
            // Returns Result true as soon as any data object is labelled "11" or "12" after NULs
            // are removed. Returns false when none is, including when the key has no data objects.
            // A data object without a label is skipped.
            List<Pkcs11DataObjectInfo> p11doi = null;
            Pkcs11TokenInfo p11ti = null;
            PridevioResult ur = new PridevioResult();
            List<SealValue> json = new List<SealValue>();
            List<SealValueNT> jsonNT = new List<SealValueNT>();
            p11ti = _selectedSlot.ReadTokenInfo();
            if (null == p11ti)
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000035);
            }
            // A null object list from the slot gives E0x03000036 and is logged.
            p11doi = _selectedSlot.ReadDataObjects();
            if (null == p11doi)
            {
                ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000036);
                logger.Error(ur.Message);
                return ur;
            }
            String key = p11ti.SerialNumber + utckey;
            try
            {
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (var single in p11doi)
                {
                    string cka = "";
                    cka = single.CkaLabel;
                    // Labels are compared after NULs are removed, so "11\0" stored on the key also
                    // counts.
                    if (cka == null) continue;
                    if (cka.Contains("\0"))
                    {
                        cka = cka.Replace("\0", "");
                    }
                    logger.Error("CkaApplication:" + single.CkaApplication + "，CkaLabel：" + cka);
                    if (cka.Equals("11\0") || cka.Equals("11") || cka.Equals("12\0") || cka.Equals("12"))
                    {
                        ur.Code = "0";
                        ur.Result = true;
                        return ur;
                    }
                    ur.Code = "0";
                    ur.Result = false;
                }
                ur.Code = "0";
                ur.Result = false;
                return ur;
            }
            catch (Exception ee)
            {
                // Errors inside the loop come back as E0x03000030 with the exception message.
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000030, ee.Message);
            }
        }
        //读取的时候不输入密码就可以读出印章
        public PridevioResult GetEncSealImageNoLogOut(Pkcs11Slot _selectedSlot)
        {
            // Returns every readable seal as a SealValue whose value is the device serial, a '|',
            // and the processed image encrypted again with the device key. Objects are exported
            // through Service._selectedSlot, so that must refer to the same slot as the argument.
            // Per-object failures are logged and skipped, and the result still carries Code "0",
            // with an empty list when nothing could be read.
            PridevioResult ur = new PridevioResult();

            List<Pkcs11DataObjectInfo> p11doi = null;
            List<SealValue> json = new List<SealValue>();
            Pkcs11TokenInfo p11ti = _selectedSlot.ReadTokenInfo();
            if (null == p11ti)
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000035);
            }
            try
            {
                // A read that throws is treated as having no data objects and is reported as
                // E0x03000036.
                p11doi = _selectedSlot.ReadDataObjects();
            }
            catch
            {
                p11doi = null;
            }
            if (null == p11doi)
            {
                ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000036);
                logger.Error(ur.Message);
                return ur;
            }
            // The raw serial is kept apart from the key because it also becomes the prefix of each
            // returned value.
            string skf = p11ti.SerialNumber;
            string key = skf + utckey;
            string objectName = null;
            byte[] objectContent = null;
            try
            {
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                // Names and types come from the encrypted list under label "0". When that list is
                // empty, they stay unset.
                List<PridevioESealParm> dic = GetSealPidList(p11doi, key);


                foreach (var item in p11doi)
                {
                    if (null != item)
                    {
                        if (null == item.CkaLabel)
                        {
                            continue;
                        }
                        string cka = item.CkaLabel;
                        if (cka.Contains("\0"))
                        {
                            cka = cka.Replace("\0", "");
                        }
                        // Label "10", label "0" and any label of five or more characters are
                        // skipped. Only the other labels, shorter than five characters, such as
                        // "11" and "12", reach decoding.
                        if (cka.Equals("10\0") || cka.Equals("10"))
                        {
                            continue;
                        }
                        else if (cka.Equals("0\0") || cka.Equals("0"))
                        {
                            continue;
                        }
                        else if (cka.Length >= 5)
                        {
                            continue;
                        }

                        objectContent = null;
                        try
                        {
                            // An export error is logged and leaves objectContent null, so the
                            // check below skips the object.
                            Service._selectedSlot.ExportDataObject(item, out objectName, out objectContent);
                            logger.Error("name:" + objectName);
                        }
                        catch (Exception ee)
                        {
                            ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000007);
                            logger.Error("第" + objectName + "||读出印章图片byte[]时抛出异常||" + ee.ToString());
                        }
                        if (null != objectContent && !objectContent.Equals(""))
                        {
                            try
                            {
                                // Decrypts with the serial-based key, applies TransportPic, then
                                // encrypts the Base64 result again. An item with an empty id or
                                // value is dropped.
                                SealValue sv = AnaEncSealStr(cka, objectContent, skf);
                                if (string.IsNullOrEmpty(sv.id))
                                {
                                    continue;
                                }
                                if (string.IsNullOrEmpty(sv.value))
                                {
                                    continue;
                                }

                                if (null != sv && null != dic && dic.Count > 0)
                                {
                                    // Matched by SealId. A seal missing from the list is returned
                                    // without a name and type.
                                    PridevioESealParm usp = dic.Find(p => p.SealId == sv.id);
                                    if (null != usp)
                                    {
                                        sv.name = usp.SealName;
                                        sv.type = usp.SealType;
                                    }
                                }
                                json.Add(sv);
                            }
                            catch (Exception ee)
                            {
                                // A decode failure skips only this object.
                                logger.Error(UTConvert.ToErrJson(PridevioErrs.ErrCode.E0x03000030, ee.Message));
                                continue;
                            }
                        }
                        else
                        {
                            logger.Error(UTConvert.ToErrJson(PridevioErrs.ErrCode.E0x03000002, ""));
                        }
                    }

                }
                ur.Result = json;
                ur.Code = "0";
                return ur;
            }
            catch (Exception ee)
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000030, ee.Message);
            }
        }

        public PridevioResult GetEncSealImageNoLogOut(string keyPin, Pkcs11Slot _selectedSlot)
        {
            // Forwards to the slot-only overload.
            return GetEncSealImageNoLogOut(_selectedSlot);
        }

        /// <summary>
        /// Reads the seals from the SKF device, decrypted with the key built from the device's key
        /// id and utckey. An empty list gives E0x03000010. Any exception, including a failed
        /// GetKeyInfo thrown as E0x03000006, is returned as E0x03000030 with that message.
        /// </summary>
        public PridevioResult GetSealImage_Skf(string keyPin)
        {
            PridevioResult ur = new PridevioResult();
            try
            {
                // An empty PIN falls back to the stored SKF_APP.KeyPin. A given PIN is stored
                // there, where SetSealOrSign_Skf reads it.
                if (string.IsNullOrEmpty(keyPin))
                {
                    keyPin = SKF_APP.KeyPin;
                }
                else
                {
                    SKF_APP.KeyPin = keyPin;
                }
                PriveDor.Skf.API.CoreApi skf = new PriveDor.Skf.API.CoreApi(SKF_APP.phdev, SKF_APP.ppapp, keyPin);
                string skfid = string.Empty;
                PriveDor.Skf.API.Lm_SApi.DEVINFO devinfo = new PriveDor.Skf.API.Lm_SApi.DEVINFO();
                var result = skf.GetKeyInfo(ref devinfo);
                if (result == 0)
                {
                    skfid = PriveDor.Skf.Utils.GetKeyIdBySkf(devinfo.SerialNumber);
                }
                else
                {
                    ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000006);
                    logger.Error(Pridevio.Utils.PRIDEVIOFn.SerializeToJson(ur));
                    throw new Exception(ur.Code + "PRIDEVIOError" + ur.Message);
                }
                String key = skfid + utckey;
                // Passes the real key with NoEncSealStr, whereas SetSealOrSign_Skf lists with an
                // empty key in EncSealStr mode only to find ids.
                List<PridevioESeal> eseals = skf.EnumSealsData(key, SealSignType.NoEncSealStr);
                if (eseals.Count > 0)
                {
                    ur.Code = "0";
                    ur.Result = eseals;
                    return ur;
                }
                else
                {
                    return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000010, "");
                }
            }
            catch (Exception ee)
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000030, ee.Message);
            }
        }

        //读取的时候不输入密码就可以读出印章
        public PridevioResult GetSealImageNoLogOut(string keyPin, Pkcs11Slot _selectedSlot,bool bWater = false)
        {
            // Returns each seal as a SealValue holding the decrypted Base64 image, passed through
            // TransportPic, or through CommonWaterSeal when bWater is true, with name and type
            // taken from the label "0" list. Exports go through Service._selectedSlot.
            PridevioResult ur = new PridevioResult();

            List<Pkcs11DataObjectInfo> p11doi = null;
            List<SealValue> json = new List<SealValue>();
            Pkcs11TokenInfo p11ti = _selectedSlot.ReadTokenInfo();
            if (null == p11ti)
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000035);
            }
            try
            {
                p11doi = _selectedSlot.ReadDataObjects();
            }
            catch
            {
                p11doi = null;
            }
            // No objects, or a failed read, triggers one fresh login with keyPin and a second
            // read. Errors from this retry are not caught here and reach the caller.
            if (null == p11doi || p11doi.Count <= 0)
            {
                _selectedSlot = sers.GetSelectedSlot(keyPin);
                // The new slot is published so the exports below use it. p11ti, and therefore the
                // serial and key, still come from the first read.
                Service._selectedSlot = _selectedSlot;
                p11doi = _selectedSlot.ReadDataObjects();
            }
            if (null == p11doi)
            {
                ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000036);
                logger.Error(ur.Message);
                return ur;
            }
            string skf = p11ti.SerialNumber;
            // Reading also records the serial in PridevioEUkey.KeyId.
            PridevioEUkey.KeyId = skf;
            // Same key the write methods use, so objects written in NoEncSealStr mode decrypt
            // here.
            string key = skf + utckey;

            string objectName = null;
            byte[] objectContent = null;
            try
            {
                List<PridevioESealParm> dic = GetSealPidList(p11doi, key);


                foreach (var item in p11doi)
                {
                    if (null != item)
                    {
                        if (null == item.CkaLabel)
                        {
                            continue;
                        }
                        string cka = item.CkaLabel;
                        if (cka.Contains("\0"))
                        {
                            cka = cka.Replace("\0", "");
                        }
                        // Same label filter as GetEncSealImageNoLogOut: "10", "0" and labels of
                        // five or more characters are skipped.
                        if (cka.Equals("10\0") || cka.Equals("10"))
                        {
                            continue;
                        }
                        else if (cka.Equals("0\0") || cka.Equals("0"))
                        {
                            continue;
                        }
                        else if (cka.Length >= 5)
                        {
                            continue;
                        }

                        objectContent = null;
                        try
                        {
                            Service._selectedSlot.ExportDataObject(item, out objectName, out objectContent);
                        }
                        catch (Exception ee)
                        {
                            ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000007);
                            logger.Error("第" + objectName + "||读出印章图片byte[]时抛出异常||" + ee.ToString());
                        }
                        // Empty or missing content is logged as E0x03000002, and the object is
                        // skipped.
                        if (null != objectContent && objectContent.Length!=0)
                        {
                            try
                            {
                                // bWater maps to "1" for the watermark and to "0" for
                                // TransportPic. No re-encryption follows, so the value is the
                                // plain processed image.
                                SealValue sv = AnaSealStr(cka, objectContent, key,bWater?"1":"0");
                                if (string.IsNullOrEmpty(sv.value))
                                {
                                    continue;
                                }
                                if (string.IsNullOrEmpty(sv.id))
                                {
                                    continue;
                                }

                                if (null != sv && null != dic && dic.Count > 0)
                                {
                                    PridevioESealParm usp = dic.Find(p => p.SealId == sv.id);

                                    if (null != usp)
                                    {
                                        sv.name = usp.SealName;
                                        sv.type = usp.SealType;
                                    }
                                }
                                json.Add(sv);
                            }
                            catch (Exception ee)
                            {
                                logger.Error(UTConvert.ToErrJson(PridevioErrs.ErrCode.E0x03000030, ee.Message));
                                continue;
                            }
                        }
                        else
                        {
                            logger.Error(UTConvert.ToErrJson(PridevioErrs.ErrCode.E0x03000002, ""));
                        }
                    }
                }
                ur.Result = json;
                ur.Code = "0";

                return ur;
            }
            catch (Exception ee)
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000030, ee.Message);
            }
        }

        /// <summary>
        /// 带水印获取印章信息，使用GetSealImageNoLogOut ，传bWater = 1
        /// </summary>
        /// <param name="_selectedSlot"></param>
        /// <returns></returns>
        [Obsolete("GetSealImageNoLogOut ，传bWater = 1")]
        internal PridevioResult GetWaterSealImageNoLogOut(Pkcs11Slot _selectedSlot)
        {
            // Older watermark reader. Unlike GetSealImageNoLogOut, it returns E0x03000030 at the
            // first decode failure and attaches no names or types.
            List<Pkcs11DataObjectInfo> p11doi = null;
            Pkcs11TokenInfo p11ti = null;
            PridevioResult ur = new PridevioResult();
            List<SealValue> json = new List<SealValue>();
            p11ti = _selectedSlot.ReadTokenInfo();
            if (null == p11ti)
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000035);
            }

            p11doi = _selectedSlot.ReadDataObjects();
            if (null == p11doi)
            {
                ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000036);
                logger.Error(ur.Message);
                return ur;
            }
            String key = p11ti.SerialNumber + utckey;
            string objectName = null;
            byte[] objectContent = null;
            try
            {
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (var item in p11doi)
                {
                    string cka = "";
                    cka = item.CkaLabel;
                    if (cka != null && cka.Contains("\0"))
                    {
                        cka = cka.Replace("\0", "");
                    }
                    logger.Error("CkaApplication:" + item.CkaApplication + "，CkaLabel：" + cka);
                    // The same label filter in one condition: not null, not "10" or "0", and
                    // shorter than five characters.
                    if (null != item && null != cka && !cka.Equals("10\0") && !cka.Equals("10") && !cka.Equals("0\0") && !cka.Equals("0") && cka.Length < 5)
                    {
                        objectContent = null;
                        try
                        {
                            Service._selectedSlot.ExportDataObject(item, out objectName, out objectContent);
                            logger.Error("name:" + objectName);
                        }
                        catch (Exception ee)
                        {
                            ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000007);
                            logger.Error("第" + objectName + "||读出印章图片byte[]时抛出异常||" + ee.ToString());
                        }
                        if (null != objectContent && !objectContent.Equals(""))
                        {
                            try
                            {
                                // Decodes with waterimg "1", which chooses CommonWaterSeal in
                                // AnaSealStr.
                                json.Add(AnaSealStr(cka, p11doi, p11ti, objectContent, "1"));
                            }
                            catch (Exception ee)
                            {
                                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000030, ee.Message);
                            }
                        }
                        else
                        {
                            ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000002);
                        }
                    }
                }
                // Entries with an empty value or id are removed afterwards. The loop walks a
                // ToList copy, so removing from json does not break the enumeration.
                foreach (SealValue item in json.ToList())
                {
                    var tmpvalue = item.value;
                    var tmpid = item.id;
                    if (string.IsNullOrEmpty(tmpvalue) || string.IsNullOrEmpty(tmpid))
                    {
                        json.Remove(item);
                    }
                }
                ur.Result = json;
                ur.Code = "0";
                return ur;
            }
            catch (Exception ee)
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000030, ee.Message);
            }
        }
        /// <summary>
        /// 读取印章的PID
        /// </summary>
        /// <param name="p11doi">钥匙上的数据对象</param>
        /// <param name="p11ti">钥匙的信息</param>
        /// <returns></returns>
        internal PridevioResult GetSealParmWithOutLogOut(List<Pkcs11DataObjectInfo> p11doi, Pkcs11TokenInfo p11ti)
        {
            // Returns as Result the decrypted text of the first object labelled "0", with or
            // without a trailing NUL. If there is no such object it returns E0x03000038, and null
            // arguments give E0x03000001. The export goes through Service._selectedSlot.
            PridevioResult ur = new PridevioResult();
            var service = new PRIDEVIOServices();
            if (null == p11doi || p11doi.Equals("") || null == p11ti || p11ti.Equals(""))
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000001);
            }
            
            try
            {
                string key = p11ti.SerialNumber + utckey;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                int num = 0;
                foreach (Pkcs11DataObjectInfo myp11doi in p11doi)
                {
                    string cka = "";
                    cka = myp11doi.CkaLabel;
                    logger.Info("CkaApplication:" + myp11doi.CkaApplication + "，CkaLabel：" + cka);
                    if (myp11doi == null || (cka != null && (cka.Equals("0\0") || cka.Equals("0"))))
                    {
                        string objectName = null;
                        byte[] objectContent = null;
                        Service._selectedSlot.ExportDataObject(myp11doi, out objectName, out objectContent);
                        // Stored content is read as UTF-8, decrypted, then decoded with
                        // Encoding.Default, whereas GetSealPidList decrypts the raw bytes with
                        // PRIDEVIODecryptByte.
                        string str = Encoding.UTF8.GetString(objectContent);

                        byte[] outstr = PRIDEVIODecryptString(str, key);

                        str = Encoding.Default.GetString(outstr);
                        // The first match returns at once, so num matters only for the not-found
                        // case.
                        num++;
                        ur.Code = "0";
                        ur.Result = str;
                        return ur;
                    }
                }
                if (num == 0)
                {
                    ur = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000038, "");
                    logger.Error(ur.Message);
                    return ur;
                }
            }
            catch (Exception ee)
            {
                return UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000030, ee.Message);
            }
            return ur;
        }

        internal List<PridevioESealParm> GetSealPidList(List<Pkcs11DataObjectInfo> p11doi, string key)
        {
            // Builds the seal parameter list from the first object labelled "0", with or without a
            // NUL, that has non-empty content: its bytes are decrypted with key and the text is
            // parsed as JSON. Every exception is swallowed, so a missing, unreadable or invalid
            // object leaves the list as it stood, empty unless parsing had succeeded.
            List<PridevioESealParm> lsusp = new List<PridevioESealParm>();
            try
            {
                foreach (Pkcs11DataObjectInfo myp11doi in p11doi)
                {
                    if (myp11doi == null || myp11doi.CkaLabel == null)
                    {
                        continue;
                    }
                    else
                    {
                        string cka = myp11doi.CkaLabel;
                        if (cka.Equals("0") || cka.Equals("0\0"))
                        {
                            string objectName = null;
                            byte[] objectContent = null;
                            // The export uses the shared Service._selectedSlot, not a slot passed
                            // alongside p11doi.
                            Service._selectedSlot.ExportDataObject(myp11doi, out objectName, out objectContent);
                            if (null != objectContent && objectContent.Length != 0)
                            {
                                lsusp = PRIDEVIOFn.DeserializeJson<List<PridevioESealParm>>(PRIDEVIODecryptByte(objectContent, key));
                                // Stops after the first non-empty match, so any later "0" objects
                                // are ignored.
                                break;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            catch
            {
            }
            return lsusp;
        }
        /// <summary>
        /// Appends one decoded seal to json and returns the same list. Errors are logged and
        /// rethrown.
        /// </summary>
        [Obsolete()]
        internal List<SealValue> AnaSealStr(String ckaLabel, List<Pkcs11DataObjectInfo> p11doi, Pkcs11TokenInfo p11ti, List<SealValue> json, byte[] content, String waterimg = "0")
        {
            try
            {
                json.Add(AnaSealStr(ckaLabel, p11doi, p11ti, content, waterimg));
                return json;
            }
            catch (Exception ee)
            {
                logger.Error(ee.ToString());
                throw ee;
            }
        }


        /// <summary>
        /// Appends one re-encrypted seal to json and returns that list. Errors are logged and
        /// rethrown.
        /// </summary>
        internal List<SealValue> AnaEncSealStr(String ckaLabel, List<Pkcs11DataObjectInfo> p11doi, Pkcs11TokenInfo p11ti, List<SealValue> json, byte[] content)
        {
            try
            {
                json.Add(AnaEncSealStr(ckaLabel, p11doi, p11ti, content));
                return json;
            }
            catch (Exception ee)
            {
                logger.Error(ee.ToString());
                throw ee;
            }
        }

        /// <summary>
        /// 分析C Label是11或12的 value
        /// </summary>
        /// <param name="ckaLabel">CK对象属性</param>
        /// <param name="p11doi">钥匙上数据对象</param>
        /// <param name="p11ti">钥匙信息</param>
        /// <returns></returns>
        [Obsolete()]
        internal SealValue AnaEncSealStr(String ckaLabel, List<Pkcs11DataObjectInfo> p11doi, Pkcs11TokenInfo p11ti, byte[] content, String waterimg = "0")
        {
            // The key comes from the token serial. The decoded Base64 image text is encrypted as
            // UTF-8 with the same key and prefixed with the serial and '|'. For example, serial
            // "A1" gives "A1|" followed by the ciphertext.
            string key = p11ti.SerialNumber + utckey;
            SealValue json = AnaSealStr(ckaLabel, p11doi, p11ti, content, waterimg);
            var tmpvalue = json.value;
            var enc = PRIDEVIOEncryptString(Encoding.UTF8.GetBytes(tmpvalue), key);
            json.value = p11ti.SerialNumber + "|" + enc;
            return json;
        }
        internal SealValue AnaEncSealStr(String ckaLabel, byte[] content,string keyId, String waterimg = "0")
        {
            // keyId is a raw serial. It is joined with utckey for both the decrypt inside
            // AnaSealStr and the encrypt below, and it also forms the prefix before '|'.
            string key = keyId + utckey;
            SealValue json = AnaSealStr(ckaLabel, content,key, waterimg);
            var tmpvalue = json.value;
            var enc = PRIDEVIOEncryptString(Encoding.UTF8.GetBytes(tmpvalue), key);
            json.value = keyId + "|" + enc;
            return json;
        }

        /// <summary>
        /// 分析label是11或12的印章图片
        /// </summary>
        /// <param name="ckaLabel">ck属性</param>
        /// <param name="p11doi">钥匙的数据对象</param>
        /// <param name="p11ti">钥匙信息</param>
        /// <param name="content">印章内的内容</param>
        /// <param name="waterimg">是否带水印</param>
        /// <returns></returns>
        [Obsolete()]
        internal SealValue AnaSealStr(String ckaLabel, List<Pkcs11DataObjectInfo> p11doi, Pkcs11TokenInfo p11ti, byte[] content, String waterimg = "0")
        {
            SealValue ret = new SealValue();
            // Same decode as the newer AnaSealStr overload, with the key built from
            // p11ti.SerialNumber.
            String retmodel = Encoding.Default.GetString(content);
            string key = p11ti.SerialNumber + utckey;
            var outstem = PRIDEVIODecryptString(retmodel, key);
            // Only the exact label "12" is checked for ink data, so the caller passes a label with
            // NULs already stripped.
            if (ckaLabel.Equals("12"))
            {
                string signtemp = Encoding.Default.GetString(outstem);
                if (signtemp.ToLower().StartsWith("utcink") || signtemp.ToLower().StartsWith("zycink"))
                {
                    PRIDEVIOInk prideVioInk = new PRIDEVIOInk();
                    // When StreamIn rejects the text, retmodel still holds the stored text as
                    // read, not image Base64, and that is what goes on to the processing below.
                    if (prideVioInk.StreamIn(signtemp))
                    {
                        retmodel = Convert.ToBase64String(prideVioInk.draw(100));
                    }
                }
                else
                {
                    retmodel = Convert.ToBase64String(outstem);
                }
            }
            else
            {
                retmodel = Convert.ToBase64String(outstem);
            }

            try
            {
                if (waterimg == "0")
                {
                    retmodel = UTConvert.TransportPic(retmodel);
                }
                else if (waterimg == "1")
                {
                    retmodel = UTConvert.CommonWaterSeal(retmodel);
                }
                ret.value = retmodel;
                ret.id = ckaLabel;
                return ret;
            }
            catch (Exception ee)
            {
                logger.Error(ee.ToString());
                throw ee;
            }
        }

        /// <summary>
        /// 通过数据对象 获取印章相关内容
        /// </summary>
        /// <param name="sealId"></param>
        /// <param name="content"></param>
        /// <param name="anaKey"></param>
        /// <param name="waterimg"></param>
        internal SealValue AnaSealStr(String sealId, byte[] content,string anaKey, String waterimg = "0")
        {
            // Stored content is read as Encoding.Default text and decrypted with anaKey to the raw
            // image bytes. For id "12" the bytes may instead be ink stroke text starting with
            // "utcink" or "zycink" in any case, which PRIDEVIOInk renders through draw(100).
            // waterimg "0" passes the image through TransportPic, "1" through CommonWaterSeal, and
            // any other value leaves the Base64 unchanged.
            SealValue ret = new SealValue();
            String retmodel = Encoding.Default.GetString(content);
            var outstem = PRIDEVIODecryptString(retmodel, anaKey);
            // Exact comparison. Callers strip NULs from the label first, so a "12\0" stored on the
            // key matches.
            if (sealId.Equals("12"))
            {
                string signtemp = Encoding.Default.GetString(outstem);
                // Lower-casing makes the prefix test case-insensitive, so "UTCINK..." also counts
                // as ink.
                if (signtemp.ToLower().StartsWith("utcink") || signtemp.ToLower().StartsWith("zycink"))
                {
                    PRIDEVIOInk prideVioInk = new PRIDEVIOInk();
                    // When StreamIn returns false, retmodel keeps the stored text instead of an
                    // image and is still passed to the processing below.
                    if (prideVioInk.StreamIn(signtemp))
                    {
                        retmodel = Convert.ToBase64String(prideVioInk.draw(100));
                    }
                }
                else
                {
                    // Signature bytes that are not ink data are treated as an image, just like a
                    // seal.
                    retmodel = Convert.ToBase64String(outstem);
                }
            }
            else
            {
                retmodel = Convert.ToBase64String(outstem);
            }

            try
            {
                // Both helpers take the Base64 image and return the string that becomes the value.
                if (waterimg == "0")
                {
                    retmodel = UTConvert.TransportPic(retmodel);
                }
                else if (waterimg == "1")
                {
                    retmodel = UTConvert.CommonWaterSeal(retmodel);
                }
                ret.value = retmodel;
                // id is the label passed in, and callers use it to match names and types from the
                // label "0" list.
                ret.id = sealId;
                return ret;
            }
            catch (Exception ee)
            {
                logger.Error(ee.ToString());
                throw ee;
            }
        }
        /// <summary>
        /// One static logger shared by all instances of the class.
        /// </summary>
        private static Pridevio.Utils.NLog.NLogger logger = Pridevio.Utils.NLog.NLogger.GetInstance();
    }
}
