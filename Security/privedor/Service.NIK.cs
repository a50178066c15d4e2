/*
 * Reads and writes authorization data and seal images stored as PKCS#11 data objects on a token,
 * and returns results as JSON strings built from `TorbeRio.Return` or `UtcResult`. Most readers
 * call `GetKeyInfoWithOutLogout(pin)`, which returns a list whose element 0 is the token's data
 * objects and element 1 is its token info. They then pick the object labelled "10", export it from
 * `_selectedSlot` and decrypt it with a key made from the token serial number plus
 * `UTCKEYTAG.utckey`. The public entry points end with `LogOutFromSlot` and `DisposeLibrary`; the
 * "WithOutLogOut" variants leave the session open for the caller. `DoAuthStrJSDL` builds the
 * encrypted authorization record and the attribute list needed to write it back as a data object.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Net.Pkcs11Admin;
using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.LowLevelAPI41;
using Net.Pkcs11Interop.LowLevelAPI80;
using Pridevio.Cores; //计算key函数
using Pridevio.Entities;//模型
using Pridevio.Utils;//数据转换
using TorbeRio; //枚举接口
using Newtonsoft.Json;
using Newtonsoft.Json.Linq; //做Json的
using NLog;
using System.IO;
using Pridevio.Utils.NLog;
using System.Drawing;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;
using ObjectAttribute = Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute;

namespace privedor
{
  internal partial class Service
  {
    /// <summary>
    /// Returns two seal images from the one stored under id "12": a full-size copy and a copy
    /// scaled to the given percentages. Any non-success reply from `GetAllSeal` is passed through
    /// unchanged.
    /// </summary>
    public string GetZoomSealImage(string pin, int xPercent = 44, int yPercent = 44)
    {
      string resultJson = GetAllSeal(pin);
      TorbeRio.Return retn = new TorbeRio.Return();
      int x = 44;
      int y = 44;
      // Only the seal entry with this id is used as the source image; other entries from
      // `GetAllSeal` are ignored.
      string picidid = "12";
      // The parameters always replace the 44 defaults above, so the defaults only matter through
      // the optional parameter values.
      x = xPercent;
      y = yPercent;
      List<UtcESeal> listseal = new List<UtcESeal>();
      UtcResult<List<UtcESeal>> r = UTCFn.DeserializeJson<UtcResult<List<UtcESeal>>>(resultJson);
      UTCServices errObj = new UTCServices();
      string code = r.Code;
      string str_pic = "";
      // `r.Code` must be "0" for the seal list to be usable; for example, a code of "1" returns
      // `resultJson` verbatim at the else branch.
      if (code.Equals("0"))
      {
        try
        {
          // `Find` returns the first entry whose `Id` matches, or null when none does; null is
          // reported as `E0x03000002`.
          UtcESeal zalnelio = r.Result.Find(
            delegate (UtcESeal p) { return p.Id == picidid; });
          if (zalnelio == null)
          {
            retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000002));
            logger.Error("钥匙中查找不到签子图片");
            return UTCFn.SerializeToJson(retn);
          }
          str_pic = zalnelio.Value;
          if (str_pic == null || str_pic.Equals(""))
          {
            retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000002));
            logger.Error("有签字所属区域，但是没数据");
            return UTCFn.SerializeToJson(retn);
          }
          // The stored value is base64 text; malformed base64 throws `FormatException`, which the
          // catch below turns into an error JSON.
          MemoryStream mss = new System.IO.MemoryStream(Convert.FromBase64String(str_pic));
          // The same stream feeds both resizes: the first uses the caller's percentages, the
          // second uses 100/100 for the full-size copy.
          System.Drawing.Bitmap bmps = UTConvert.ZoomBitMap(mss, x, y);
          System.Drawing.Bitmap bmps2 = UTConvert.ZoomBitMap(mss, 100, 100);
          string b64str1 = string.Empty;
          string b64str2 = string.Empty;

          // Trial builds encode through `AndStrToPic`, and other builds through plain base64
          // conversion, so output content depends on the build flag.
          if (UECfgs.IsTrialVer)
          {
            b64str1 = UTConvert.AndStrToPic(bmps);
            b64str2 = UTConvert.AndStrToPic(bmps2);
          }
          else
          {
            b64str1 = UTConvert.GetBase64FromImage(bmps);
            b64str2 = UTConvert.GetBase64FromImage(bmps2);
          }

          // The output ids are fixed: "12" carries the 100% image and "11" the scaled one, and
          // they are added in that order.
          UtcESeal seal = new UtcESeal();
          seal.Id = "12";
          seal.Name = "签字二";
          seal.Value = b64str2;

          UtcESeal seal1 = new UtcESeal();
          seal1.Id = "11";
          seal1.Name = "签字一";
          seal1.Value = b64str1;

          listseal.Add(seal);
          listseal.Add(seal1);
          return UTCFn.SerializeToJson(new UtcResult<List<UtcESeal>>() { Result = listseal, Code = "0" });
        }
        catch (Exception ex)
        {
          logger.Error(ex.ToString());
          // `HandleException` builds the error JSON and fills `retn`; the logged stack trace is
          // the only extra detail kept.
          return errObj.HandleException(ex, out retn);
        }
      }
      else
      {
        return resultJson;
      }
    }
    /// <summary>
    /// 获取授权信息
    /// </summary>
    /// <returns></returns>
    public string getKeyAuthorization(string pin)
    {
      // Wraps `GetKeyAuthWithOutLogOut` and always logs out and releases the library afterwards,
      // even after a successful return.
      string jsonres = "";
      try
      {
        //初始化login
        jsonres = GetKeyAuthWithOutLogOut(pin); //res是json格式字符串，需要反序序列化json成模型
        // The finally block still runs after this return, so the token session is closed before
        // the caller sees the JSON.
        return jsonres;
      }
      catch (Exception ex)
      {
        logger.Error(ex);
      }
      finally
      {
        LogOutFromSlot();
        DisposeLibrary();
      }
      // Only reached after an exception was logged and swallowed, in which case the result is an
      // empty string rather than JSON.
      return jsonres;
    }
    /// <summary>
    /// 获取授权信息,没有登出
    /// </summary>
    /// <returns></returns>
    public string GetKeyAuthWithOutLogOut(string pin)
    {
      //定义返回模型
      TorbeRio.Return retn = new TorbeRio.Return();
      UTCServices errObj = new UTCServices();
      List<object> listall = new List<object>();
      try
      {
        // `listall` is positional: index 0 is expected to be a `List<Pkcs11DataObjectInfo>` and
        // index 1 a `Pkcs11TokenInfo`, as the overload below casts them.
        listall = GetKeyInfoWithOutLogout(pin);//GetAttributes
      }
      catch (Exception e)
      {
        return errObj.HandleException(e, out retn);
      }
      // Delegates to the overload that does the search and decryption, leaving the session open.
      return GetKeyAuthWithOutLogOut(pin, listall);
    }
    /// <summary>
    /// Same flow as `getKeyAuthorization`, but routed to the test variant that returns the
    /// decrypted plaintext instead of a parsed JSON object.
    /// </summary>
    public string TestGetKeyAuthorization(string pin)
    {
      string jsonres = "";
      try
      {
        //初始化login
        jsonres = TestGetKeyAuthWithOutLogOut(pin); //res是json格式字符串，需要反序序列化json成模型
        return jsonres;
      }
      catch (Exception ex)
      {
        logger.Error(ex);
      }
      finally
      {
        LogOutFromSlot();
        DisposeLibrary();
      }
      return jsonres;
    }
    /// <summary>
    /// 获取授权信息,没有登出
    /// </summary>
    /// <returns></returns>
    internal string TestGetKeyAuthWithOutLogOut(string pin)
    {
      TorbeRio.Return retn = new TorbeRio.Return();
      UTCServices errObj = new UTCServices();
      List<object> listall = new List<object>();
      try
      {
        listall = GetKeyInfoWithOutLogout(pin);//GetAttributes
      }
      catch (Exception e)
      {
        return errObj.HandleException(e, out retn);
      }
      // The test overload returns the raw decrypted record text on success, not a `Return` JSON.
      return TestGetKeyAuthWithOutLogOut(pin, listall);
    }

    /// <summary>
    /// 获取授权信息,没有登出
    /// </summary>
    /// <returns></returns>
    public string GetKeyAuthWithOutLogOut(string pin, List<object> listall)
    {
      //定义返回模型
      TorbeRio.Return retn = new TorbeRio.Return();
      // `errcd` is only used to add a fixed code's text to the log line when exporting fails.
      CKR errcd = (CKR)1000;
      UTCServices errObj = new UTCServices();
      // The pin is checked before the token data is touched; an empty or null pin yields
      // `E0x03000001`.
      if ((pin == null) || (pin.Equals("")))
      {
        retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
        return JsonConvert.SerializeObject(retn);
      }
      try
      {
        //获取p11DOI
        var p11Doilist = (List<Pkcs11DataObjectInfo>)listall[0];
        // A cast failure or a too-short `listall` throws and is handled by the outer catch, not by
        // these null checks.
        if (p11Doilist == null)
        {
          retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000036));
          logger.Error(JsonConvert.SerializeObject(retn));
          return JsonConvert.SerializeObject(retn);
        }
        //获取TokenInfo
        var tk = (Pkcs11TokenInfo)listall[1];
        if (tk == null)
        {
          retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000035));
          logger.Error(JsonConvert.SerializeObject(retn));
          return JsonConvert.SerializeObject(retn);
        }
        //定义变量标签的值
        string strlable = null;
        byte[] btvalue = null;
        Boolean findAuth = false;
        logger.Info("p11doi的元素个数" + p11Doilist.Count.ToString());
        foreach (Pkcs11DataObjectInfo p11doi in p11Doilist)
        {
          string ckalabel = "";
          ckalabel = p11doi.CkaLabel;
          logger.Info("CkaApplication:" + p11doi.CkaApplication + "，CkaLabel：" + ckalabel);
          // The authorization object is recognised by label "10", with or without a trailing NUL
          // as some tokens store it. The first match ends the method either way.
          if (p11doi != null && ckalabel != null && (ckalabel.Equals("10\0") || ckalabel.Equals("10")))
          {
            findAuth = true;
            try
            {
              // Export failures end the method with `E0x03000007`; the stack trace goes to the log
              // alongside the `errcd` text.
              _selectedSlot.ExportDataObject(p11doi, out strlable, out btvalue);
            }
            catch (Exception e)
            {
              retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000007));
              logger.Error(errObj.index(errcd) + "||" + e.ToString());
              return JsonConvert.SerializeObject(retn);
            }
            if (btvalue != null && !btvalue.Equals(""))
            {
              //解密
              string writevalue = System.Text.Encoding.UTF8.GetString(btvalue);
              // The decryption key is the token serial number concatenated with
              // `UTCKEYTAG.utckey`, so a record only decrypts on the token it was written for.
              string kkk = tk.SerialNumber + UTCKEYTAG.utckey;

              byte[] allres = UTCEnDe.UTCDecryptString(writevalue, kkk);
              // The plaintext is decoded with the system default encoding, matching
              // `Encoding.Default` used when `DoAuthStrJSDL` encrypts it.
              writevalue = System.Text.Encoding.Default.GetString(allres);
              logger.Error(writevalue.ToString());
              writevalue = writevalue.Replace("\r\n", "");
              // CRLFs are removed first so the fields split on the "--END--" separators carry no
              // line breaks.
              string[] textinfos = StringOperator.split(writevalue, "--END--", true);
              // Only records splitting into 9, 11 or 12 fields are accepted; any other count
              // returns `E0x03000040`.
              if (textinfos.Length != 11 && textinfos.Length != 9 && textinfos.Length != 12)
              {
                retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000040));
                return JsonConvert.SerializeObject(retn);
              }
              JObject obj = new JObject();
              string strTommddhhmmss = "";
              string eTommddhhmmss = "";
              // Fields 4 and 5 are the start and end times. When both contain "-" they are used as
              // they are; otherwise both go through `Time2DateS`. The result is joined as
              // "start|end", or left empty when either field is empty.
              if ((!textinfos[4].Equals("")) && (!textinfos[5].Equals("")))
              {
                if ((textinfos[4].Contains("-")) && (textinfos[5].Contains("-")))
                {
                  strTommddhhmmss = textinfos[4];
                  eTommddhhmmss = textinfos[5];
                  obj.Add("authTime", strTommddhhmmss + "|" + eTommddhhmmss);
                }
                else
                {
                  strTommddhhmmss = StringOperator.Time2DateS(textinfos[4]);
                  eTommddhhmmss = StringOperator.Time2DateS(textinfos[5]);
                  obj.Add("authTime", strTommddhhmmss + "|" + eTommddhhmmss);
                }
              }
              else
              {
                obj.Add("authTime", "");
              }
              // Field 7 holds pipe-separated ids. With 12 or more fields, field 10 is appended:
              // for example, field 7 "A|B" and field 10 "C" give authName "A|B|C".
              if (textinfos.Length >= 12)
              {
                obj.Add("authName", textinfos[7] + "|" + textinfos[10]);
              }
              else
              {
                obj.Add("authName", textinfos[7]);
              }
              // Success reply: code "0", a JSON object with `authTime` and `authName`, and no
              // message.
              retn.Result = obj;
              retn.Code = "0";
              retn.Message = null;
              return JsonConvert.SerializeObject(retn);
            }
            else
            {
              retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000002));
              return JsonConvert.SerializeObject(retn);
            }
          }
        }
        //循环之外
        if (!findAuth)
        {
          // No object labelled "10" exists on the token, so `E0x03000024` is returned.
          retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000024));
          logger.Error(JsonConvert.SerializeObject(retn));
          return JsonConvert.SerializeObject(retn);
        }
      }
      catch (Exception e)
      {
        return errObj.HandleException(e, out retn);
      }
      return JsonConvert.SerializeObject(retn);
    }

    /// <summary>
    /// 获取授权信息,没有登出
    /// </summary>
    /// <returns></returns>
    internal string TestGetKeyAuthWithOutLogOut(string pin, List<object> listall)
    {
      //定义返回模型
      UTCServices errObj = new UTCServices();
      TorbeRio.Return retn = new TorbeRio.Return();
      // Same validation and search as `GetKeyAuthWithOutLogOut(pin, listall)`; only the success
      // path differs.
      CKR errcd = (CKR)1000;
      if ((pin == null) || (pin.Equals("")))
      {
        retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
        return JsonConvert.SerializeObject(retn);
      }
      try
      {
        //获取p11DOI
        var p11Doilist = (List<Pkcs11DataObjectInfo>)listall[0];
        if (p11Doilist == null)
        {
          retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000036));
          logger.Error(JsonConvert.SerializeObject(retn));
          return JsonConvert.SerializeObject(retn);
        }
        //获取TokenInfo
        var tk = (Pkcs11TokenInfo)listall[1];
        if (tk == null)
        {
          retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000035));
          logger.Error(JsonConvert.SerializeObject(retn));
          return JsonConvert.SerializeObject(retn);
        }
        //定义变量标签的值
        string strlable = null;
        byte[] btvalue = null;
        Boolean findAuth = false;
        logger.Info("p11doi的元素个数" + p11Doilist.Count.ToString());
        foreach (Pkcs11DataObjectInfo p11doi in p11Doilist)
        {
          string ckalabel = "";
          ckalabel = p11doi.CkaLabel;
          logger.Info("CkaApplication:" + p11doi.CkaApplication + "，CkaLabel：" + ckalabel);
          if (p11doi != null && ckalabel != null && (ckalabel.Equals("10\0") || ckalabel.Equals("10")))
          {
            findAuth = true;
            try
            {
              _selectedSlot.ExportDataObject(p11doi, out strlable, out btvalue);
            }
            catch (Exception e)
            {
              retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000007));
              logger.Error(errObj.index(errcd) + "||" + e.ToString());
              return JsonConvert.SerializeObject(retn);
            }
            if (btvalue != null && !btvalue.Equals(""))
            {
              //解密
              string writevalue = System.Text.Encoding.UTF8.GetString(btvalue);
              // Uses the same key derivation and default-encoding decode as the non-test overload.
              string kkk = tk.SerialNumber + UTCKEYTAG.utckey;
              byte[] allres = UTCEnDe.UTCDecryptString(writevalue, kkk);
              writevalue = System.Text.Encoding.Default.GetString(allres);
              writevalue = writevalue.Replace("\r\n", "");
              logger.Error("+++++++++++:");
              logger.Error(writevalue);
              logger.Error("+++++++++++");
              // Returns the decrypted record with CRLFs removed and without splitting or
              // validating its fields.
              return writevalue;
            }
            else
            {
              retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000002));
              return JsonConvert.SerializeObject(retn);
            }
          }
        }
        //循环之外
        if (!findAuth)
        {
          retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000024));
          logger.Error(JsonConvert.SerializeObject(retn));
          return JsonConvert.SerializeObject(retn);
        }
      }
      catch (Exception e)
      {
        return errObj.HandleException(e, out retn);
      }
      return JsonConvert.SerializeObject(retn);
    }
    /// <summary>
    /// 获取授权信息
    /// </summary>
    /// <returns></returns>
    public string GetLisence(string pin)
    {
      //定义返回模型
      TorbeRio.Return retn = new TorbeRio.Return();
      CKR errcd = (CKR)1000;
      UTCServices errObj = new UTCServices();
      // Checks whether the decrypted authorization record contains either of two fixed header
      // strings. The token session is always closed in the finally block.
      if ((pin == null) || (pin.Equals("")))
      {
        retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
        return JsonConvert.SerializeObject(retn);
      }
      try
      {
        //初始化login
        var listall = new List<object>();
        // `GetKeyInfoWithOutLogout` is called inside the try so that its exceptions become an
        // error JSON while the finally still logs out.
        listall = GetKeyInfoWithOutLogout(pin); //GetAttributes

        //获取p11DOI
        var p11Doilist = (List<Pkcs11DataObjectInfo>)listall[0];
        if (p11Doilist == null)
        {
          // A null object list is reported here as `E0x03000001`, the same code used for an empty
          // pin.
          retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
          logger.Error(JsonConvert.SerializeObject(retn));
          return JsonConvert.SerializeObject(retn);
        }
        //获取TokenInfo
        var tk = (Pkcs11TokenInfo)listall[1];
        if (tk == null)
        {
          retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000035));
          logger.Error(JsonConvert.SerializeObject(retn));
          return JsonConvert.SerializeObject(retn);
        }
        //定义变量标签的值
        string strlable = null;
        byte[] btvalue = null;
        Boolean findAuth = false;
        logger.Info("p11doi的元素个数" + p11Doilist.Count.ToString());
        foreach (Pkcs11DataObjectInfo p11doi in p11Doilist)
        {
          string ckalabel = "";
          ckalabel = p11doi.CkaLabel;
          logger.Info("CkaApplication:" + p11doi.CkaApplication + "，CkaLabel：" + ckalabel);
          if (p11doi != null && ckalabel != null && (ckalabel.Equals("10\0") || ckalabel.Equals("10")))
          {
            findAuth = true;
            try
            {
              _selectedSlot.ExportDataObject(p11doi, out strlable, out btvalue);
            }
            catch (Exception e)
            {
              // Unlike the other readers, an export failure only records `E0x03000007` and does
              // not return. Checking `btvalue` afterwards decides what happens next.
              retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000007));
              logger.Error(errObj.index(errcd) + "||" + e.ToString());
            }
            if (btvalue != null && !btvalue.Equals(""))
            {
              _selectedSlot.ExportDataObject(p11doi, out strlable, out btvalue);
              //解密
              string writevalue = System.Text.Encoding.UTF8.GetString(btvalue);

              string kkk = tk.SerialNumber + UTCKEYTAG.utckey;
              byte[] allres = UTCEnDe.UTCDecryptString(writevalue, kkk);
              writevalue = System.Text.Encoding.Default.GetString(allres);
              writevalue = writevalue.Replace("\r\n", "");
              // Code is "0" whenever decryption succeeds. The header check decides only the
              // `Result` string: "true" when either header is present, and another string
              // otherwise.
              retn.Code = "0";
              if (writevalue.Contains("恒信电子签章系统 - Liwenbo - 2004") || writevalue.Contains("恒信电子签章系统 - UTCLisence - 2004"))
              {
                retn.Result = "true";
              }
              else
              {
                retn.Result = "fasle";
              }

              return JsonConvert.SerializeObject(retn);
            }

            else
            {
              retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000002));
            }
          }
        }
        if (!findAuth)
        {
          // With no authorization object, `retn` holds `E0x03000024` and is serialised after the
          // finally block.
          retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000024));
          logger.Error(JsonConvert.SerializeObject(retn));
        }
      }
      catch (Exception e)
      {
        return errObj.HandleException(e, out retn);
      }
      finally
      {
        LogOutFromSlot();
        DisposeLibrary();
      }
      return JsonConvert.SerializeObject(retn);
    }
    /// <summary>
    /// 获取证书容器
    /// "\\\\.\\GemSCR Contact ICC Reader 0 (FALSE)\\AAF5e1a6SMC"
    /// </summary>
    /// <param name="length"></param>
    /// <param name="csp"></param>
    /// <param name="alg"></param>
    /// <returns></returns>
    public string GetCertCon(string length,string csp,string alg)
    {
      // Returns a container name after setting the CSP info and then the key algorithm; each step
      // must succeed before the next runs. Failures return code "1" with a message.
      Return newReturn = new Return();
      // All three arguments must be non-empty according to `StringOperator.isNoEmpty`; otherwise
      // the reply is a parameter error.
      if (StringOperator.isNoEmpty(length, csp, alg))
      {
        try
        {
          // The version, permission and chain-check results are only logged; they do not affect
          // the outcome.
          string ver = CFCA_GetVersion();
          bool permiss = CFCA_HavePermissiontoGenerateKeyPair();
          bool cet = CFCA_CheckCertificateChain();
          logger.Error("版本号："+ver+ "一："+ permiss.ToString()+ "二：" + cet.ToString());
          // `length` must parse as an integer. For example, "abc" makes `Convert.ToInt32` throw,
          // and the catch returns code "1" with the exception text.
          if (CFCA_SetCSPInfo(Convert.ToInt32(length), csp))
          {
            if (CFCA_SetKeyAlgorithm(alg))
            {
              // A null or empty container name counts as failure, even though every set call
              // succeeded.
              string str = CFCA_GetContainer();
              if ((str != null) && (!"".Equals(str)))
              {
                newReturn.Code = "0";
                newReturn.Result = str;
              }
              else
              {
                newReturn.Code = "1";
                newReturn.Message = "获取证书容器名称失败";
              }
            }
            else
            {
              newReturn.Code = "1";
              newReturn.Message = "设置密钥算法错误";
            }
          }
          else
          {
            newReturn.Code = "1";
            newReturn.Message = "设置CSP错误";
          }
        }
        catch(Exception e)
        {
          newReturn.Code = "1";
          newReturn.Message = e.ToString();
        }
      }
      else
      {
        newReturn.Code = "1";
        newReturn.Message = "参数错误";
      }
      
      return JsonConvert.SerializeObject(newReturn);
    }
    /// <summary>
    /// 判断key下印章是否为空
    /// </summary>
    /// <param name="pin"></param>
    /// <returns></returns>
    public string hasValidPic(string pin)
    {
      //定义返回模型
      TorbeRio.Return retn = new TorbeRio.Return();
      // Returns "success" as soon as any data object not labelled "10" has a non-empty exported
      // value, which means the token holds at least one seal image.
      UTCServices errObj = new UTCServices();
      if ((pin == null) || (pin.Equals("")))
      {
        retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
        return JsonConvert.SerializeObject(retn);
      }
      try
      {
        //定义变量标签的值
        string label = null;
        byte[] labelvalue = null;
        List<Pkcs11DataObjectInfo> p11Doilist = null;
        //初始化login
        var listall = new List<object>();
        // Only element 0 (the data objects) is needed here; the token info at index 1 is not read.
        listall = GetKeyInfoWithOutLogout(pin); //GetAttributes
        //获取p11DOIn
        p11Doilist = (List<Pkcs11DataObjectInfo>)listall[0];
        if (p11Doilist == null)
        {
          retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000001));
          logger.Error(JsonConvert.SerializeObject(retn));
          return JsonConvert.SerializeObject(retn);
        }
        logger.Info("p11doi的元素个数" + p11Doilist.Count.ToString());
        foreach (Pkcs11DataObjectInfo p11doi in p11Doilist)
        {
          string ckalabel = "";
          ckalabel = p11doi.CkaLabel;
          logger.Info("CkaApplication:" + p11doi.CkaApplication + "，CkaLabel：" + ckalabel);
          // The authorization object labelled "10" is skipped, so it never counts as a seal image.
          if (!ckalabel.Equals("10") && !ckalabel.Equals("10\0"))
          {
            string labelvalueStr = "";
            try
            {
              _selectedSlot.ExportDataObject(p11doi, out label, out labelvalue);

            }
            catch (Exception e)
            {
              retn = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000007));
              // The failure is logged and recorded in `retn`, and the loop goes on to decode
              // `labelvalue`.
              logger.Error("读出印章图片byte[]时抛出异常||" + e.ToString());
            }
            labelvalueStr = System.Text.Encoding.UTF8.GetString(labelvalue);
            if (labelvalueStr != null && labelvalueStr.Length > 0)
            {
              // The first object with data ends the search; later objects are not exported.
              retn.Code = "0";
              retn.Result = "success";
              retn.Message = null;
              return JsonConvert.SerializeObject(retn);
            }
          }
        }
      }
      catch (Exception e)
      {
        return errObj.HandleException(e, out retn);
      }
      finally
      {
        LogOutFromSlot();
        DisposeLibrary();
      }
      // Reached when no seal object had data. `retn` is then either the default `Return` or the
      // last recorded export error.
      return JsonConvert.SerializeObject(retn);
    }
    /// <summary>
    /// 设置授权信息
    /// </summary>
    /// <param name="pin"></param>
    /// <param name="type"></param>
    /// <param name="term"></param>
    /// <returns></returns>
    public string SetAuthInfo(string pin, string type, string term)
    {
      return null;
    }
    /// <summary>
    /// 根据授权字符串，返回Label，value的集合
    /// </summary>
    /// <param name="authStr"></param>
    ///   <param name="isNotEmptyAuth">为true表示已经认证过了</param>
    /// <returns></returns>
    public List<ObjectAttribute> DoAuthStrJSDL(Net.Pkcs11Admin.Pkcs11DataObjectInfo pdi
      , string keyID, string authStr, string KidAndUTCkey, bool isNotEmptyAuth
      , bool addTime
      , string startTime, string endTime
      , bool needDel
      , string delProID
      , bool needAdd
      , string addProID
      , bool needReset
      , string reSetProID,
         bool needDelNew
      , string delNewProID
      )
    {
      // Builds the plaintext authorization record, encrypts it with `KidAndUTCkey`, and returns
      // the attribute list for a new data object labelled from `valueobj`. When an existing record
      // is updated, the old object `pdi` is deleted from the token. The caller is expected to
      // create the new object from the returned attributes.
      string[] textinfos = null;
      StringBuilder textadd = new StringBuilder();
      string encstr = "";
      // With an existing authorization, `authStr` must already be decrypted plaintext, because it
      // is split directly on "--END--".
      if (isNotEmptyAuth) //如果已经认证过，先做解密过程，再设置到新的授权结构体中进去
      {
        textinfos = StringOperator.split(authStr, "--END--", true);
        // Uses the same 9/11/12 field-count rule as the reader, but throws instead of returning an
        // error JSON.
        if (textinfos.Length != 11 && textinfos.Length != 9 && textinfos.Length != 12)
        {
          throw new Exception("请先删除原来的授权，并重新授权");
        }
        // With `addTime`, fields 4 and 5 are replaced as given, without any format conversion.
        if (addTime)
        {
          textinfos[4] = startTime;
          textinfos[5] = endTime;
        }
        if (needDel)
        {
          if ((textinfos[7] != null) && (!textinfos[7].Equals("")))
          {
            // Removes every id listed in `delProID` from the pipe-separated field 7. For example,
            // "A|B|C" with "B" becomes "A|C"; ids not present in field 7 are ignored.
            string[] oldPid = textinfos[7].Split('|');
            string[] newOldPid = delProID.Split('|');
            System.Collections.ArrayList alist = new System.Collections.ArrayList();
            for (int i = 0; i < oldPid.Length; i++)
            {
              bool isTrueEqual = false;
              for (int j = 0; j < newOldPid.Length; j++)
              {
                if (oldPid[i].Equals(newOldPid[j]))
                {
                  isTrueEqual = true;
                  break;
                }
              }
              if (!isTrueEqual)
              {
                alist.Add(oldPid[i]);
              }
            }
            string[] result = (string[])alist.ToArray(typeof(string));
            textinfos[7] = string.Join("|", result);
          }
        }
        // The steps run in order: time, delete, add, reset. A reset therefore overrides whatever
        // delete and add produced in field 7.
        if (needAdd)
        {
          if (!addProID.Equals(""))
          {
            // New ids are appended with a pipe, then duplicates are removed below. For example,
            // "A|C" plus "C|D" becomes "A|C|C|D" and then "A|C|D", keeping first-seen order.
            textinfos[7] += ("|" + addProID);
          }
          try
          {
            if (textinfos[7].Contains("|"))
            {
              string[] textinfo = textinfos[7].Split('|');
              System.Collections.Generic.List<string> palist = new System.Collections.Generic.List<string>();
              foreach (string item in textinfo)
              {
                if (!palist.Contains(item))
                {
                  palist.Add(item);
                }
              }
              string res = "";
              if (palist.Count > 1)
              {
                foreach (string item in palist)
                {
                  res += (item + "|");
                }
              }
              if (res.EndsWith("|"))
              {
                res = res.Substring(0, res.Length - 1);
              }
              if (res.StartsWith("|"))
              {
                res = res.Substring(1, res.Length - 1);
              }
              textinfos[7] = res;
            }
          }
          catch (Exception e)
          {
            throw e;
          }
        }
        // A reset replaces the whole id list with `reSetProID`.
        if (needReset)
        {
          textinfos[7] = reSetProID;
        }
        // The rewritten record always takes this header, the caller's `keyID` and "1" as its first
        // three fields. It carries over fields 3 to 8 from the old record, and adds a final "0"
        // field. Every field is followed by an "--END--" separator line.
        textadd.Append("恒信电子签章系统 - Liwenbo - 2004" + "\r\n");

        textadd.Append("--END--" + "\r\n");
        textadd.Append(keyID + "\r\n");

        textadd.Append("--END--" + "\r\n");
        textadd.Append("1" + "\r\n");

        textadd.Append("--END--" + "\r\n");
        textadd.Append(textinfos[3] + "\r\n");

        textadd.Append("--END--" + "\r\n");
        textadd.Append(textinfos[4] + "\r\n");

        textadd.Append("--END--" + "\r\n");
        textadd.Append(textinfos[5] + "\r\n");

        textadd.Append("--END--" + "\r\n");
        textadd.Append(textinfos[6] + "\r\n");

        textadd.Append("--END--" + "\r\n");
        textadd.Append(textinfos[7] + "\r\n");

        textadd.Append("--END--" + "\r\n");
        textadd.Append(textinfos[8] + "\r\n");

        textadd.Append("--END--" + "\r\n");
        try
        {
          textadd.Append("0" + "\r\n");
        }
        catch (Exception e)
        {
          textadd.Append("0" + "\r\n");
          logger.Error("没有第【9】个元素,新加了一个：" + e.ToString());
        }
        textadd.Append("--END--" + "\r\n");
        
        // Reset and delete-new are mutually exclusive; asking for both throws before anything is
        // encrypted or deleted.
        if (needReset & needDelNew)
        {
          throw new Exception("cannot reset new pro when del new pro");
        }
        // With `needDelNew`, one extra empty field and separator are appended after the "0" field.
        if (needDelNew)
        {
          textadd.Append("" + "\r\n");
          textadd.Append("--END--" + "\r\n");
        }
        // Encryption uses `Encoding.Default` bytes, matching the default-encoding decode in the
        // reader methods.
        encstr = UTCEnDe.UTCEncryptString(Encoding.Default.GetBytes(textadd.ToString()), KidAndUTCkey);

        // The old authorization object is deleted only after the new record has been encrypted, so
        // an encryption failure leaves it on the token.
        UTCKey.DeleteObjectFormKey(_selectedSlot, pdi);
      }
      else if (!isNotEmptyAuth)//首次授权
      {
        // First-time template: field 2 is "1", field 3 "ALL", field 6 "0" and field 9 "0", and the
        // other slots are empty unless time or ids are supplied.
        string[] text = new string[] { "1", "ALL", "", "", "0", "", "", "0", string.Empty };
        string starttime = "";
        string endtime = "";
        string pid = "";

        //目标是拿出攫取到的数据，和本次授权数据拿出来
        if (addTime)
        {
          starttime = startTime;
          endtime = endTime;
        }
        // An empty `addProID` leaves the id field empty, and a reset id overrides any added id.
        if (needAdd)
        {
          if (!addProID.Equals(""))
          {
            pid = addProID;
          }
        }
        if (needReset)
        {
          pid = reSetProID;
        }
        textadd.Append("恒信电子签章系统 - Liwenbo - 2004" + "\r\n");
        textadd.Append("--END--" + "\r\n");
        textadd.Append(keyID + "\r\n");
        textadd.Append("--END--" + "\r\n");
        textadd.Append(text[0] + "\r\n");
        textadd.Append("--END--" + "\r\n");
        textadd.Append(text[1] + "\r\n");
        textadd.Append("--END--" + "\r\n");
        textadd.Append(starttime + "\r\n");
        textadd.Append("--END--" + "\r\n");
        textadd.Append(endtime + "\r\n");
        textadd.Append("--END--" + "\r\n");
        textadd.Append(text[4] + "\r\n");
        textadd.Append("--END--" + "\r\n");
        textadd.Append(pid + "\r\n");
        textadd.Append("--END--" + "\r\n");
        textadd.Append(text[6] + "\r\n");
        textadd.Append("--END--" + "\r\n");
        textadd.Append(text[7] + "\r\n");
        textadd.Append("--END--" + "\r\n");
        textadd.Append(text[8] + "\r\n");
        textadd.Append("--END--" + "\r\n");
        // The first-time record has eleven fields: header, `keyID` and the nine template or
        // supplied values.
        encstr = UTCEnDe.UTCEncryptString(Encoding.Default.GetBytes(textadd.ToString()), KidAndUTCkey);
      }
      //执行到这里，下面内容没有问题，套路的
      List<ObjectAttribute> templist = new List<ObjectAttribute>();
      // The attribute definitions come from the shared `Pkcs11Admin` configuration and are paired
      // with `valueobj` by position only.
      ClassAttributesDefinition classAttrDef = Pkcs11Admin.Instance.Config.DataObjectAttributes;
      string valueString = null;
      string nameString = null;
      #region oidvalue
      // Positional values for the common attributes, with the encrypted record last. If the
      // configuration has more than eight common attributes, indexing past the end throws.
      object[] valueobj = new object[]{ CKO.CKO_DATA,"True",true,
        "False","10","utc","",encstr};

      int indexcount = 0;
      #endregion

      foreach (ClassAttribute classAttr in classAttrDef.CommonAttributes)
      {
        ObjectAttribute defObjAttr = StringUtils.GetDefaultAttribute(classAttr.Value,
          classAttr.CreateDefaultValue);

        StringUtils.GetAttributeNameAndValue(defObjAttr, out nameString,
          out valueString);
        // Each value is converted to a string and then to default-encoding bytes. For example, the
        // `CKO` entry becomes the bytes of its enum name.
        byte[] value = Encoding.Default.GetBytes(valueobj[indexcount].ToString());
        #region MyRegion


        // Some attributes get fixed values whatever their positional entry: token and private are
        // set true, and modifiable false.
        if ("CKA_TOKEN".Equals(nameString))
        {
          defObjAttr = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(defObjAttr.Type, true);
        }
        if ("CKA_PRIVATE".Equals(nameString))
        {
          defObjAttr = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(defObjAttr.Type, true);
        }

        if ("CKA_MODIFIABLE".Equals(nameString))
        {
          defObjAttr = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(defObjAttr.Type, false);
        }
        // Label and value take the bytes of whichever `valueobj` entry shares their position in
        // the configuration order.
        if ("CKA_LABEL".Equals(nameString))
        {
          defObjAttr = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(defObjAttr.Type, value);
        }
        if ("CKA_VALUE".Equals(nameString))
        {
          defObjAttr = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(defObjAttr.Type, value);
        }
        // The application attribute is always set to the string "utc", regardless of its
        // positional entry.
        if ("CKA_APPLICATION".Equals(nameString))
        {
          string applic = "utc";
          defObjAttr = new Net.Pkcs11Interop.HighLevelAPI.Pkcs11InteropFactories().ObjectAttributeFactory.Create(defObjAttr.Type, applic);
        }
        #endregion
        // Positions whose `valueobj` entry is an empty string are left out of the returned list;
        // with the array as written, that is index 6.
        if (!"".Equals(valueobj[indexcount]))
        {
          templist.Add(defObjAttr);
        }
        indexcount++;
      }
      if (templist != null)
        return templist;
      else
      {
        return null;
      }
    }
  }
}
