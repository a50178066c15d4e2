/*
 * Manages a PKCS#11 USB token for the rest of the program. It matches a plugged-in USB device
 * against profile entries to get a module DLL name, loads that DLL into Service._selectedLibrary,
 * picks the first slot with readable token info into Service._selectedSlot, and logs in with a
 * PIN, keeping PIN and slot on PridevioEUkey on success. Slot lookups report failure by throwing
 * an Exception whose message is code + "PRIDEVIOError" + text, which HandleException splits back
 * into a result. DoAuthStr builds or rewrites a "--END--"-separated authorisation record, encrypts
 * it and turns it into data-object attributes. LogoutSlot and DisposeLibrary release the shared
 * session and library state.
 */
using PridevioResult = Pridevio.Entities.UtcResult;
using PRIDEVIOKey = Pridevio.Cores.UTCKey;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using PridevioEAuth = Pridevio.Entities.UtcEAuth;
using PridevioErrs = Pridevio.Entities.UtcErrs;
using PRIDEVIOWinApiAndComR = Pridevio.Utils.UTCWinApiAndComR;
using ObjectAttribute = Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute;
namespace Pridevio.Utils {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Management;
  using System.IO;
  using System.Text.RegularExpressions;
  using privedor;

using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.HighLevelAPI;
using Pridevio.Entities;
using Pridevio.Cores;
using System.Text;
using PriveDor.Properties;
using TorbeRio;
using PriveDor.Utils;
    /// <summary>
    /// Class PRIDEVIOServices.
    /// </summary>
    internal class PRIDEVIOServices
  {


    /// <summary>
    /// Static so the static members (getCSPName, LogoutSlot, DisposeLibrary) can share one logger
    /// with the instance methods.
    /// </summary>
    static NLog.NLogger logger = NLog.NLogger.GetInstance();
    /// <summary>
    /// 判断用户是否已经授权
    /// </summary>
    /// <param name="pin">授权质押密码</param>
    public bool ChkHaveAuth(string pin)
    {

      // GetSelectedSlot(pin) reports login failures by throwing, so those reach the caller as
      // exceptions; false is returned only when the authorisation query itself fails.
      var slot = GetSelectedSlot(pin);
      var auth = new PridevioEAuth();
      // Only a result Code of exactly "0" counts as success; any other code returns false and
      // leaves PridevioEUkey.Auth untouched.
      if (PRIDEVIOAuth.GetProIDNoLogOut(slot,out auth).Code == "0")
      { //如果没有授权，是要报错的。
        // The authorisation is cached on PridevioEUkey only when the query succeeds.
        PridevioEUkey.Auth = auth;
        return auth.IsAuth;
      }
      return false;
    }


    /// <summary>
    /// 取得印章文件的信息 
    /// </summary>
    /// <param name="pinCode">质押口令</param>
    /// <param name="picID">印章名称</param>
    public string getSealInfo(string pinCode, string picID)
    {
      // A fresh Service is created per call and its library is disposed in the finally block, so
      // every call loads the token library again.
      Service us = new Service();
      var ret = "";
      try
      {


        // GetAllSeal returns a serialized dictionary whose "Result" entry is itself a serialized
        // list of string dictionaries, each read below through its "id" and "value" keys.
        var retObj = UTConvert.DeserializeStrToDictionary<string, object>(us.GetAllSeal(pinCode));

        var listKeys = UTConvert.DeserializeStrToDictionaryList<string, string>(retObj["Result"].ToString());
        foreach (var dic in listKeys)
        {
          var id = dic["id"].ToString();
          var value = "";
          // Ids are matched exactly and case-sensitively. The loop stops at the first matching
          // entry whose value decrypts; if decryption throws, the error is printed and later
          // entries with the same id are still tried.
          if (id.Equals(picID))
          {
            value = dic["value"].ToString();
            try
            {
              // The decrypted seal bytes are returned as Base64; when no entry matches, ret keeps
              // its initial empty string.
              ret = Convert.ToBase64String(
                    TorbeRio.PRIDEVIOEnDe.PRIDEVIODecryptToBytes(value));
              break;
            }
            catch (Exception e)
            {
              Console.WriteLine(e);
            }

          }
        }
      }
      catch (Exception e)
      {
        // Any failure, such as a missing "Result" key, is logged and the method returns "" or
        // whatever was already decoded.
        logger.Error(e.ToString());
      }
      finally
      {
        try
        {
          // Runs on success and failure alike: the slot session is ended before the library is
          // unloaded.
          Service.LogOutFromSlot();
          us.DisposeLibrary();

        }
        catch (Exception ex)
        {
          logger.Error(ex.ToString());
        }
      }
      return ret;

    }

    /// <summary>
    /// 得到证书的录入信息
    /// </summary>
    /// <param name="dnName"></param>
    /// <param name="certPwd"></param>
    public string getCertInfo(string dnName, string certPwd)
    {
      // The embedded PFX resource is opened with a fixed password only to read its subject name;
      // the return value is those same PFX bytes in Base64, whatever dnName and certPwd are.
      byte[] pfxb= Resources.test;
      X509Certificate2 x509Cert = new X509Certificate2(pfxb, "PFX_PASSWORD");

      string subName = x509Cert.SubjectName.Name;

      if (dnName.Contains(subName))
      {

      }
      return Convert.ToBase64String(pfxb); 
    }

        /// <summary>
        /// 通过解析CSP获取CSPName
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        [Obsolete]
    public static string getCSPName(X509Certificate2 cert)
    {
      try
      {
        // The first call passes a null buffer, which is the Windows size query: on success it
        // writes the needed byte count into size, replacing the initial 1000.
        int size = 1000;
        IntPtr pBuffer = IntPtr.Zero;
        Boolean tf = PRIDEVIOWinApiAndComR.CertGetCertificateContextProperty(cert.Handle, (int)TorbeRio.CertPropId.CERT_KEY_PROV_INFO_PROP_ID, pBuffer, ref size);
        // False here means the certificate has no key-provider property or the query failed, and
        // the method then falls through to return "".
        if (tf)
        {
          // Allocates the reported size plus one byte, and the second call fills that buffer with
          // a CRYPT_KEY_PROV_INFO.
          pBuffer = Marshal.AllocHGlobal(size + 1);
          PRIDEVIOWinApiAndComR.CertGetCertificateContextProperty(cert.Handle, (int)TorbeRio.CertPropId.CERT_KEY_PROV_INFO_PROP_ID, pBuffer, ref size);
          // PtrToStructure copies the struct's string fields into managed strings, which is why
          // the unmanaged buffer can be freed immediately afterwards.
          CRYPT_KEY_PROV_INFO kpInfo = (CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pBuffer, typeof(CRYPT_KEY_PROV_INFO));
          if (pBuffer != IntPtr.Zero)
          {
            Marshal.FreeHGlobal(pBuffer);
          }
          // A null or empty provider name is treated like a missing property and also yields "".
          if (!(kpInfo.pwszProvName == null || kpInfo.pwszProvName.Equals("")))
          {
            return kpInfo.pwszProvName;
          }
        }
      }
      catch (Exception e)
      {
        // Logged and rethrown, so callers see the original exception.
        logger.Error(e.ToString());
        throw e;
      }

      return "";
    }

    /// <summary>
    /// 签名用的证书  
    /// </summary>
    /// <param name="dn"></param>
    /// <returns></returns>
    public static X509Certificate2 GetSignerCertByDN(string dn, bool bSafeDn = false)
    {
      // Delegates to UTCert with the "signer" usage tag; bSafeDn is passed through unchanged.
      return UTCert.GetAvailableX509Cert(dn, bSafeDn, "signer");
    }




    /// <summary>
    /// 填充授权串
    /// </summary>
    /// <param name="pdi">数据对象</param>
    /// <param name="keyID"></param>
    /// <param name="authStr">未授权创建时为空</param>
    /// <param name="isNotEmptyAuth">真时已经创建过授权</param>
    /// <param name="addTime">真时授权时间</param>
    /// <param name="startTime"></param>
    /// <param name="endTime"></param>
    /// <param name="needDel">真时删除产品</param>
    /// <param name="delProID"></param>
    /// <param name="needAdd">真时添加产品</param>
    /// <param name="addProID"></param>
    /// <param name="needReset">真时重置产品为一个</param>
    /// <param name="reSetProID"></param>
    /// <returns></returns>
    public List<ObjectAttribute> DoAuthStr(Pkcs11DataObjectInfo pdi, string keyID, string authStr, string KidAndUTCkey,
        bool isNotEmptyAuth, bool addTime, string startTime, string endTime, bool needDel, string delProID,
    bool needAdd, string addProID, bool needReset, string reSetProID, bool needDelNew, string delNewProID, bool needRetNew,
        string retNewProID, string compName, string saveType = "")
    {

      // Holds the fields of the existing record and is filled only when isNotEmptyAuth is true.
      string[] elms = null;

      StringBuilder sb = new StringBuilder();
      //空授权数据项
      string major_version = "1";
      // These defaults are used only when a new record is built: field 3 "ALL", fields 4 and 5 an
      // empty time window, field 6 "0", fields 7, 8 and 10 empty, and field 9 "0". major_version
      // "1" is written in both branches.
      string isAboveOwner = "ALL";
      string authTimeStart = "";
      string authTimeEnd = "";
      string usbKeyType = "0";
      string authProIdrsInput = "";
      string isReadorNot = "";
      string checkLableModulus = "0";
      string newProIdrsInput = string.Empty;
      string date_to_be_encodedEn = string.Empty;

      // 如果是已经授权过了,并且是可以再次授权的模式,
      // 那么从原始数据的applicationData中分拣数值，装入新建的授权串中
      // 先截成一个一个的元素
      if (isNotEmptyAuth)
      {
        // Fields are indexed from 0 as compName, keyID, version, 3, start time, end time, 6,
        // product list, 8, 9, new-product list, then an optional saveType. Only splits giving 9,
        // 11, 12 or 13 parts are accepted.
        elms = privedor.StringOperator.split(authStr, "--END--", true);
        // 如果此时获取到的授权串不足11位，说明出现了问题。必须有3个元素集的授权串才可以，否则无法授权。
        if (elms.Length != 11 && elms.Length != 9 && elms.Length != 12 && elms.Length != 13)
        {
          // 提示用户“请先删除原来的授权，并重新授权”
          throw new Exception("请先删除原来的授权，并重新授权");
        }
        // 如果用户要求添加授权时段，则修改授权数组中的授权时段项
        if (addTime)
        {
          // Fields 4 and 5 form the authorised time window and are replaced verbatim with the
          // caller's strings.
          elms[4] = startTime; elms[5] = endTime;
        }

        // 如果需要授权删除产品授权，则对可以使用的产品授权数组做删除相关操作
        if (needDel)
        {  //截取 判断产品号，移除匹配项并做合并
          // Field 7 is a "|"-separated product list. Every entry that appears in delProID is
          // dropped and the rest keep their order; for example, "A|B|C" with delProID "B|D"
          // becomes "A|C".
          if (elms[7] != null && !elms[7].Equals(""))
          {
            //将|截开，遍历列表，看看当前id在不在当前授权的产品里
            var x = elms[7].Split('|');
            var y = delProID.Split('|');
            var z = new ArrayList();
            for (int k = 0; k < x.Length; k++)
            {
              bool isHave = false;
              for (int j = 0; j < y.Length; j++)
              {
                if (x[k].Equals(y[j]))
                {
                  isHave = true;
                  break;
                }
              }
              if (!isHave)
              {
                z.Add(x[k]);
              }
            }
            // The ArrayList is converted to string[] for Join. If every entry was removed, field 7
            // becomes "".
            elms[7] = string.Join("|", (string[])z.ToArray(typeof(string)));
          }
        }
        // 如果需要授权添加产品，则做产品的拼接操作
        if (needAdd)
        {

          // The separator is added even when field 7 is empty, so "" plus "X" gives "|X". The
          // de-duplication step below removes that leading "|".
          if (!addProID.Equals(""))
          {
            // 以产品列表中的“XX|ASD”形式进行添加
            elms[7] = elms[7] + "|" + addProID;
          }

          //解决重复IK 授权问题
          try
          {
            // Duplicates are removed, keeping the first occurrence. For example, "A|B" plus "B"
            // gives "A|B|B", then the list ["A","B"], then "A|B|" before trimming, and finally
            // "A|B". A list of exactly one distinct entry leaves newIcons as "".
            if (elms[7].Contains("|"))
            {
              string[] icons = elms[7].Split('|');
              List<string> iconList = new List<string>();
              foreach (var s in icons)
              {
                if (!iconList.Contains(s))
                {
                  iconList.Add(s);
                }
              }
              string newIcons = "";
              if (iconList.Count > 1)
              {
                foreach (var s in iconList)
                {
                  newIcons = newIcons + s + "|";
                }
              }
              // The join loop always leaves a trailing "|", and an empty first entry leaves a
              // leading one; each check strips a single character.
              if (newIcons.EndsWith("|")) newIcons = newIcons.Substring(0, newIcons.Length - 1);
              if (newIcons.StartsWith("|")) newIcons = newIcons.Substring(1, newIcons.Length - 1);
              elms[7] = newIcons;
            }
          }
          catch (Exception e)
          {
            // Rethrown unchanged, so a failure here aborts the whole record build.
            throw e;
          }
        }

        // 如果需要授权重置产品，则做产品的重置操作
        if (needReset)
        {
          // Applied after delete and add, so a reset overrides both and sets the product list to
          // exactly reSetProID.
          elms[7] = reSetProID;
        }

        // The rewritten record always takes fields 0 to 2 fresh from the arguments and version
        // "1", copies fields 3 to 8 from the old record with the edits above, and writes field 9
        // as "0".
        sb.Append(compName + "\r\n");   //用户信息 2014年11月14日
        sb.Append("--END--\r\n");

        sb.Append(keyID + "\r\n");
        sb.Append("--END--\r\n");
        //
        sb.Append((major_version) + "\r\n");  // 第一版使用 - 第二版使用(读取用) - 第三版使用(新建用) - 授权信息版本号 
        sb.Append("--END--\r\n");
        //授权数据内容
        sb.Append(elms[3] + "\r\n"); //用户配置校验串 第一版使用 - 第二版使用 - 第三版使用 - 授权串标签扩展项
        sb.Append("--END--\r\n");
        sb.Append(elms[4] + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(elms[5] + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(elms[6] + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(elms[7] + "\r\n");  //授权产品 第一版使用
        sb.Append("--END--\r\n");
        sb.Append(elms[8] + "\r\n");
        sb.Append("--END--\r\n");
        try
        {
          // Field 9 is written as a literal "0" on both paths, so the old record's field 9 is
          // discarded.
          sb.Append(0 + "\r\n");
        }
        catch (Exception e)
        {
          sb.Append("0\r\n");
          logger.Error("没有第【9】个元素,新加了一个：" + e.ToString());
        }
        sb.Append("--END--\r\n");
        //新增新产品
        if (needReset & needDelNew)
        {
          throw new Exception("cannot reset new pro when del new pro");
        }
        // Field 10 comes from retNewProID, is written empty for delete-new, or is copied from the
        // old record when neither flag is set. If both flags are set, two lines are appended.
        if (needRetNew)
        {
          sb.Append(retNewProID + "\r\n");
          sb.Append("--END--\r\n");
        }
        if (needDelNew)
        {
          sb.Append("" + "\r\n");
          sb.Append("--END--\r\n");
        }
        if (!needRetNew && !needDelNew)
        {
          sb.Append((elms[10]) + "\r\n"); //用户配置0或1 - 第二版使用
          sb.Append("--END--\r\n");
        }
        // saveType becomes an extra trailing field only when it is non-empty.
        if (!string.IsNullOrEmpty(saveType))
        {
          sb.Append(saveType+ "\r\n");
          sb.Append("--END--\r\n");
        }

        // The record is turned into bytes with Encoding.Default, the system ANSI code page, and
        // encrypted with KidAndUTCkey; the resulting string becomes the CKA_VALUE content.
        date_to_be_encodedEn = PRIDEVIOEnDe.PRIDEVIOEncryptString(
                Encoding.Default.GetBytes(sb.ToString()),
                 KidAndUTCkey);


      }
      else if (!isNotEmptyAuth)
      {
        // A new record applies only the flags that make sense without an old record: the time
        // window, added products (with reset taking priority), and the new-product list. needDel
        // and needDelNew have no effect here.
        if (addTime)
        {
          authTimeStart = startTime;
          authTimeEnd = endTime;
        }
        if (needAdd)
        {
          if (!addProID.Equals(""))
          {
            authProIdrsInput = addProID;
          }
        }
        if (needReset)
        {
          authProIdrsInput = reSetProID;
        }
        if (needRetNew)
        {
          newProIdrsInput = retNewProID;
        }

        sb.Append(compName + "\r\n");   //用户信息 2014年11月14日
        sb.Append("--END--\r\n");

        sb.Append(keyID + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append((major_version) + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(isAboveOwner + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(authTimeStart + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(authTimeEnd + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(usbKeyType + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(authProIdrsInput + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(isReadorNot + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(checkLableModulus + "\r\n");
        sb.Append("--END--\r\n");
        sb.Append(newProIdrsInput + "\r\n");
        sb.Append("--END--\r\n");

        if (!string.IsNullOrEmpty(saveType))
        {
          sb.Append(saveType + "\r\n");
          sb.Append("--END--\r\n");
        }

        date_to_be_encodedEn = PRIDEVIOEnDe.PRIDEVIOEncryptString(
               Encoding.Default.GetBytes(sb.ToString()),
                KidAndUTCkey);



      }
      var attributes = new List<ObjectAttribute>();

      //电子印章的各个属性标签
      ClassAttributesDefinition attrDefinition = Pkcs11Admin.Instance.Config.DataObjectAttributes;

      string label = null;
      string value = null;
      // Values are matched to CommonAttributes by position, so that list must come in this order
      // with at most 8 entries. CKA_LABEL has to sit at index 5 and CKA_VALUE at index 7 to
      // receive "PRIDEVIOAuth" and the encrypted record.
      object[] defaultValues = { "CKO_DATA", "True", true, "False", "10", "PRIDEVIOAuth", "", date_to_be_encodedEn };

      int i = 0;
      // UTF-8 bytes of "PRIDEVIOAuth" become the CKA_APPLICATION value, so the object can be told
      // apart by application as well as by label.
      var bytes = System.Text.Encoding.UTF8.GetBytes("PRIDEVIOAuth".ToString());

      foreach (ClassAttribute attribute in attrDefinition.CommonAttributes)
      {
        // Each attribute starts from its configured default, and its name is read into label so
        // the checks below can override specific attributes.
        ObjectAttribute objectAttribute = StringUtils.GetDefaultAttribute(attribute.Value, attribute.CreateDefaultValue);
        StringUtils.GetAttributeNameAndValue(objectAttribute, out label, out value);
        // The positional default is encoded with Encoding.Default for every attribute, but only
        // CKA_LABEL and CKA_VALUE use it.
        var bvalue = System.Text.Encoding.Default.GetBytes(defaultValues[i].ToString());

        // CKA_TOKEN true makes the object persist on the token instead of ending with the session.
        if ("CKA_TOKEN".Equals(label))
        {
          objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, true);
        }

        // CKA_PRIVATE true means the object can only be read after a user login.
        if ("CKA_PRIVATE".Equals(label))
        {
          objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, true);
        }

        // CKA_MODIFIABLE false makes the object read-only once it has been created, so changing it
        // needs delete and recreate.
        if ("CKA_MODIFIABLE".Equals(label))
        {
          objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, false);
        }

        if ("CKA_LABEL".Equals(label))
        {
          objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, bvalue);
        }

        if ("CKA_VALUE".Equals(label))
        {
          objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, bvalue);
        }
        if ("CKA_APPLICATION".Equals(label))
        {
          objectAttribute = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(objectAttribute.Type, bytes);
        }
        // Whatever attribute sits at a position whose default is "" (index 6, or index 7 if the
        // encrypted string is empty) is left out of the template.
        if (!"".Equals(defaultValues[i]))
        {
          attributes.Add(objectAttribute);
        }

        i++;
      }
      // attributes is created above and never reassigned, so the list is returned, possibly empty.
      if (attributes != null)
      {
        return attributes;
      }
      return null;
    }

    public List<string> getKeyTypeAndLoadDll()
    {
      List<string> key = new List<string>();
      try
      {
        // When a plugged-in ware with a DLL name is already cached on PridevioEUkey, it is
        // returned as a one-element list without querying WMI.
        if (PridevioEUkey.OnPlugIn && PridevioEUkey.Ware != null && !string.IsNullOrEmpty(PridevioEUkey.Ware.DllName))
        {
          key.Add(PridevioEUkey.Ware.DllName);
          return key;
        }
        // WMI lists the Plug and Play entities whose device ID starts with USB.
        ManagementObjectSearcher searcher =
            new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity where PNPDeviceID like 'USB%'");


        ManagementObjectCollection queryCollection = searcher.Get();
        // No USB entities gives an empty list, which callers treat as "no key found".
        if (queryCollection == null || queryCollection.Count == 0)
        {

          return key;
        }

        var cnt = UECfgs.VPIDCnt;

        // Greedily captures the text between the first and last backslash, so
        // "USB\VID_1234&PID_5678\ABC" gives "VID_1234&PID_5678".
        var rm = new Regex(@"(?<=\\)([.\S\s]*)(?=\\)", RegexOptions.Multiline | RegexOptions.Singleline);
        // Profile entries 1 to VPIDCnt are tried in order, and each is checked against every
        // device. A device matches when the captured part contains field 4 and ends with field 6;
        // field 3, trimmed, is the DLL name. The first matching profile entry wins.
        for (var i = 1; i <= cnt; i++)
        {
          try
          {
            String[] arr = PRIDEVIOEnDe.readProfile("PRIDEVIOAllEKey", i.ToString(), false);

            foreach (ManagementObject m in queryCollection)
            {
              var PNPDeviceID = Convert.ToString(m.GetPropertyValue("PNPDeviceID"));
              var ret = rm.Match(PNPDeviceID).Value;


              if (ret.Contains(arr[4]) && ret.EndsWith(arr[6]))
              {
                key.Add(arr[3].Trim());
                return key;
              }

            }

          }
          catch { }
        }

      }
      catch (Exception e)
      {
        logger.Error("getKeyTypeAndLoadDll接口进入了异常：" + e.ToString());
        // Only failures outside the per-entry loop, such as the WMI query, reach here; they are
        // logged and rethrown.
        throw e;
      }
      return key;
    }






    /// <summary>
    /// 载入dll库
    /// </summary>
    /// <returns></returns>
    public Pkcs11Library LoadDllLibrary()
    {

      // If the detected name is empty, no new library is created and whatever
      // Service._selectedLibrary already holds is returned.
      List<String> key = getKeyTypeAndLoadDll();
      if (key == null || key.Count <= 0) return null;
      var dllName = key[0];
      if (!string.IsNullOrEmpty(dllName))
      {
        Service._selectedLibrary = new Pkcs11Library(dllName, null);
      }
      return Service._selectedLibrary;
    }

    /// <summary>
    /// 获取一个库
    /// </summary>
    /// <param name="keys"></param>
    /// <returns></returns>
    public Pkcs11Library LoadDllLibrary(List<String> keys)
    {
      if (keys == null || keys.Count <= 0) return null;
      var dllName = keys[0];
      if (!string.IsNullOrEmpty(dllName))
      {
        // The library is created only when a file of that name exists in the Windows system
        // directory; otherwise the previous Service._selectedLibrary, possibly null, is returned.
        var fullDllPath = Path.Combine(Environment.SystemDirectory, dllName);
        if (File.Exists(fullDllPath))
        {
          Service._selectedLibrary = new Pkcs11Library(dllName, null);
        }
      }
      return Service._selectedLibrary;
    }

    /// <summary>
    /// 转换错误码为
    /// </summary>
    /// <param name="codeint"></param>
    /// <returns></returns>
    internal string index(CKR codeint)
    {
      var errno = "0x";
      try
      {
        // The code is cast through UInt32 so it prints as unsigned hex, then left-padded to 8
        // digits. For example, the sentinel CKR_OK + 1000 gives "3E8" and then "0x000003E8".
        string hex = Convert.ToString((Int64)(UInt32)codeint, 16).ToUpperInvariant();
        for (int i = 0; i < 8 - hex.Length; ++i)
        {
          errno += "0";
        }
        errno += hex;
      }
      catch { }
      return errno;
    }


    /// <summary>
    /// 错误码统一处理
    /// </summary>
    /// <param name="excep"></param>
    /// <param name="ret1"></param>
    /// <returns></returns>
    internal string HandleException(Exception excep, out Return ret1)
    {
      Return ret = new Return();
      var str = excep.Message;
      logger.Info("msg异常的内容如下：" + str);
      string kk = "";
      string mm = "";
      if (str != null && !str.Equals(""))
      {
        //串规则：【错误码】PRIDEVIOError【错误信息】
        if (str.Contains("PRIDEVIOError"))
        {
          logger.Info("异常分隔包含了UTCError");
          // Splits messages of the form code + "PRIDEVIOError" + text, as thrown by the slot
          // methods, into Code (element 0) and Message (element 1).
          var vvv = StringOperator.split(str, "PRIDEVIOError", false);
          logger.Info("错误数据数组元素个数：" + vvv.Length.ToString());
          kk = vvv[0];
          logger.Info("错误数据数组元素0：" + kk);
          mm = vvv[1];
          logger.Info("错误数据数组元素1：" + mm);
          ret.Code = kk;
          ret.Message = mm;
          string con = PRIDEVIOFn.SerializeToJson(ret);
          logger.Error(con);
          ret1 = ret;
          return con;
        }
        else
        {
          // Any other message, and an empty one below, is mapped to the generic E0x03000000 code
          // with the raw message. The full exception is logged, and the result is given both as
          // JSON and through the out parameter.
          ret = UTConvert.ToFormatRet(PridevioErrs.ErrCode.E0x03000000, excep.Message);
          logger.Error(excep.ToString());
          ret1 = ret;
          return PRIDEVIOFn.SerializeToJson(ret);
        }
      }
      else
      {
        ret = UTConvert.ToFormatRet(PridevioErrs.ErrCode.E0x03000000, excep.Message);
        logger.Error(excep.ToString());
        ret1 = ret;
        return PRIDEVIOFn.SerializeToJson(ret);
      }

    }
    /// <summary>
    /// 错误码统一处理
    /// </summary>
    /// <param name="excep"></param>
    /// <param name="ret2"></param>
    /// <returns></returns>
    internal string HandleException(Exception excep, out PridevioResult ret2)
    {

      // Parsing is delegated to HandleExceptionBase. The out value is the formatted result, while
      // the JSON is serialized from the unformatted one.
      var ret = UTConvert.HandleExceptionBase(excep);
      ret2 = UTConvert.ToFormatRet(ret);
      return PRIDEVIOFn.SerializeToJson(ret);
    }

    internal string HandleException(Exception excep)
    {
      var ret = UTConvert.HandleExceptionBase(excep);
      return PRIDEVIOFn.SerializeToJson(ret);
    }
    /// <summary>
    /// 该函數废弃不用
    /// </summary>
    /// <param name="pin"></param>
    /// <returns></returns>
    public Pkcs11Slot GetSelectedSlot_OLD(string pin)
    {
      var ret = new PridevioResult();

      var certificates = new List<Pkcs11CertificateInfo>();
      var publicKeys = new List<Pkcs11KeyInfo>();
      var privateKeys = new List<Pkcs11KeyInfo>();

      try
      {
        // For the two library kinds checked by PRIDEVIOFn, any existing session and library are
        // released before a new lookup.
        if (PRIDEVIOFn.AreLibraryCfca() || PRIDEVIOFn.AreLibraryLM3000())
        {
          LogoutSlot();
          DisposeLibrary();
        }

        // One retry: on failure the session and library are released and the lookup is repeated
        // once; a second failure goes to the outer catch.
        try
        {
          GetSelectedSlot();
        }
        catch
        {
          LogoutSlot();
          DisposeLibrary();
          GetSelectedSlot();
        }


        GetSelectedSlot(Service._selectedSlot, pin);
      }
      catch (Exception excep)
      {

        ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, excep.Message);
        logger.Error(excep.ToString());

        // Rethrown in the code + "PRIDEVIOError" + text form that HandleException parses.
        throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
      }
      return Service._selectedSlot;
    }

    /// <summary>
    /// 自定义PIN码长度错误码
    /// </summary>
    const int EXCEPTION_PIN_LEN = 3;

    /// <summary>
    /// 获取一个可用的slot------【====表示此处有修改】
    /// </summary>
    /// <param name="pin"></param>
    /// <returns></returns>
    public Pkcs11Slot GetSelectedSlot(string pin)
    {

      var ret = new PridevioResult();
      var certificates = new List<Pkcs11CertificateInfo>();
      var publicKeys = new List<Pkcs11KeyInfo>();
      var privateKeys = new List<Pkcs11KeyInfo>();

      // count reaches 3 on the third pass, so there are at most two lookup-and-login attempts.
      // After that the shared slot is cleared and null is returned without throwing.
      bool isOK = false;
      int count = 0;


      try
      {
        if (PRIDEVIOFn.AreLibraryCfca() || PRIDEVIOFn.AreLibraryLM3000())
        {
          LogoutSlot();
          DisposeLibrary();
        }

        while (!isOK)
        {
          count++;

          if (count >= 3)
          {
            isOK = true;
            Service._selectedSlot = null;
          }
          else//重试3次
          {
            try
            {
              GetSelectedSlot();
              GetSelectedSlot(Service._selectedSlot, pin);
              isOK = true;
            }
            catch (Exception exp)
            {
              // A wrong PIN or a bad PIN length is recognized by text in the exception and is not
              // retried, so repeated bad PINs are not sent to the token.
              if (exp.ToString().Contains("密码错误") || exp.ToString().Contains("密码长度"))
              {
                ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, exp.Message);
                logger.Error(exp.ToString());
                throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
              }
              else
              {
                // Other failures release the session and library before the next attempt, so it
                // starts from a clean load.
                LogoutSlot();
                DisposeLibrary();
                isOK = false;
              }
            } 

          }
        }

      }
      catch (Exception excep)
      {

        ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, excep.Message);
        logger.Error(excep.ToString());

        throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);

      }
      // The slot on success, or null when the attempts ran out.
      return Service._selectedSlot;
    }

    /// <summary>
    /// 注意此处的修改=======
    /// 
    /// </summary>
    public Pkcs11Slot GetSelectedSlot(Pkcs11Slot slots, string pin)
    {

      // Sentinel meaning "no code from Login yet": if Login throws, rv keeps this value, which
      // selects the retry branch in the catch below.
      var rv = CKR.CKR_OK + 1000;

      var ret = new PridevioResult();

      var certificates = new List<Pkcs11CertificateInfo>();
      var publicKeys = new List<Pkcs11KeyInfo>();
      var privateKeys = new List<Pkcs11KeyInfo>();
      try
      {
        // Stored before login so that LogoutSlot, the retries and the error path all act on this
        // slot.
        Service._selectedSlot = slots;

        try
        {
          // PINs of EXCEPTION_PIN_LEN (3) characters or fewer are never sent to the token; rv
          // becomes CKR_PIN_LEN_RANGE and ends in the failure branch at the bottom.
          if (String.IsNullOrEmpty(pin) || pin.Length <= EXCEPTION_PIN_LEN)
          {
            rv = CKR.CKR_PIN_LEN_RANGE;
          }
          else
          {
            rv = Service._selectedSlot.Login(Service._userType, pin);
          }


        }
        catch (Exception e)
        {
          logger.Error(index(rv) + ",登录失败" + e.ToString());
          if (rv == CKR.CKR_USER_ALREADY_LOGGED_IN)
          {
            try
            {
              Service._selectedSlot.Logout();
              rv = Service._selectedSlot.Login(Service._userType, pin);
              logger.Error(index(rv) + ",登录失败后在来一次：" + e.ToString());
            }
            catch (Exception e2)
            {
              logger.Error(index(rv) + ",登录失败1" + e2.ToString());
            }
          }
          else if (rv == CKR.CKR_OK + 1000)
          {
            try
            {
              PRIDEVIOServices us = new PRIDEVIOServices();
              LogoutSlot();
              Service._selectedSlot = us.GetSelectedSlot(pin);
              rv = CKR.CKR_OK;
              logger.Error(index(rv) + ",登录失败后在来一次：" + e.ToString());
            }
            catch (Exception e2)
            {
              logger.Error(index(rv) + ",登录失败1" + e2.ToString());
            }

          }
          else if (rv == CKR.CKR_CRYPTOKI_NOT_INITIALIZED)
          {
            try
            {
              PRIDEVIOServices us = new PRIDEVIOServices();
              LogoutSlot();
              Service._selectedSlot = us.GetSelectedSlot(pin);
              rv = CKR.CKR_OK;
              logger.Error(index(rv) + ",登录失败后在来一次2：" + e.ToString());
            }
            catch (Exception e2)
            {
              logger.Error(index(rv) + ",登录失败2" + e2.ToString());
            }
          }
        }
        // Login can also return, rather than throw, "already logged in"; the stale session is then
        // logged out and the login repeated once.
        if (rv == CKR.CKR_USER_ALREADY_LOGGED_IN)
        {
          try
          {
            Service._selectedSlot.Logout();
            rv = Service._selectedSlot.Login(Service._userType, pin);
          }
          catch (Exception e2)
          {
            logger.Error(index(rv) + ",登录失败2" + e2.ToString());
          }
        }
      }
      catch (Exception excep)
      {
        ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, excep.Message);
        logger.Error(excep.ToString());
        throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
      }
      // Only a successful login stores the PIN and slot in PridevioEUkey. On failure the slot is
      // cleared, and the message is chosen from the return code and the token's manufacturer id.
      if (rv == CKR.CKR_OK)
      {
        PridevioEUkey.KeyPin = pin;
        PridevioEUkey.p11slot = Service._selectedSlot;

        return Service._selectedSlot;
      }
      else
      {
        var vendor = Service._selectedSlot.ReadTokenInfo().ManufacturerId;
        ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, PridevioErrs.GetLoginError(rv, vendor));
        Service._selectedSlot = null;
        throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
      }

    }

    /// <summary>
    /// Detects the key type and selects a slot without logging in; returns null when no matching
    /// device was found.
    /// </summary>
    public Pkcs11Slot GetSelectedSlot()
    {
      List<String> key = getKeyTypeAndLoadDll();
      return GetSelectedSlotByKeyType(key);
    }

    /// <summary>
    /// Pkcs11 lib
    /// </summary>
    /// <returns></returns>
    public Pkcs11Slot GetSelectedPkcsSlot()
    {
      // Uses the DLL name from the ware entity that PRIDEVIOKey returns, skipping the WMI
      // detection path.
      var entity = PRIDEVIOKey.GetUsbEWare(null);
      return GetSelectedSlotByDllname(entity.DllName);
    }


    /// <summary>
    /// 获取一个可用的key类型
    /// </summary>
    /// <returns></returns>
    public List<string> GetKeyType()
    {
      // Unlike getKeyTypeAndLoadDll, detection errors are swallowed here, so callers must handle
      // null as well as an empty list.
      try
      {
        return getKeyTypeAndLoadDll();
      }
      catch
      {
        return null;
      }
    }
    
   public string GetDeviceDllType(string PNDeviceID)
    {
      string name = "";
      try
      {
        // Results are cached under the MD5 of the device ID, so repeated lookups for the same
        // device skip the profile scan.
        string md5PNDeviceID = EnDeUtil.GetMD5(PNDeviceID);

        name = Convert.ToString(CacheUtil.Get(md5PNDeviceID));

        if (string.IsNullOrEmpty(name))
        {
          var rm = new Regex(@"(?<=\\)([.\S\s]*)(?=\\)", RegexOptions.Multiline | RegexOptions.Singleline);
          var ret = rm.Match(PNDeviceID).Value;
          var cnt = Pridevio.Entities.UECfgs.VPIDCnt;
          for (var i = 1; i <= cnt; i++)
          {
            String[] arr = PRIDEVIOEnDe.readProfile("PRIDEVIOAllEKey", i.ToString());
            // Uses the same match rule as getKeyTypeAndLoadDll, but field 3 is stored untrimmed.
            if (ret.Contains(arr[4]) && ret.EndsWith(arr[6]))
            {
              name = arr[3];
              int ntimes = 8;
              // Only a successful match is cached, with a lifetime of 8 in CacheUtil's units; a
              // miss is scanned again next time.
              CacheUtil.Set(md5PNDeviceID, name, ntimes);
              break;
            }
          }
        }
      }
      catch (Exception e)
      {
        // Profile errors are logged, and whatever name was found so far, usually "", is returned.
        logger.Error("读取配置文件报错：" + e.ToString());
      }
      return name;
    }
    /// <summary>
    /// 根据key key类型获取slot
    /// </summary>
    /// <param name="keytype"></param>
    /// <returns></returns>
    public Pkcs11Slot GetSelectedSlotByKeyType(List<string> keytype)
    {
      // Only the first key type is used.
      if (keytype == null || keytype.Count <= 0) return null;
      string vendor = keytype[0];
      return GetSelectedSlotByDllname(vendor);
    }

    /// <summary>
    /// 通过dll名称获取Slot
    /// </summary>
    /// <param name="dllName"></param>
    /// <returns></returns>
    public Pkcs11Slot GetSelectedSlotByDllname(string dllName)
    {
      var ret = new PridevioResult();



      try
      {
        // Each call creates a new library and replaces the shared reference.
        Service._selectedLibrary = new Pkcs11Library(dllName, null);
        if (Service._selectedLibrary == null)
        {
          ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000009, "");
          logger.Error(PRIDEVIOFn.SerializeToJson(ret));
          throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
        }
        // A library that reports no slots fails with E0x03000006.
        if (Service._selectedLibrary.Slots.Count <= 0)
        {
          ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000006, "");
          logger.Error(PRIDEVIOFn.SerializeToJson(ret));
          throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
        }

        try
        {
          // The first slot whose token info reads as non-null is chosen; slots that throw are
          // logged and skipped.
          foreach (var slot in Service._selectedLibrary.Slots)
          {
            try
            {
              if (slot.ReadTokenInfo() != null)
              {
                Service._selectedSlot = slot;
                break;
              }
            }
            catch (Exception e)
            {
              logger.Error("查找钥匙信息出现错误：" + e);
            }
          }
        }
        catch (Exception excep1)
        {
          ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, excep1.Message);
          logger.Error(excep1.ToString());
          throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
        }
        if (Service._selectedSlot == null)
        {
          // E03300002 means no slot with a readable token was chosen.
          ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E03300002, "");
          logger.Error(PRIDEVIOFn.SerializeToJson(ret));
          throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
        }

        return Service._selectedSlot;
      }
      catch (Exception excep)
      {
        // Every error, including the specific ones thrown above, is rethrown under E0x03000000, so
        // the inner code and marker end up inside the new message text.
        ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, excep.Message);
        logger.Error(excep.ToString());
        throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
      }
    }

    /// <summary>
    /// 获取当前被选择的插槽
    /// </summary>
    /// <param name="pin"></param>
    /// <returns></returns>
    public Pkcs11Slot GetSelectedSlot(string pin, out CKR rv, out List<string> keys)
    {

      rv = CKR.CKR_OK + 1000;

      var ret = new PridevioResult();

      var certificates = new List<Pkcs11CertificateInfo>();
      var publicKeys = new List<Pkcs11KeyInfo>();
      var privateKeys = new List<Pkcs11KeyInfo>();
      try
      {

        // Detection and loading are combined here; LoadDllLibrary(keys) keeps the previous library
        // when the DLL is not in the system directory.
        keys = getKeyTypeAndLoadDll();
        Service._selectedLibrary = LoadDllLibrary(keys);

        if (Service._selectedLibrary == null)
        {
          ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000009, "");
          logger.Error(PRIDEVIOFn.SerializeToJson(ret));
          throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
        }
        if (Service._selectedLibrary.Slots.Count <= 0)
        {
          ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000006, "");
          logger.Error(PRIDEVIOFn.SerializeToJson(ret));
          throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
        }
        try
        {
          var plugSlots = Service._selectedLibrary.Slots;
          // Picks the first slot with readable token info; slots that return null or throw are
          // logged and passed over.
          for (int i = 0; i < plugSlots.Count; i++)
          {
            Pkcs11TokenInfo pkcs11TokenInfo = null;
            try
            {
              pkcs11TokenInfo = plugSlots[i].ReadTokenInfo();
            }
            catch (Exception e)
            {
              logger.Error("查找钥匙信息出现错误：" + e);
            }
            if (pkcs11TokenInfo == null)
            {
              logger.Info("无可用的slot");
            }
            else {
              Service._selectedSlot = plugSlots[i];
              break;
            }
          }
        }
        catch (Exception excep1)
        {
          ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, excep1.Message);
          logger.Error(excep1.ToString());
          throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
        }
        if (Service._selectedSlot == null)
        {
          ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E03300002, "");
          logger.Error(PRIDEVIOFn.SerializeToJson(ret));
          throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
        }


        try
        {
          // This overload sends the PIN to the token without the minimum-length check.
          rv = Service._selectedSlot.Login(Service._userType, pin);
        }
        catch (Exception ex)
        {
          logger.Error(index(rv) + ",登录失败" + ex.ToString());
          if (rv == CKR.CKR_USER_ALREADY_LOGGED_IN)
          {
            try
            {
              Service._selectedSlot.Logout();
              rv = Service._selectedSlot.Login(Service._userType, pin);
              logger.Error(index(rv) + ",登录失败后在来一次：" + ex.ToString());
            }
            catch (Exception e2)
            {
              logger.Error(index(rv) + ",登录失败1" + e2.ToString());
            }
          }
          else if (rv == CKR.CKR_OK + 1000)
          {
            try
            {
              PRIDEVIOServices us = new PRIDEVIOServices();
              Service._selectedSlot = us.GetSelectedSlot(pin);
              rv = CKR.CKR_OK;
              logger.Error(index(rv) + ",登录失败后在来一次：" + ex.ToString());
            }
            catch (Exception e2)
            {
              logger.Error(index(rv) + ",登录失败1" + e2.ToString());
            }

          }
        }

        // Both "already logged in" codes lead to logout and one more login with the same PIN.
        if (rv == CKR.CKR_USER_ALREADY_LOGGED_IN || rv == CKR.CKR_USER_ANOTHER_ALREADY_LOGGED_IN)
        {
          try
          {
            Service._selectedSlot.Logout();
            rv = Service._selectedSlot.Login(Service._userType, pin);
          }
          catch (Exception e2)
          {
            logger.Error(index(rv) + ",登录失败2" + e2.ToString());
          }
        }
      }
      catch (Exception excep)
      {
        ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, excep.Message);
        logger.Error(excep.ToString());
        throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
      }
      // On success, PridevioEUkey receives the PIN and slot; otherwise the token's manufacturer id
      // selects the error text and the shared slot is cleared.
      if (rv == CKR.CKR_OK)
      {
        PridevioEUkey.KeyPin = pin;
        PridevioEUkey.p11slot = Service._selectedSlot;
        return Service._selectedSlot;
      }
      else
      {
        var vendor = Service._selectedSlot.ReadTokenInfo().ManufacturerId;
        ret = UTConvert.ToErrRet(PridevioErrs.ErrCode.E0x03000000, PridevioErrs.GetLoginError(rv, vendor));
        Service._selectedSlot = null;
        throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
      }

    }

    /// <summary>
    /// 注销当前key
    /// </summary>
    public static void LogoutSlot()
    {
      bool canLogout = true;
      try
      {
        // Any open CSP context held by PRIDEVIOKey is released first, independently of the PKCS#11
        // slot.
        if (PRIDEVIOKey.hProv != IntPtr.Zero)
        {
          uint dwFlags = 0;
          if (CSP.CryptReleaseContext(PRIDEVIOKey.hProv, dwFlags))
          {
            logger.Error("释放CSP");
          }

        }
      }
      catch
      {
      }
      if (Service._selectedSlot != null)
      {
        try
        {
          //更新key的信息
          Service._selectedSlot.Reload(Service._selectedSlot.ReadTokenInfo());
          if (Service._selectedSlot.SessionInfo != null)
          {
            canLogout = Service._selectedSlot.SessionInfo.CanLogout;
          }
        }
        catch (Exception exp)
        {
          logger.Error(exp.ToString());
        }

        try
        {
          // Logout and dispose are tried separately, so a failed logout still allows dispose; each
          // failure is logged and clears the slot.
          if (canLogout && Service._selectedSlot != null)
            Service._selectedSlot.Logout();
        }
        catch (Exception exp)
        {
          Service._selectedSlot = null;
          logger.Error(exp.ToString());
        }

        try
        {
          if (Service._selectedSlot != null)
            Service._selectedSlot.Dispose();
        }
        catch (Exception exp)
        {
          Service._selectedSlot = null;
          logger.Error(exp.ToString());
        }
        finally
        {
          // Whatever the logout or dispose did, the selected slot and PridevioEUkey are cleared
          // here.
          try
          {
            Service._selectedSlot = null;
            PridevioEUkey.p11slot = null;
            PridevioEUkey.Logout();
          }
          catch { }
        }

      }
    }


    public static void LogoutSlot(Pkcs11Slot slot)
    {
      if (slot == null) return;
      try
      {
        //更新key的信息

        slot.Reload(slot.ReadTokenInfo());
        // Logs out and disposes the given slot only when its session info allows logout; the
        // shared Service and PridevioEUkey state is left untouched.
        if (slot.SessionInfo != null && slot.SessionInfo.CanLogout)
        {
          slot.Logout();
          slot.Dispose();
        }
      }
      catch (Exception exp)
      {
        logger.Error(exp.ToString());
      }
    }
    /// <summary>
    /// 卸载DLL库
    /// </summary>
    public static void DisposeLibrary()
    {

      try
      {
        // The library is unloaded only when the library check in PRIDEVIOFn holds; otherwise only
        // the slot reference is cleared.
        if (Service._selectedLibrary != null && PRIDEVIOFn.AreLibraryCfca())
        {
          // Dispose runs first and DisposeLibrary after it; a failure of the second step is
          // ignored.
          Service._selectedLibrary.Dispose();
          try
          {
            //解决文件被占用，不能删除的问题
            Service._selectedLibrary.DisposeLibrary();
          }
          catch
          { }

        }
      }
      catch (Exception ex)
      {
        logger.Error(ex.ToString());
      }
      finally
      {
        // The shared slot is cleared on every path, while Service._selectedLibrary keeps its
        // reference.
        Service._selectedSlot = null;
      }



    }

  }
}
