/*
 * Manages PKCS#11 data objects on a USB key through the shared _selectedSlot field. It builds and
 * encrypts the authorization record stored under label "10" and can delete that record. It writes
 * encrypted seal images under a label the caller chooses, and it resets the user PIN after an SO
 * login. The seal and delete entry points open a logged-in session with GetKeyInfoWithOutLogout,
 * and ResetPwd opens one with GetSlotWithoutLogin. Each of these works on the slot and then calls
 * LogOutFromSlot and DisposeLibrary in a finally block, and returns a serialized TorbeRio.Return
 * whose Code is "0" on success. DoAuthStr instead returns an attribute list and leaves creating
 * the object to its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

using Pridevio.Utils.NLog;
using Net.Pkcs11Admin.Configuration;
using System.Collections;

using Pridevio.Utils;
using Pridevio.Cores;
using Net.Pkcs11Admin;
using Pridevio.Entities;
using Newtonsoft.Json.Linq;
using TorbeRio;
using Newtonsoft.Json;
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCAuth = Pridevio.Cores.PRIDEVIOAuth;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;
using ObjectAttribute = Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute;


namespace privedor
{
    partial class Service
    {
        /// <summary>
        /// Rebuilds the authorization record as lines separated by "--END--" lines and encrypts it
        /// with KidAndUTCkey. It then wraps the ciphertext in attributes for a data object labelled
        /// "10" with application "UTCAuth". The caller must create that object. When a record
        /// already exists, the old object pdi is deleted here before the list is returned.
        /// </summary>
        [Obsolete("AuthStr改变了")]
        public List<ObjectAttribute> DoAuthStr(Pkcs11DataObjectInfo pdi, string keyID, string authStr, string KidAndUTCkey,
            bool isNotEmptyAuth,
            bool addTime, string startTime, string endTime,
            bool needDel, string delProID,
            bool needAdd, string addProID,
            bool needReset, string reSetProID,
            bool needDelNew, string delNewProID,
            bool needRetNew, string retNewProID
            )
        {
            // Holds the fields of the existing record, split on "--END--". It stays null on the
            // empty-record path, which uses only the str* defaults below.
            string[] authstrLoaded = null;

            StringBuilder sbAuthstrAttached = new StringBuilder();
            string strEn = "";
            // These defaults fill a record for a key that has none yet: tag "1", type "ALL", count
            // fields "0", and empty times and IDs unless the flags below supply them.
            string strAuthTag = "1";
            string strAuthType = "ALL";
            string strstartTime = "";
            string strendTime = "";
            string strAuthtimes = "0";
            string strAuthProID = "";
            string strAuthNewProId = "";
            string strAuthOverTimes = "0";
            string strAuthReserved1 = string.Empty;
            if (isNotEmptyAuth)
            {
                // The positions used below are [3], [4] start time, [5] end time, [6], [7] the
                // "|"-separated operation IDs, [8] and [10].
                authstrLoaded = StringOperator.split(authStr, "--END--", true);//源有授权字符串
                // A record of 9, 11 or 12 fields is accepted. Any other count throws and asks for
                // the old authorization to be deleted first.
                if (authstrLoaded.Length != 11 && authstrLoaded.Length != 9 && authstrLoaded.Length != 12)//长度不对。旧版本认为是9; 新版本是11;
                {
                    throw new Exception("请先删除原来的授权，并重新授权");
                }
                // New start and end times overwrite fields 4 and 5 in place. All other fields are
                // kept as loaded.
                if (addTime)
                {
                    authstrLoaded[4] = startTime; //更改时间
                    authstrLoaded[5] = endTime;
                }
                #region 撤销
                // Removes every entry of field 7 that equals one of the IDs in delProID. For
                // example, "A|B|C" with delProID "B" becomes "A|C". The step is skipped when field
                // 7 is empty.
                if (needDel)
                {
                    if (authstrLoaded[7] != null && !authstrLoaded[7].Equals(""))
                    {
                        string[] arrdelPro = authstrLoaded[7].Split(new char[] { '|' });
                        string[] delPro = delProID.Split(new char[] { '|' });
                        ArrayList newAL = new ArrayList();
                        for (int i = 0; i < arrdelPro.Length; i++)
                        {
                            Boolean isNotDel = false;
                            for (int j = 0; j < delPro.Length; j++)
                            {
                                // Whole entries are compared, so deleting "A" from "A|AB" leaves
                                // "AB" untouched.
                                if (arrdelPro[i].Equals(delPro[j]))
                                {
                                    isNotDel = true;
                                    break;
                                }
                            }
                            if (!isNotDel)
                            {
                                newAL.Add(arrdelPro[i]);
                            }
                        }
                        // The surviving entries are joined back with "|" in their original order.
                        authstrLoaded[7] = string.Join("|", (string[])newAL.ToArray(typeof(string)));
                    }

                }
                #endregion


                #region 添加

                if (needAdd)
                {
                    if (!addProID.Equals(""))
                    {
                        // When field 7 was empty this yields a leading "|", for example "|C". The
                        // trimming further down removes it.
                        authstrLoaded[7] += "|" + addProID;
                    }
                    try
                    {
                        // Duplicates are removed only when a separator is present, keeping first
                        // occurrences. For example, "A|B|A" becomes "A|B" and "|C" becomes "C".
                        if (authstrLoaded[7].Contains("|"))
                        {
                            string[] oldProArr = authstrLoaded[7].Split(new char[] { '|' });
                            List<string> li = new List<string>();
                            foreach (var item in oldProArr)
                            {
                                if (!li.Contains(item))
                                {
                                    li.Add(item);
                                }
                            }
                            string newpro = "";
                            if (li.Count > 1)
                            {
                                foreach (var item in li)
                                {
                                    newpro += item + "|";
                                }
                            }
                            if (newpro.EndsWith("|"))
                            {
                                newpro = newpro.Substring(0, newpro.Length - 1);
                            }
                            if (newpro.StartsWith("|"))
                            {
                                newpro = newpro.Substring(1, newpro.Length - 1);
                            }
                            authstrLoaded[7] = newpro;
                        }

                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                #endregion

                #region 重新授权
                // The reset replaces the whole ID list after deletion and addition have run, so
                // those two steps have no lasting effect when needReset is set.
                if (needReset)
                {
                    authstrLoaded[7] = reSetProID;
                }
                #endregion


                #region//加密后的Value
                // The rebuilt record begins with a fixed header line, then the key ID, then field
                // 2 written as 1. Fields 3 to 8 are copied from the loaded record or from the
                // edits above.
                sbAuthstrAttached.Append("优泰电子签章系统 - Aldevik - 2004\r\n");//0
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(keyID + "\r\n");//授权码
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append((int)1 + "\r\n");//ID
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(authstrLoaded[3] + "\r\n"); //dlmc
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(authstrLoaded[4] + "\r\n");//STARTTEIM
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(authstrLoaded[5] + "\r\n");//endtime



                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(authstrLoaded[6] + "\r\n");//Authtimes
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(authstrLoaded[7] + "\r\n");//AuthProId
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(authstrLoaded[8] + "\r\n");//已授权次数
                sbAuthstrAttached.Append("--END--\r\n");
                try
                {
                    // Field 9 is always written as 0, whatever the loaded record held there.
                    sbAuthstrAttached.Append((int)0 + "\r\n");//AUthOveTimes                
                }
                catch (Exception e)
                {
                    sbAuthstrAttached.Append((int)0 + "\r\n");
                    logger.Error("没有第【9】个元素,新加了一个：" + e.ToString());
                }
                sbAuthstrAttached.Append("--END--\r\n");

                #region //保留字段 是重新授权ID

                // Reset combined with clearing the new-authorization ID is refused before field 10
                // is written. The non-short-circuit & on two bools gives the same result as &&.
                if (needReset & needDelNew)
                {
                    throw new Exception("cannot reset new pro when del new pro");
                }
                // Choosing field 10: needRetNew writes retNewProID, and needDelNew writes an empty
                // field. With neither flag, the loaded field 10 is copied. With both, two fields
                // are appended.
                if (needRetNew)//重置新授权ID
                {
                    sbAuthstrAttached.Append(retNewProID + "\r\n");
                    sbAuthstrAttached.Append("--END--\r\n");
                }
                if (needDelNew)//撤销新授权重置
                {
                    sbAuthstrAttached.Append("" + "\r\n");
                    sbAuthstrAttached.Append("--END--\r\n");
                }
                if (!needRetNew && !needDelNew)
                {
                    sbAuthstrAttached.Append(authstrLoaded[10] + "\r\n");//保留10位原值
                    sbAuthstrAttached.Append("--END--\r\n");
                }
                #endregion

                #endregion
                // The record text is turned into bytes with Encoding.Default, the machine's ANSI
                // code page, before encryption. Its non-ASCII header and fields therefore depend
                // on that code page.
                strEn = UTCEnDe.UTCEncryptString(Encoding.Default.GetBytes(sbAuthstrAttached.ToString()), KidAndUTCkey);
                // The old record object is removed here, before the attribute list is returned. If
                // the caller then fails to create the new object, the key is left without any
                // authorization record.
                Pridevio.Cores.UTCKey.DeleteObjectFormKey(_selectedSlot, pdi);
            }
            else if (!isNotEmptyAuth)//如果是没授权阶段的操作
            {
                // With no record on the key, only the parameters picked by the flags are written.
                // Every other field keeps its default.
                if (addTime)
                {
                    strstartTime = startTime;
                    strendTime = endTime;
                }
                if (needAdd)
                {
                    if (!addProID.Equals(""))
                    {
                        strAuthProID = addProID;
                    }
                }
                // Reset is applied after add, so reSetProID wins when both flags are set.
                if (needReset)
                {
                    strAuthProID = reSetProID;
                }
                if (needRetNew)
                {
                    strAuthNewProId = retNewProID;
                }
                // Eleven fields are written here, so a record created on this path passes the 9,
                // 11 or 12 field check on a later call.
                sbAuthstrAttached.Append("优泰电子签章系统 - Aldevik - 2004\r\n");//0
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(keyID + "\r\n");//授权码
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(strAuthTag + "\r\n");//ID
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(strAuthType + "\r\n");//授权类型 ALL
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(strstartTime + "\r\n");//授权开始时间 00-00-0000
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(strendTime + "\r\n");//授权结束时间 00-00-0000
                sbAuthstrAttached.Append("--END--\r\n");


                sbAuthstrAttached.Append(strAuthtimes + "\r\n");//可授权次数 0
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(strAuthProID + "\r\n");//授权操作ID
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(strAuthReserved1 + "\r\n");//已授权次数   null
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(strAuthOverTimes + "\r\n");//可用次数   0
                sbAuthstrAttached.Append("--END--\r\n");
                sbAuthstrAttached.Append(strAuthNewProId + "\r\n");//重授权ID
                sbAuthstrAttached.Append("--END--\r\n");
                strEn = UTCEnDe.UTCEncryptString(Encoding.Default.GetBytes(sbAuthstrAttached.ToString()), KidAndUTCkey);
            }

            List<ObjectAttribute> attributeList = new List<ObjectAttribute>();
            ClassAttributesDefinition dataObjectAttributes = Pkcs11Admin.Instance.Config.DataObjectAttributes;
            string attributeTypeString = null;
            string attributeValueString = null;
            //加密后
            object[] obj = new object[] { "CKO_DATA", "True", true, "False", "10", "UTCAuth", "", strEn };
            int i00 = 0;
            // CKA_APPLICATION gets the UTF-8 bytes of "UTCAuth". The label and value below use
            // Encoding.Default instead.
            byte[] labelStr = Encoding.UTF8.GetBytes("UTCAuth".ToString());//UTCAuth
            foreach (ClassAttribute dataObjectAttribute in dataObjectAttributes.CommonAttributes)
            {
                // Each attribute starts from the configured default and is then replaced for the
                // types named below.
                ObjectAttribute attribute = StringUtils.GetDefaultAttribute(dataObjectAttribute.Value, dataObjectAttribute.CreateDefaultValue);
                StringUtils.GetAttributeNameAndValue(attribute, out attributeTypeString, out attributeValueString);
                // labelValue holds the bytes of the obj entry at the same position. CKA_LABEL and
                // CKA_VALUE both take it, so they receive "10" and the ciphertext only when the
                // configuration places them at positions 4 and 7.
                byte[] labelValue = Encoding.Default.GetBytes(obj[i00].ToString());
                // By PKCS#11 rules, CKA_TOKEN true keeps the object on the key after the session
                // ends. CKA_PRIVATE true hides it until the user logs in, and CKA_MODIFIABLE false
                // makes it read-only.
                if ("CKA_TOKEN".Equals(attributeTypeString))//持久
                {
                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, true);
                }
                if ("CKA_PRIVATE".Equals(attributeTypeString))//私有
                {
                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, true);
                }
                if ("CKA_MODIFIABLE".Equals(attributeTypeString))//修改
                {
                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, false);
                }
                if ("CKA_LABEL".Equals(attributeTypeString))
                {
                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, labelValue);
                }
                if ("CKA_VALUE".Equals(attributeTypeString))//签章数据值
                {
                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, labelValue);
                }
                if ("CKA_APPLICATION".Equals(attributeTypeString))//存钥匙的注释
                {
                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, labelStr);
                }
                // obj[2] is the bool true, not a string, so this comparison never drops that
                // position.
                if (!"".Equals(obj[i00]))
                {
                    attributeList.Add(attribute);
                }
                i00 = i00 + 1;
            }
            #region 转换DATA中的内容
            // The list is created above and never reassigned, so this branch always returns it.
            if (attributeList != null)
            {
                return attributeList;
            }
            return null;
            #endregion
        }

        /// <summary>
        /// 删除电子钥匙中的授权数据对象（标签为10）。
        /// </summary>
        public string DelAuthInfo(string pin)
        {
            // Finds the object labelled "10" and deletes it, returning JSON with Code "0" on
            // success or an error code.
            UTCServices u = new UTCServices();
            CKR ret = (CKR)CKR.CKR_OK;//创建成功            
            TorbeRio.Return result = new TorbeRio.Return();
            // A null or empty PIN is rejected before any library is loaded.
            if (pin == null || pin.Equals(""))
            {
                result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(result);
            }
            try
            {
                // Element 0 of the returned list is taken as the key's data objects. The session
                // stays logged in so the deletion below can run, and the finally block closes it.
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)GetKeyInfoWithOutLogout(pin)[0];
                if (p11doi == null)
                {
                    result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(result));
                    return JsonConvert.SerializeObject(result);
                }
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (var item in p11doi)
                {
                    string lable = "";
                    lable = item.CkaLabel;
                    logger.Info("CkaApplication:" + item.CkaApplication + "，CkaLabel：" + lable);
                    // Labels may carry a trailing NUL, so "10" and "10\0" both match. An object
                    // with a null label is also deleted.
                    if (item == null || lable == null || lable.Equals("10\0") || lable.Equals("10"))
                    {
                        // Only the first matching object is deleted, because the method returns
                        // from inside the loop right after the attempt.
                        ret = UTCKey.DeleteObjectFormKey(_selectedSlot, item);
                        #region 无情删除
                        try
                        {
                            if (ret.Equals((CKR)CKR.CKR_OK))
                            {
                                result.Code = "0";
                                result.Result = "success";
                            }
                            else
                            {
                                // A return code other than CKR_OK is reported as E0x03000014 and
                                // logged with the raw CKR value.
                                result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000014));
                                logger.Error(ret.ToString() + "删除签章数据失败");
                            }
                            return JsonConvert.SerializeObject(result);

                        }
                        catch (Exception e)
                        {
                            return u.HandleException(e, out result);
                        }
                        #endregion
                    }
                }
            }
            catch (Exception e)
            {
                return u.HandleException(e, out result);
            }
            finally
            {
                // This runs on every return path, including the early returns inside the loop.
                LogOutFromSlot();
                DisposeLibrary();
            }
            // Reached when no object matched. The result is then a fresh Return with nothing set.
            return JsonConvert.SerializeObject(result);
        }


        /// <param name="pin">用户PIN码</param>
        /// <param name="num">印章编号</param>
        /// <param name="data">印章数据</param>
        public string SetSealInfo(string pin, string num, string data, string sealName, string sealType)
        {
            TorbeRio.Return result = new TorbeRio.Return();
            UTCServices u = new UTCServices();
            // PIN, seal number, data and type must all be non-empty. sealName is not checked.
            if (pin == null || pin.Equals("") || num == null || num.Equals("") || data == null || data.Equals("") || sealType == null || sealType.Equals(""))
            {
                result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(result);
            }
            try
            {
                // lo[0] holds the data objects and lo[1] the token information. The session is
                // left logged in for the writes below.
                List<object> lo = GetKeyInfoWithOutLogout(pin);
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)lo[0];
                if (p11doi == null)
                {
                    result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(result));
                    return JsonConvert.SerializeObject(result);
                }
                Pkcs11TokenInfo p11ti = (Pkcs11TokenInfo)lo[1];
                if (p11ti == null)
                {
                    result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(result));
                    return JsonConvert.SerializeObject(result);
                }
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                // Every object whose label equals num, with or without a trailing NUL, is deleted,
                // so the new seal replaces any earlier ones under that number.
                foreach (var item in p11doi)
                {
                    string lable = "";
                    lable = item.CkaLabel;
                    logger.Info("CkaApplication:" + item.CkaApplication + "，CkaLabel：" + lable);
                    if (item != null && lable != null)
                    {
                        if (lable.Equals(num) || lable.Equals(num + "\0"))
                        {
                            Pridevio.Cores.UTCKey.DeleteObjectFormKey(_selectedSlot, item);
                        }
                    }
                }
                // Token information is read again after the deletions, so FreePrivateMemory
                // includes the space they freed.
                p11ti = _selectedSlot.ReadTokenInfo();
                if (p11ti != null)
                {
                    // The encryption key is the key's serial number followed by UTCKEYTAG.utckey.
                    // Ciphertext written here can only be decrypted with that same serial number.
                    string obj = p11ti.SerialNumber + UTCKEYTAG.utckey;
                    // Form and URL decoding turn "+" into a space, and "@" is mapped as well. For
                    // example, "ab c=" becomes "ab+c=" before decoding. Invalid Base64 makes
                    // FromBase64String throw, which the outer catch turns into an error result.
                    data = data.Replace("@", "+");
                    data = data.Replace(" ", "+");



                    string UTCAesEncryString = UTCEnDe.UTCEncryptString(Convert.FromBase64String(data), obj);
                    // The stored size is measured as the Encoding.Default byte count of the
                    // ciphertext string.
                    byte[] UTCAesEncryUTF8 = Encoding.Default.GetBytes(UTCAesEncryString);
                    ulong fpm = p11ti.FreePrivateMemory;
                    // Free memory must be strictly larger than the value. For example, 4096 free
                    // bytes refuse a 4096-byte value.
                    if ((Convert.ToInt64(fpm) > Convert.ToInt64(UTCAesEncryUTF8.Length)))
                    {
                        try
                        {
                            List<ObjectAttribute> attributeList = new List<ObjectAttribute>();
                            ClassAttributesDefinition dataObjectAttributes = Pkcs11Admin.Instance.Config.DataObjectAttributes;
                            string attributeTypeString = null;
                            string attributeValueString = null;

                            // Positional values as in DoAuthStr: the label is num and the
                            // application is "utc". The encrypted string sits at position 7.
                            object[] obj1 = new object[] { "CKO_DATA", "True", true, "False", num, "utc", "", UTCAesEncryString };
                            int i00 = 0;
                            foreach (ClassAttribute dataObjectAttribute in dataObjectAttributes.CommonAttributes)
                            {
                                ObjectAttribute attribute = StringUtils.GetDefaultAttribute(dataObjectAttribute.Value, dataObjectAttribute.CreateDefaultValue);
                                StringUtils.GetAttributeNameAndValue(attribute, out attributeTypeString, out attributeValueString);

                                byte[] labelValue = Encoding.Default.GetBytes(obj1[i00].ToString());
                                if ("CKA_TOKEN".Equals(attributeTypeString))//持久
                                {
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, true);
                                }
                                if ("CKA_PRIVATE".Equals(attributeTypeString))//私有
                                {
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, true);
                                }
                                if ("CKA_MODIFIABLE".Equals(attributeTypeString))//修改
                                {
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, false);
                                }
                                if ("CKA_LABEL".Equals(attributeTypeString))
                                {
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, labelValue);
                                }
                                if ("CKA_VALUE".Equals(attributeTypeString))//签章数据值
                                {
                                    // The value is stored through the factory's string overload.
                                    // The overload with the extra proID parameter stores
                                    // Encoding.Default bytes instead.
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, UTCAesEncryString);
                                }
                                if ("CKA_APPLICATION".Equals(attributeTypeString))//存钥匙的注释
                                {
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, "utc");
                                }
                                if (!"".Equals(obj1[i00]))
                                {
                                    attributeList.Add(attribute);
                                }
                                i00 = i00 + 1;
                            }
                            #region 转换DATA中的内容
                            // Creation is attempted once. Its outcome is only reported after the
                            // seal index has been updated.
                            bool isCreate = UTCKey.CreateObjectToKey(_selectedSlot, attributeList);
                            #endregion
                            #region 写印章数量
                            string str = string.Empty;
                            try
                            {
                                // Records the seal number, type and name in the seal index while
                                // the session is still logged in. A non-"0" Code returns that JSON
                                // unchanged, and the data object just created stays on the key.
                                str = AddSealParmWithOutLogOut(pin, num, sealType, sealName, string.Empty);
                                JObject jo = (JObject)JsonConvert.DeserializeObject(str);
                                if (!jo["Code"].ToString().Equals("0"))//写入失败了
                                {
                                    return str;
                                }
                            }
                            catch (Exception e)
                            {
                                return u.HandleException(e, out result);
                            }
                            #endregion
                            #region 无情删除
                            // The final result reflects only the object creation, since an index
                            // failure has already returned above.
                            if (isCreate)
                            {
                                result.Code = "0";
                                result.Result = "success";
                            }
                            else
                            {
                                result.Code = "-1";
                                result.Message = "fail";
                            }
                            return JsonConvert.SerializeObject(result);
                            #endregion
                        }
                        catch (Exception e)
                        {
                            return u.HandleException(e, out result);
                        }
                    }
                    else
                    {
                        // Free memory is reported in kilobytes. For example, 3072 free bytes give
                        // "3".
                        result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000015), ((float)fpm / 1024).ToString());
                        logger.Error("内存不足");
                        return JsonConvert.SerializeObject(result);
                    }
                }
            }
            catch (Exception e)
            {
                return u.HandleException(e, out result);
            }

            finally
            {
                //大致2秒
                LogOutFromSlot();

                DisposeLibrary();
            }
            // Reached only when the second token-information read returns null, leaving an empty
            // result.
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Same flow as the overload above, with three differences. proID is passed to
        /// GetKeyInfoWithOutLogout, sealType is not validated, and the stored value is prefixed
        /// with the seal name.
        /// </summary>
        public string SetSealInfo(string pin, string num, string data, string proID, string sealName, string sealType)
        {
            TorbeRio.Return result = new TorbeRio.Return();
            UTCServices u = new UTCServices();
            if (pin == null || pin.Equals("") || num == null || num.Equals("") || data == null || data.Equals(""))
            {
                result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(result);
            }
            try
            {
                List<object> lo = GetKeyInfoWithOutLogout(pin, proID);
                List<Pkcs11DataObjectInfo> p11doi = (List<Pkcs11DataObjectInfo>)lo[0];
                if (p11doi == null)
                {
                    result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000001));
                    logger.Error(JsonConvert.SerializeObject(result));
                    return JsonConvert.SerializeObject(result);
                }
                Pkcs11TokenInfo p11ti = (Pkcs11TokenInfo)lo[1];
                if (p11ti == null)
                {
                    result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000035));
                    logger.Error(JsonConvert.SerializeObject(result));
                    return JsonConvert.SerializeObject(result);
                }
                logger.Info("p11doi的元素个数" + p11doi.Count.ToString());
                foreach (var item in p11doi)
                {
                    string lable = "";
                    lable = item.CkaLabel;
                    logger.Info("CkaApplication:" + item.CkaApplication + "，CkaLabel：" + lable);
                    if (item != null && lable != null)
                    {
                        if (lable.Equals(num) || lable.Equals(num + "\0"))
                        {
                            Pridevio.Cores.UTCKey.DeleteObjectFormKey(_selectedSlot, item);
                        }
                    }
                }
                p11ti = _selectedSlot.ReadTokenInfo();
                if (p11ti != null)
                {
                    string obj = p11ti.SerialNumber + UTCKEYTAG.utckey;
                    data = data.Replace("@", "+");
                    data = data.Replace(" ", "+");



                    string UTCAesEncryString = UTCEnDe.UTCEncryptString(Convert.FromBase64String(data), obj);
                    // For example, sealName "A" and ciphertext "xyz" store "AUTCSplitxyz". Readers
                    // must split on "UTCSplit" before decrypting.
                    UTCAesEncryString = sealName + "UTCSplit" + UTCAesEncryString;
                    // The size check below counts the name prefix as well.
                    byte[] UTCAesEncryUTF8 = Encoding.Default.GetBytes(UTCAesEncryString);
                    ulong fpm = p11ti.FreePrivateMemory;
                    if ((Convert.ToInt64(fpm) > Convert.ToInt64(UTCAesEncryUTF8.Length)))
                    {
                        try
                        {
                            List<ObjectAttribute> attributeList = new List<ObjectAttribute>();
                            ClassAttributesDefinition dataObjectAttributes = Pkcs11Admin.Instance.Config.DataObjectAttributes;
                            string attributeTypeString = null;
                            string attributeValueString = null;

                            object[] obj1 = new object[] { "CKO_DATA", "True", true, "False", num, "utc", "", UTCAesEncryString };
                            int i00 = 0;
                            foreach (ClassAttribute dataObjectAttribute in dataObjectAttributes.CommonAttributes)
                            {
                                ObjectAttribute attribute = StringUtils.GetDefaultAttribute(dataObjectAttribute.Value, dataObjectAttribute.CreateDefaultValue);
                                StringUtils.GetAttributeNameAndValue(attribute, out attributeTypeString, out attributeValueString);

                                byte[] labelValue = Encoding.Default.GetBytes(obj1[i00].ToString());
                                if ("CKA_TOKEN".Equals(attributeTypeString))//持久
                                {
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, true);
                                }
                                if ("CKA_PRIVATE".Equals(attributeTypeString))//私有
                                {
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, true);
                                }
                                if ("CKA_MODIFIABLE".Equals(attributeTypeString))//修改
                                {
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, false);
                                }
                                if ("CKA_LABEL".Equals(attributeTypeString))
                                {
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, labelValue);
                                }
                                if ("CKA_VALUE".Equals(attributeTypeString))//签章数据值
                                {
                                    // Here the value is stored as the Encoding.Default bytes of
                                    // the prefixed string.
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, UTCAesEncryUTF8);
                                }
                                if ("CKA_APPLICATION".Equals(attributeTypeString))//存钥匙的注释
                                {
                                    attribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(attribute.Type, "utc");
                                }
                                if (!"".Equals(obj1[i00]))
                                {
                                    attributeList.Add(attribute);
                                }
                                i00 = i00 + 1;
                            }
                            #region 转换DATA中的内容
                            bool isCreate = UTCKey.CreateObjectToKey(_selectedSlot, attributeList);
                            #endregion
                            #region 写印章数量
                            string str = string.Empty;
                            try
                            {
                                // sealType is passed on as given, even null or empty, since this
                                // overload does not check it.
                                str = AddSealParmWithOutLogOut(pin, num, sealType, sealName, "");
                                JObject jo = (JObject)JsonConvert.DeserializeObject(str);
                                if (!jo["Code"].ToString().Equals("0"))//写入失败了
                                {
                                    return str;
                                }
                            }
                            catch (Exception e)
                            {
                                return u.HandleException(e, out result);
                            }
                            #endregion
                            #region 无情删除
                            if (isCreate)
                            {
                                result.Code = "0";
                                result.Result = "success";
                            }
                            else
                            {
                                result.Code = "-1";
                                result.Message = "fail";
                            }
                            return JsonConvert.SerializeObject(result);
                            #endregion
                        }
                        catch (Exception e)
                        {
                            return u.HandleException(e, out result);
                        }
                    }
                    else
                    {
                        result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000015), ((float)fpm / 1024).ToString());
                        logger.Error("内存不足");
                        return JsonConvert.SerializeObject(result);
                    }
                }
            }
            catch (Exception e)
            {
                return u.HandleException(e, out result);
            }

            finally
            {
                //大致2秒
                LogOutFromSlot();

                DisposeLibrary();
            }
            return JsonConvert.SerializeObject(result);
        }

        #region 重置
        /// <summary>
        /// 重置PIN码。
        /// 更改逻辑，直接调用方法，
        /// 防止激活码错误，又进入初始化
        /// </summary>
        [Obsolete]
        public string ResetPwd(string authcode, string pin)
        {
            // Logs in as security officer with the configured SO PIN for the detected key type. It
            // then sets the user PIN to pin and reports the outcome as JSON.
            CKR ret = CKR.CKR_OK;
            TorbeRio.Return result = new TorbeRio.Return();
            Pridevio.Utils.PRIDEVIOServices u = new Pridevio.Utils.PRIDEVIOServices();
            // authcode is only checked for being non-empty and is not used anywhere else below.
            if (authcode == null || authcode.Equals("") || pin == null || pin.Equals(""))
            {
                result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000001));
                return JsonConvert.SerializeObject(result);
            }
            try
            {
                // lls[0] names the PKCS#11 library that getKeyTypeAndLoadDll loaded, and it
                // selects the matching SO PIN setting. A library not listed here leaves soPin as
                // "".
                List<string> lls = u.getKeyTypeAndLoadDll();
                string soPin = "";
                string keyType = lls[0];
                if (keyType.Equals("ngp11v211.dll"))
                {
                    soPin = global::PriveDor.Properties.Settings.Default.Ngp11v211SoPin;
                }
                else if (keyType.Equals("gm3000_pkcs11.dll"))
                {
                    soPin = global::PriveDor.Properties.Settings.Default.Gm3000SoPin;
                }
                else if (keyType.Equals("CFCA_UKEY_P11.dll"))
                {
                    soPin = global::PriveDor.Properties.Settings.Default.CfcaUkeySoPin;
                }
                else if (keyType.Equals("GM3000NJYT_P11.dll"))
                {
                    soPin = global::PriveDor.Properties.Settings.Default.Gm3000NjytSoPin;
                }
                // The slot is opened without a user login so that the SO login below can take
                // place. PKCS#11 requires an SO session for InitPin.
                _selectedSlot = GetSlotWithoutLogin();
                ret = _selectedSlot.Login(_soType, soPin);
                if (ret == CKR.CKR_PIN_INCORRECT)//密码错误
                {
                    result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000008), new Exception(ret.ToString()));
                    logger.Error(JsonConvert.SerializeObject(result));
                    // The SO PIN itself is never written to the log, only a mask.
                    logger.Error("soPIN: ******");
                }
                switch (ret)
                {
                    case (CKR)CKR.CKR_OK:
                    case CKR.CKR_PIN_INCORRECT:
                        //获得KEY ID
                        string keyids = "";
                        Pkcs11TokenInfo p11ti = _selectedSlot.ReadTokenInfo();
                        if (p11ti != null)
                        {
                            if (p11ti.SerialNumber != null)
                            {
                                keyids = p11ti.SerialNumber;
                            }
                        }

                        string results = "200";
                        if (results.Contains("200"))
                        {
                            // Sets the user PIN to pin through the SO session.
                            ret = _selectedSlot.InitPin(pin);
                            if (ret == CKR.CKR_OK)
                            {
                                result.Code = "0";
                                result.Result = "success";
                                // The new PIN and slot are kept in the static UtcEUkey fields. The
                                // finally block still logs this slot out and disposes the library.
                                Pridevio.Entities.UtcEUkey.KeyPin = pin;
                                Pridevio.Entities.UtcEUkey.p11slot = _selectedSlot;
                            }
                            else if (ret == CKR.CKR_PIN_LOCKED)
                            {
                                result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000022));
                                logger.Error(JsonConvert.SerializeObject(result));
                            }
                            else if (ret == CKR.CKR_PIN_LEN_RANGE)
                            {
                                // A PIN-length error returns at once and, unlike the other
                                // failures, is not logged.
                                result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000054));
                                return JsonConvert.SerializeObject(result);
                            }
                            else
                            {
                                result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000031));
                                logger.Error(u.index(ret) + ",电子钥匙登录失败");
                            }
                            return JsonConvert.SerializeObject(result);
                        }
                        else
                        {
                            result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000017));
                            logger.Error(results + JsonConvert.SerializeObject(result));
                            return JsonConvert.SerializeObject(result);
                        }
                }
                // Any other SO login result is reported as E0x03000031, together with the CKR
                // index from u.index.
                result = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(CODECLA.E0x03000031));
                logger.Error(u.index(ret) + ",电子钥匙登录失败");
                logger.Error("soPIN: ******");


                return JsonConvert.SerializeObject(result);
            }
            catch (Exception e)
            {
                return u.HandleException(e, out result);
            }

            finally
            {
                //大致2秒
                LogOutFromSlot();
                // Runs on every path, so the SO session and loaded library are always released.
                DisposeLibrary();

            }
        }
        #region 废弃
        [Obsolete("待废弃")]
        public string ResetPwdInternal(string pin)
        {
            // Delegates the reset to PRIDEVIOResetKey.InitKeyPin and serializes its result to
            // JSON.
            return Pridevio.Utils.PRIDEVIOFn.SerializeToJson(PriveDor.BLL.PRIDEVIOResetKey.InitKeyPin(pin));
        }
        #endregion
        #endregion


    }
}
