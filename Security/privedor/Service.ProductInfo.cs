/*
 * These methods edit encrypted records kept as PKCS#11 data objects on a token: they remove a seal
 * entry, set a licence time window, and add, change or remove seal name and ID details. Each
 * public method checks its input and logs in through GetKeyInfoWithOutLogout, which supplies the
 * token's data objects and token info. It then builds a decryption key from the token serial
 * number plus a fixed tag, finds the data object by its label, exports and decrypts it, and writes
 * a rebuilt object back through UTCKey. Results and errors come back as JSON-serialized Return
 * objects. A finally block logs out and disposes the library once the token is opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Text;
using Pridevio.Utils;
using TorbeRio;
using static TorbeRio.UTCENUM;
using Newtonsoft.Json;
using Net.Pkcs11Admin;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;
using Pridevio.Cores;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;
using ObjectAttribute = Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute;

namespace privedor
{
    partial class Service
    {
        /// <summary>
        /// 此接口用于删除密钥指定印章信息
        /// </summary>
        /// <param name="pin">用户pin</param>
        ///  <param name="sealID">印章ID</param>
        public string DelSealParm(string pin, string sealID)
        {

            // rtn is the response every path serializes; error paths replace it with a coded
            // Return built by codeStr(DES(...)).
            TorbeRio.Return rtn = new TorbeRio.Return();
            // tempUTC is used only for HandleException, whose string result is returned directly
            // as the response for any caught exception.
            UTCServices tempUTC = new UTCServices();

            // Name of the JSON property read from each array entry when looking for the requested
            // seal ID.
            string keyname = "sealID";
            // A null or empty pin is rejected before the token is touched, so this path needs no
            // logout or library cleanup.
            if (pin == null || pin.Equals(""))
            {
                rtn = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rtn);//返回错误信息
            }
            // The finally block below runs on every return from this try, including the early
            // error returns, so the slot is always logged out and the library released once the
            // token has been opened.
            try
            {
                //原厂商Slot初始化,并且不退出
                List<object> listObjectInfo = GetKeyInfoWithOutLogout(pin);
                // Element 0 of the returned list holds the token's data objects and element 1 its
                // token info; both casts depend on that layout.
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)listObjectInfo[0];
                if (p11doi==null)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
                Pkcs11TokenInfo tokenserviceNum = (Pkcs11TokenInfo)listObjectInfo[1];
                if (tokenserviceNum==null)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
                // The record key is the token serial number followed by a fixed tag, so stored
                // content is tied to the serial of the token it was read from.
                string doiPin = tokenserviceNum.SerialNumber + UTCKEYTAG.utckey;
                // isCreate marks that a data object with the wanted label was found; if it stays
                // false the method reports E0x03000038 after the loop.
                bool isCreate = false;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (Pkcs11DataObjectInfo obj in p11doi)
                {
                    string label = "";
                    label = obj.CkaLabel;
                    logger.Info("CkaApplication:" + obj.CkaApplication + "，CkaLabel：" + label);
                    // Because && binds tighter than ||, this reads as (isCreate && obj == null) ||
                    // label is "0" with or without a trailing NUL. Every path
                    // inside returns, so only the first object that matches is ever processed.
                    if (isCreate && obj == null || (label != null && ((label.Equals("0\0")) || (label.Equals("0")))))
                    {
                        isCreate = true;
                        try
                        {
                            string strValue = null;
                            byte[] bValue = null;
                            // The exported bytes are read as UTF-8 text holding the encrypted
                            // record, decrypted with doiPin, and the result is decoded again with
                            // the system default encoding.
                            _selectedSlot.ExportDataObject(obj, out strValue, out bValue);
                            string authenStr = System.Text.Encoding.UTF8.GetString(bValue);
                            Byte[] resultAuthenStr = null;
                            resultAuthenStr = UTCEnDe.UTCDecryptString(authenStr, doiPin);
                            authenStr = Encoding.Default.GetString(resultAuthenStr);
                            int count = 0;
                            // The decrypted content must be a JSON array of seal entries; any
                            // other shape makes the parse or cast throw, and the enclosing catch
                            // reports it.
                            JArray convertRst = (JArray)JsonConvert.DeserializeObject(authenStr);

                            // type records the outcome: 1 means the whole data object was deleted,
                            // 2 means one entry was removed and the object must be rewritten, and
                            // 0 means nothing matched.
                            int type = 0;
                            try
                            {
                                foreach (JToken item in ((JToken)convertRst).Children())
                                {
                                    // The match requires the stored sealID to equal the given
                                    // text. Only the first such
                                    // entry is handled. An entry with no sealID key makes
                                    // SelectToken return null and ToString throw, and the catch
                                    // below reports that.
                                    if (item.SelectToken(keyname).ToString().Equals(sealID))
                                    {

                                        // When the matched entry is the only one in the array, the
                                        // data object itself is deleted rather than rewritten with
                                        // an empty array.
                                        if (((JContainer)convertRst).Count == 1)
                                        {
                                            //需要删除的对象
                                            try
                                            {
                                                UTCKey.DeleteObjectFormKey(_selectedSlot, obj);
                                                type = 1;
                                                count++;
                                                // The break here skips the Remove and type 2 steps
                                                // below, so the single-entry case ends with only the
                                                // object deletion.
                                                break;
                                            }
                                            catch (Exception ex)
                                            {
                                                return tempUTC.HandleException(ex, out rtn);
                                            }
                                        }
                                        count++;
                                        // Example: entries [A, B] where B carries the requested
                                        // sealID leave [A], which is serialized back into
                                        // authenStr; the break right after stops the loop from
                                        // going on over the array it has just changed.
                                        convertRst.Remove(item);
                                        authenStr = JsonConvert.SerializeObject(convertRst);
                                        type = 2;
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                return tempUTC.HandleException(ex, out rtn);
                            }
                            // count stays 0 when no entry matches sealID, and this is reported as
                            // E0x03000039 without writing anything to the token.
                            if (count == 0)
                            {
                                rtn = codeStr(DES(CODECLA.E0x03000039));
                                logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                                return JsonConvert.SerializeObject(rtn);
                            }
                            bool flag = false;
                            if (type == 1)
                            {
                                flag = true;
                            }
                            else if (type == 2)
                            {
                                // The replacement attributes are built from the shortened JSON
                                // before the old object is deleted, so a failure while building
                                // them leaves the stored object as it was.
                                List<ObjectAttribute> attributesPrive = DoSealParm(authenStr, doiPin, true);
                                try
                                {
                                    // The old object is removed first, and the new one is then
                                    // created from attributesPrive.
                                    UTCKey.DeleteObjectFormKey(_selectedSlot, obj);
                                }
                                catch (Exception ex)
                                {
                                    return tempUTC.HandleException(ex, out rtn);
                                }
                                flag = UTCKey.CreateObjectToKey(_selectedSlot, attributesPrive);
                            }
                            // Both outcomes carry Code "0": success sets Result to "true" and a
                            // failed create sets Message to "false", so callers must read those
                            // fields rather than Code.
                            if (flag)
                            {
                                rtn.Code = "0";
                                rtn.Result = "true";
                            }
                            else
                            {
                                rtn.Code = "0";
                                rtn.Message = "false";
                            }
                            return JsonConvert.SerializeObject(rtn);//返回操作结果
                        }
                        catch (Exception e)
                        {
                            return tempUTC.HandleException(e, out rtn);
                        }
                    }
                }
                // Reached only when no data object had label "0", because every matching path
                // returns inside the loop.
                if (!isCreate)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000038));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
            }
            catch (Exception e)
            {
                return tempUTC.HandleException(e, out rtn);
            }
            finally
            {
                //每次操作结束都需要退出
                LogOutFromSlot();
                //每次操作结束都需要释放库
                DisposeLibrary();
            }
            return JsonConvert.SerializeObject(rtn);
        }

        /// <summary>
        /// 此接口用于设置密钥的授权时间
        /// </summary>
        /// <param name="pin">用户pin</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns></returns>
        public string SetLisenceTime(string pin, string startTime, string endTime)
        {
            // As in DelSealParm, rtn is the serialized response and tempUTC supplies
            // HandleException for caught errors.
            TorbeRio.Return rtn = new TorbeRio.Return();
            UTCServices tempUTC = new UTCServices();
            // Both times must have at least 10 characters; longer values keep only their first 10.
            int strLength = 10;
            // Any null or empty argument returns E0x03000001 before the token is opened.
            if (string.IsNullOrEmpty(pin) || string.IsNullOrEmpty(startTime) || string.IsNullOrEmpty(endTime))
            {
                rtn = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rtn);//返回错误信息
            }
            // Values shorter than 10 characters are rejected with E0x03000057 before any login.
            if (startTime.Length < strLength || endTime.Length < strLength)
            {
                //时间格式非法
                rtn = TorbeRio.UTCENUM.codeStr(DES(CODECLA.E0x03000057));
                return UTCFn.SerializeToJson(rtn);
            }
            // Example: a 19-character value with a time-of-day part is cut to its first 10
            // characters, so only that prefix is stored.
            if (startTime.Length > strLength)
            {
                startTime = startTime.Substring(0, strLength);
            }
            if (endTime.Length > strLength)
            {
                endTime = endTime.Substring(0, strLength);
            }
            try
            {
                //原厂商Slot初始化,并且不退出
                List<object> listObjectInfo = GetKeyInfoWithOutLogout(pin);
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)listObjectInfo[0];
                if (p11doi == null)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
                Pkcs11TokenInfo tokenserviceNum = (Pkcs11TokenInfo)listObjectInfo[1];
                if (tokenserviceNum == null)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
                // serviceNum is passed to DoAuthStr and is also the first part of the decryption
                // key.
                string serviceNum = tokenserviceNum.SerialNumber;
                string doiPin = serviceNum + UTCKEYTAG.utckey;
                bool isCreate = false;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (Pkcs11DataObjectInfo obj in p11doi)
                {
                    string label = "";
                    label = obj.CkaLabel;
                    logger.Info("CkaApplication:" + obj.CkaApplication + "，CkaLabel：" + label);
                    // This matches the record labelled "10", with or without a trailing NUL, and
                    // also any object whose label is null; the null test comes before the Equals
                    // calls, so those calls never run on a null label.
                    if (isCreate && obj == null || (label == null) || (label.Equals("10\0")) || (label.Equals("10")))
                    {
                        isCreate = true;
                        try
                        {
                            string strValue = null;
                            byte[] bValue = null;
                            _selectedSlot.ExportDataObject(obj, out strValue, out bValue);
                            string authenStr = System.Text.Encoding.UTF8.GetString(bValue);
                            Byte[] resultAuthenStr = null;
                            resultAuthenStr = UTCEnDe.UTCDecryptString(authenStr, doiPin);
                            authenStr = Encoding.Default.GetString(resultAuthenStr);
                            // CR/LF pairs are stripped from the decrypted text before it is handed
                            // to DoAuthStr.
                            authenStr = authenStr.Replace("\r\n", "");

                            // DoAuthStr receives the object, serial, content and key, then pairs
                            // of an enable flag and a value; only the pair carrying startTime and
                            // endTime is enabled. The leading true goes with existing content,
                            // while the no-record branch below passes false.
                            List<ObjectAttribute> attributesPrive = DoAuthStr(obj, serviceNum, authenStr, doiPin, true, 
                                true, startTime, endTime, false, "", false, "", false, "", false, "", false, "");

                            // The bool from CreateObjectToKey selects between Result "true" and
                            // Message "false", both with Code "0".
                            if (UTCKey.CreateObjectToKey(_selectedSlot, attributesPrive))
                            {
                                rtn.Code = "0";
                                rtn.Result = "true";
                            }
                            else
                            {
                                rtn.Code = "0";
                                rtn.Message = "false";
                            }
                            return JsonConvert.SerializeObject(rtn);//返回操作结果
                        }
                        catch (Exception e)
                        {
                            return tempUTC.HandleException(e, out rtn);
                        }
                    }
                }
                // When no record with a matching label exists, a new one is built from scratch: a
                // null object, empty content and a false leading flag, with the same time pair
                // enabled.
                if (!isCreate)
                {

                    List<ObjectAttribute> attributesPrive = DoAuthStr(null, serviceNum, "", doiPin, 
                        false, true, startTime, endTime, false, "", false, "", false, "",
                        false, "", false, "");

                    if (UTCKey.CreateObjectToKey(_selectedSlot, attributesPrive))
                    {
                        rtn.Code = "0";
                        rtn.Result = "true";
                    }
                    else
                    {
                        rtn.Code = "0";
                        rtn.Message = "false";
                    }
                    return JsonConvert.SerializeObject(rtn);//返回操作结果
                }
            }
            catch (Exception e)
            {
                return tempUTC.HandleException(e, out rtn);
            }
            finally
            {
                //每次操作结束都需要退出
                LogOutFromSlot();
                //每次操作结束都需要释放库
                DisposeLibrary();
            }
            return JsonConvert.SerializeObject(rtn);
        }

        /// <summary>
        /// 删除与指定印章关联的信息
        /// </summary>
        /// <param name="pin">用户pin</param>
        ///  <param name="proID">RSA加密的密文</param>
        public string DelProInfo(string pin,string proID)
        {
            // sealName and sealID come from the decrypted proID and stay empty when proID is an
            // empty string.
            string sealName = "";
            string sealID = "";
            TorbeRio.Return rtn = new TorbeRio.Return();
            UTCServices tempUTC = new UTCServices();

            // A null proID is rejected here, but an empty one is accepted and leads to empty name
            // and ID values.
            if (pin == null || pin.Equals("") || proID == null)
            {
                rtn = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rtn);//返回错误信息
            }
            try
            {
                if (!proID.Equals("") && proID != null)
                {
                    logger.Error(proID);
                    // proID is RSA-decrypted into text of the form name|id; any exception during
                    // decryption or splitting is caught below and reported as E0x03000023.
                    string realResult = Pridevio.Utils.EnDeUtil.RsaDecrypt(proID, false);
                    logger.Info("解密后的proID" + realResult);

                    // Decrypted text without a '|' is rejected with E0x03000030 before the token
                    // is opened.
                    if (!realResult.Contains("|"))
                    {
                        rtn = codeStr(DES(CODECLA.E0x03000030));
                        return JsonConvert.SerializeObject(rtn);//返回错误信息
                    }

                    // Example: decrypted "S1|42" gives sealName "S1" and sealID "42"; anything
                    // after a second '|' is dropped.
                    sealName = realResult.Split('|')[0];
                    sealID = realResult.Split('|')[1];
                }
                else
                {
                    sealName = "";
                    sealID = "";
                }
            }
            catch (Exception e)
            {
                rtn = codeStr(DES(CODECLA.E0x03000023));
                logger.Error(e.ToString());
                return JsonConvert.SerializeObject(rtn);
            }
            // The token part starts only after proID has been parsed, so parse errors never open a
            // slot.
            try
            {
                //原厂商Slot初始化,并且不退出
                List<object> listObjectInfo = GetKeyInfoWithOutLogout(pin);
                // Same list layout as in the other methods: the data objects come first and the
                // token info second.
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)listObjectInfo[0];
                if (p11doi == null)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
                Pkcs11TokenInfo tokenserviceNum = (Pkcs11TokenInfo)listObjectInfo[1];
                if (tokenserviceNum == null)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
                string serviceNum = tokenserviceNum.SerialNumber;
                string doiPin = serviceNum + UTCKEYTAG.utckey;
                bool isCreate = false;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (Pkcs11DataObjectInfo obj in p11doi)
                {
                    string label = "";
                    label = obj.CkaLabel;
                    logger.Info("CkaApplication:" + obj.CkaApplication + "，CkaLabel：" + label);
                    // Same label rule as SetLisenceTime: the record labelled "10", or any object
                    // with a null label.
                    if (isCreate && obj == null || (label == null) || (label.Equals("10\0")) || (label.Equals("10")))
                    {
                        isCreate = true;
                        try
                        {
                            string strValue = null;
                            byte[] bValue = null;
                            _selectedSlot.ExportDataObject(obj, out strValue, out bValue);
                            string authenStr = System.Text.Encoding.UTF8.GetString(bValue);
                            Byte[] resultAuthenStr = null;
                            resultAuthenStr = UTCEnDe.UTCDecryptString(authenStr, doiPin);
                            authenStr = Encoding.Default.GetString(resultAuthenStr);
                            // CR/LF is stripped, and the DoAuthStr call below enables the third
                            // flag/value pair with sealName and the sixth with sealID. AddProInfo
                            // and SetProInfo use other pairs for these values.
                            authenStr = authenStr.Replace("\r\n", "");

                            //创建新的obj
                            List<ObjectAttribute> attributesPrive = DoAuthStr(obj, serviceNum, authenStr, doiPin, true, false, "", "",
                                true, sealName, false, "", false, "", true, sealID, false, "");
                            // The create result is mapped to the same Code "0" with Result or
                            // Message pair used by the other methods.
                            if (UTCKey.CreateObjectToKey(_selectedSlot, attributesPrive))
                            {
                                rtn.Code = "0";
                                rtn.Result = "true";
                            }
                            else
                            {
                                rtn.Code = "0";
                                rtn.Message = "false";
                            }
                            return JsonConvert.SerializeObject(rtn);//返回操作结果
                        }
                        catch (Exception e)
                        {
                            return tempUTC.HandleException(e, out rtn);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return tempUTC.HandleException(e, out rtn);
            }
            finally
            {
                //每次操作结束都需要退出
                LogOutFromSlot();
                //每次操作结束都需要释放库
                DisposeLibrary();
            }
            // DelProInfo has no branch for a missing record, so when no object matches, nothing is
            // written and rtn is returned as first constructed.
            return JsonConvert.SerializeObject(rtn);
        }


        /// <summary>
        /// 添加哈希算法关联到指定的印章
        /// </summary>
        /// <param name="pin">用户pin</param>
        ///  <param name="proID">RSA加密的密文</param>
        public string AddProInfo(string pin, string proID)
        {
            // sealName and sealID are filled from the decrypted proID, using the same name|id
            // format as DelProInfo.
            string sealName = "";
            string sealID = "";
            TorbeRio.Return rtn = new TorbeRio.Return();
            UTCServices tempUTC = new UTCServices();

            // As in DelProInfo, a null proID is rejected while an empty one passes with empty name
            // and ID.
            if (pin == null || pin.Equals("") || proID == null)
            {
                rtn = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rtn);//返回错误信息
            }
            try
            {
                if (!proID.Equals("") && proID != null)
                {
                    logger.Error(proID);
                    // A failed decryption is caught below and reported as E0x03000023; missing '|'
                    // gives E0x03000030.
                    string realResult = Pridevio.Utils.EnDeUtil.RsaDecrypt(proID, false);
                    logger.Info("解密后的proID" + realResult);

                    if (!realResult.Contains("|"))
                    {
                        rtn = codeStr(DES(CODECLA.E0x03000030));
                        return JsonConvert.SerializeObject(rtn);//返回错误信息
                    }

                    // The first piece becomes sealName and the second sealID; any extra '|' pieces
                    // are ignored.
                    sealName = realResult.Split('|')[0];
                    sealID = realResult.Split('|')[1];
                }
                else
                {
                    sealName = "";
                    sealID = "";
                }
            }
            catch (Exception e)
            {
                rtn = codeStr(DES(CODECLA.E0x03000023));
                logger.Error(e.ToString());
                return JsonConvert.SerializeObject(rtn);
            }
            try
            {
                //原厂商Slot初始化,并且不退出
                List<object> listObjectInfo = GetKeyInfoWithOutLogout(pin);
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)listObjectInfo[0];
                if (p11doi == null)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
                Pkcs11TokenInfo tokenserviceNum = (Pkcs11TokenInfo)listObjectInfo[1];
                if (tokenserviceNum == null)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
                string serviceNum = tokenserviceNum.SerialNumber;
                string doiPin = serviceNum + UTCKEYTAG.utckey;
                bool isCreate = false;
                // Each data object's application and label are logged before the label rule is
                // applied.
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (Pkcs11DataObjectInfo obj in p11doi)
                {
                    string label = "";
                    label = obj.CkaLabel;
                    logger.Info("CkaApplication:" + obj.CkaApplication + "，CkaLabel：" + label);
                    // The record labelled "10", or any object with a null label, is the one
                    // extended.
                    if (isCreate && obj == null || (label == null) || (label.Equals("10\0")) || (label.Equals("10")))
                    {
                        isCreate = true;
                        try
                        {
                            string strValue = null;
                            byte[] bValue = null;
                            _selectedSlot.ExportDataObject(obj, out strValue, out bValue);
                            string authenStr = System.Text.Encoding.UTF8.GetString(bValue);
                            Byte[] resultAuthenStr = null;
                            resultAuthenStr = UTCEnDe.UTCDecryptString(authenStr, doiPin);
                            authenStr = Encoding.Default.GetString(resultAuthenStr);
                            // CR/LF is stripped, and the call below enables the fourth flag/value
                            // pair with sealName and the seventh with sealID.
                            authenStr = authenStr.Replace("\r\n", "");

                            //创建新的obj
                            List<ObjectAttribute> attributesPrive = DoAuthStr(obj, serviceNum, authenStr, doiPin, true, false, "", "",
                                false, "", true, sealName, false, "", false, "", true, sealID);
                            if (UTCKey.CreateObjectToKey(_selectedSlot, attributesPrive))
                            {
                                rtn.Code = "0";
                                rtn.Result = "true";
                            }
                            else
                            {
                                rtn.Code = "0";
                                rtn.Message = "false";
                            }
                            return JsonConvert.SerializeObject(rtn);//返回操作结果
                        }
                        catch (Exception e)
                        {
                            return tempUTC.HandleException(e, out rtn);
                        }
                    }
                }
                // With no matching record, a new one is created from null and empty content with
                // the same name and ID pairs enabled, so adding works on a token that has no
                // record yet.
                if (!isCreate)
                {

                    // The leading false, unlike true in the loop, goes with the missing existing
                    // content.
                    List<ObjectAttribute> attributesPrive = DoAuthStr(null, serviceNum, "", doiPin, false, false, "", "",
                        false, "", true, sealName, false, "", false, "", true, sealID);
                    if (UTCKey.CreateObjectToKey(_selectedSlot, attributesPrive))
                    {
                        rtn.Code = "0";
                        rtn.Result = "true";
                    }
                    else
                    {
                        rtn.Code = "0";
                        rtn.Message = "false";
                    }
                    return JsonConvert.SerializeObject(rtn);//返回操作结果
                }
            }
            catch (Exception e)
            {
                return tempUTC.HandleException(e, out rtn);
            }
            finally
            {
                //每次操作结束都需要退出
                LogOutFromSlot();
                //每次操作结束都需要释放库
                DisposeLibrary();
            }
            return JsonConvert.SerializeObject(rtn);
        }


        /// <summary>
        /// 修改印章信息
        /// </summary>
        /// <param name="pin">用户pin</param>
        ///  <param name="proID">RSA加密的密文</param>
        public string SetProInfo(string pin, string proID)
        {

            // tempUTC handles caught exceptions, and rtn holds the response to serialize.
            UTCServices tempUTC = new UTCServices();
            string sealName = string.Empty;
            string sealID = string.Empty;
            TorbeRio.Return rtn = new TorbeRio.Return();

            // A null proID is rejected, while an empty one yields empty name and ID values.
            if (pin == null || pin.Equals("") || proID == null)
            {
                rtn = codeStr(DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(rtn);//返回错误信息
            }
            try
            {
                if (!proID.Equals("") && proID!=null)
                {
                    logger.Error(proID);
                    // proID is decrypted into name|id text; an exception here returns E0x03000023,
                    // and text without '|' returns E0x03000030.
                    string realResult = Pridevio.Utils.EnDeUtil.RsaDecrypt(proID, false);
                    logger.Info("解密后的proID" + realResult);

                    if (!realResult.Contains("|"))
                    {
                        rtn = codeStr(DES(CODECLA.E0x03000030));
                        return JsonConvert.SerializeObject(rtn);//返回错误信息
                    }

                    // Example: "S1|42" gives sealName "S1" and sealID "42".
                    sealName = realResult.Split('|')[0];
                    sealID = realResult.Split('|')[1];
                }
                else
                {
                    sealName = "";
                    sealID = "";
                }
            }
            catch (Exception e)
            {
                rtn = codeStr(DES(CODECLA.E0x03000023));
                logger.Error(e.ToString());
                return JsonConvert.SerializeObject(rtn);
            }

            try
            {
                //原厂商Slot初始化,并且不退出
                List<object> listObjectInfo = GetKeyInfoWithOutLogout(pin);
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)listObjectInfo[0];
                if (p11doi == null)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
                Pkcs11TokenInfo tokenserviceNum = (Pkcs11TokenInfo)listObjectInfo[1];
                if (tokenserviceNum == null)
                {
                    rtn = codeStr(DES(CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(rtn));//返回错误信息
                    return JsonConvert.SerializeObject(rtn);
                }
                string serviceNum = tokenserviceNum.SerialNumber;
                // The key is the serial plus the fixed tag, matching the key used when records
                // were written by the other methods.
                string doiPin = serviceNum + UTCKEYTAG.utckey;
                bool isCreate = false;
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (Pkcs11DataObjectInfo obj in p11doi)
                {
                    string label = "";
                    label = obj.CkaLabel;
                    logger.Info("CkaApplication:" + obj.CkaApplication + "，CkaLabel：" + label);
                    // The record labelled "10", or any object with a null label, is the one
                    // changed.
                    if (isCreate && obj == null || (label == null) || (label.Equals("10\0")) || (label.Equals("10")))
                    {
                        isCreate = true;
                        try
                        {
                            string strValue = null;
                            byte[] bValue = null;
                            _selectedSlot.ExportDataObject(obj, out strValue, out bValue);
                            string authenStr = System.Text.Encoding.UTF8.GetString(bValue);
                            Byte[] resultAuthenStr = null;
                            resultAuthenStr = UTCEnDe.UTCDecryptString(authenStr, doiPin);
                            authenStr = Encoding.Default.GetString(resultAuthenStr);
                            // CR/LF is stripped, and the call below enables the fifth flag/value
                            // pair with sealName and the seventh with sealID. The ID pair is
                            // shared with AddProInfo, but the name pair differs.
                            authenStr = authenStr.Replace("\r\n", "");

                            //创建新的obj
                            List<ObjectAttribute> attributesPrive = DoAuthStr(obj, serviceNum, authenStr, doiPin, true, false, "", "",
                                false, "", false, "", true, sealName, false, "", true, sealID);
                            if (UTCKey.CreateObjectToKey(_selectedSlot, attributesPrive))
                            {
                                rtn.Code = "0";
                                rtn.Result = "true";
                            }
                            else
                            {
                                rtn.Code = "0";
                                rtn.Message = "false";
                            }
                            return JsonConvert.SerializeObject(rtn);//返回操作结果
                        }
                        catch (Exception e)
                        {
                            return tempUTC.HandleException(e, out rtn);
                        }
                    }
                }
                // When no record exists, one is created from empty content with the same name and
                // ID pairs enabled.
                if (!isCreate)
                {

                    List<ObjectAttribute> attributesPrive = DoAuthStr(null, serviceNum, "", doiPin, false, false, "", "",
                        false, "", false, "", true, sealName, false, "", true, sealID);
                    if (UTCKey.CreateObjectToKey(_selectedSlot, attributesPrive))
                    {
                        rtn.Code = "0";
                        rtn.Result = "true";
                    }
                    else
                    {
                        rtn.Code = "0";
                        rtn.Message = "false";
                    }
                    return JsonConvert.SerializeObject(rtn);//返回操作结果
                }
            }
            catch (Exception e)
            {
                // Errors from login, export, decryption or writing reach this catch, and the
                // finally block still logs out and disposes the library.
                return tempUTC.HandleException(e, out rtn);
            }
            finally
            {
                //每次操作结束都需要退出
                LogOutFromSlot();
                //每次操作结束都需要释放库
                DisposeLibrary();
            }
            return JsonConvert.SerializeObject(rtn);
        }
    }
}
