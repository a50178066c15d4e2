/*
 * Reads, checks and writes a licence record kept on a hardware key, either as a PKCS#11 data
 * object labelled "10" or as an SKF file named "10". On the read path, GetProIDNoLogOut finds the
 * labelled object and decrypts it with the token serial plus UTCKEYTAG.utckey. It then splits the
 * text on "--END--" into fields and fills a PridevioEAuth. ChkProID passes those values through
 * the ChkProBySer overloads to PRIDEVIORemote.CheckUkeyProjAuth and maps the returned code to an
 * error or success result. The writers SetAllLic, SetLicTime and SetProLic replace the labelled
 * object through sers.DoAuthStr and PRIDEVIOKey. Several methods read or reassign the static
 * privedor.Service._selectedSlot, so the slot they act on depends on earlier calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using PriveDor;
using Pridevio.Entities;
using Pridevio.Utils.NLog;
using Pridevio.Utils;
using PriveDor.Skf;
using PriveDor.Skf.API;
using TorbeRio;
using static Pridevio.Entities.UtcErrs;
using static Pridevio.Entities.GlobalVars;
using PridevioResult = Pridevio.Entities.UtcResult;
using PRIDEVIOKey = Pridevio.Cores.UTCKey;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using PridevioEAuth = Pridevio.Entities.UtcEAuth;
using ObjectAttribute = Net.Pkcs11Interop.HighLevelAPI.IObjectAttribute;

namespace Pridevio.Cores
{
    class PRIDEVIOAuth
    {
        /// <summary>
        /// Per-instance helper whose DoAuthStr builds the attribute list for every label-"10"
        /// object the writer methods create, so only instance methods can write licences.
        /// </summary>
        PRIDEVIOServices sers = new PRIDEVIOServices();
        /// <summary>
        /// Single shared logger; most messages here, including non-errors, are written at Error
        /// level.
        /// </summary>
        private static NLogger logger = NLogger.GetInstance();
        /// <summary>
        /// Company name read from settings when the type is first used; WriteKeyAuth passes it as
        /// cname and ArePridevioCoAuth compares against it.
        /// </summary>
        public static string compname = PriveDor.PriveDor.Default.PRIDEVIOLicName;

        public static PridevioEAuth GetKeyAuth(string pin)
        {
            // A fresh, unauthorised entity is the fallback result; the empty catch below means any
            // failure returns whatever au holds at that moment.
            PridevioEAuth au = new PridevioEAuth();
            try
            {
                privedor.Service service = new privedor.Service();
                // The service returns JSON shaped as UtcResult<PridevioEAuth>; only a code
                // accepted by ValidRetCode lets its Result replace the fallback.
                var result = PRIDEVIOFn.DeserializeJson<UtcResult<PridevioEAuth>>(service.GetKeyAuthWithOutLogOut(pin));
                if (PRIDEVIOFn.ValidRetCode(result.Code))
                {
                    au = result.Result;
                    if (!string.IsNullOrEmpty(au.AuthTime))
                    {
                        // AuthTime holds start and expiry separated by '|'; for "S|E", S becomes
                        // StartUnixTime and E becomes ExpireUnixTime.
                        var validTimes = UTConvert.ToArray(au.AuthTime, "|");
                        if (validTimes.Length > 0)
                        {
                            // IsAuth is set only when AuthTime is non-empty, so a record with a
                            // name but no time range stays unauthorised.
                            au.IsAuth = true;
                            au.StartUnixTime = UTConvert.ToUnixTime(validTimes[0]);
                            au.ExpireUnixTime = UTConvert.ToUnixTime(validTimes[1]);
                        }
                    }
                }
            }
            catch
            {
            }
            return au;
        }

        public static bool ChkKeyAuth(PridevioEAuth au)
        {
            // Starts false, so every early exit and any exception yields "not authorised".
            bool result = false;
            try
            {

                // Current Unix time in seconds; the check fails only when expiry is strictly
                // earlier, so an expiry equal to now still passes this step.
                int dates = UTConvert.ToUnixTime();
                if (au.ExpireUnixTime < dates)
                {
                    return false;
                }
                // A record with no AuthName is rejected before the ini file is read.
                if (string.IsNullOrEmpty(au.AuthName))
                {
                    return false;
                }
                // The ini setting decides whether the stored code is compared at all; any NeedAuth
                // value other than the exact text "yes" leaves result false.
                var needAuth = PRIDEVIOFn.ReadUtcekaciIniValue("PRIDEVIOAuthChk", "NeedAuth");
                if (needAuth == "yes")
                {
                    // Exact, case-sensitive comparison of the configured AuthCode with the name
                    // read from the key.
                    result = PRIDEVIOFn.ReadUtcekaciIniValue("PRIDEVIOAuthChk", "AuthCode") == au.AuthName;
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// 检查产品ID
        /// </summary>
        public PridevioResult ChkProID(string projectID, Pkcs11Slot _selectedSlot)
        {
            // Checks the slot can be read, reads the licence from the token without logging out,
            // splits its AuthName into old and new product IDs and delegates to the six-argument
            // ChkProID.
            PridevioResult ret = new PridevioResult();
            // Stays empty, so the delegated check always receives an empty domain name from this
            // overload.
            var domainname = "";
            try
            {
                // Error E0x03000036 is returned when the slot yields no data-object list at all,
                // before token info is read.
                if (_selectedSlot.ReadDataObjects() == null)
                {
                    ret = UTConvert.ToErrRet(ErrCode.E0x03000036);
                    logger.Error(ret.Message);
                    return ret;
                }
                // A null token info gives E0x03000035; the same two checks are repeated inside
                // GetProIDNoLogOut.
                if (_selectedSlot.ReadTokenInfo() == null)
                {
                    ret = UTConvert.ToErrRet(ErrCode.E0x03000035);
                    logger.Error(ret.Message);
                    return ret;
                }
                PridevioEAuth auther;
                // A failed read leaves auther with IsAuth false, so the read's own error result is
                // passed back unchanged to the caller.
                PridevioResult rets = GetProIDNoLogOut(_selectedSlot, out auther);
                if (auther == null || !auther.IsAuth)
                {
                    return rets;

                }
                var au = auther.AuthName;
                var starttime = auther.StartUnixTime;
                var endtime = auther.ExpireUnixTime;
                // AuthName is "old|new" or just "old"; "A|B" gives oldpro "A" and newpro "B", "A"
                // gives oldpro "A" and an empty newpro, and any third part is ignored.
                string[] pin = au.Split('|');
                string oldpro = string.Empty;
                string newpro = string.Empty;
                if (pin.Length == 1)
                {
                    oldpro = pin[0];
                }
                else
                {
                    oldpro = pin[0];
                    newpro = pin[1];
                }
                // Unix start and expiry are turned into strings here; the callee converts them to
                // dates before sending.
                ret = ChkProID(projectID, newpro, oldpro, starttime + "", endtime + "", domainname);
            }
            catch (Exception e)
            {
                logger.Error(e);
                // Any unexpected exception becomes the general error E0x03000000 carrying the
                // exception message.
                return UTConvert.ToErrRet(ErrCode.E0x03000000, e.Message);
            }
            return ret;
        }

        public PridevioResult ChkProID(string projectID, string newproID, string oldproid, string startTime, string endTime, string domainname)
        {
            // Returns a success result when the remote service answers "0" or when it cannot be
            // reached, otherwise an error chosen from the service's code.
            string hostName = "";
            PridevioResult result = new PridevioResult();
            string ret = string.Empty;
            try
            {
                hostName = PriveDor.PriveDor.Default.HostName;
                // Both parts must hold, so this shortcut is taken only when domainname is empty
                // and the configured HostName is also empty.
                if (string.IsNullOrEmpty(domainname) && hostName.Equals(domainname))
                {
                    ret = "0";
                }
                else
                {
                    // The remote check runs only when both global flags report a working network
                    // and a reachable server; in every other case ret is "0" and the method
                    // reports success.
                    if (GlobalVars.IsConnectNetwork)
                    {
                        if (IsConnectPridevioServer)
                        {
                            logger.Error("网络检测为互联网)");
                            // Start and end arrive as Unix-time text and are converted with
                            // Time2Date; projectID goes to the seven-argument overload unchanged
                            // because isencprojectcode keeps its default of true.
                            ret = ChkProBySer(projectID, privedor.StringOperator.Time2Date(startTime), privedor.StringOperator.Time2Date(endTime),
                                                            oldproid, newproID, domainname);
                        }
                        else
                        {
                            logger.Error("网络检测可能为企业内网");
                            ret = "0";
                        }
                    }
                    else
                    {
                        logger.Error("网络检测不通，可能为企业内网");
                        ret = "0";
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                logger.Error("检测是否为内网" + ex);
                ret = "0";
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                logger.Error("检测是否为内网（Socket）" + ex);
                ret = "0";
            }
            catch (Exception e) //other error
            {
                logger.Error(e.ToString());
                return UTConvert.ToErrRet(ErrCode.E0x03000000, e.Message);
            }
            // Maps the remote code: "304"→E0x03000023, "303"→E0x03000025, "301"→E0x03000020,
            // "-1"→E0x03000050, "0"→success. Any other text, including an empty string, gives
            // E0x03000017.
            if (ret.Equals("304"))
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000023);
                logger.Error(result.Message);
                return result;
            }
            else if (ret.Equals("303"))
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000025);
                logger.Error(result.Message);
                return result;
            }
            else if (ret.Equals("301"))
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000020);
                logger.Error(result.Message);
                return result;
            }
            else if (ret.Equals("-1"))
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000050);
                logger.Error(result.Message);
                return result;
            }
            else if (ret.Equals("0"))
            {
                return UTConvert.ToSuccessRet("success");
            }
            else
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000017);
                logger.Error(result.Message);
                return result;
            }
        }

        public string ChkProBySer(string pinCode, string projectcode)
        {
            // Fetches the key information list for the PIN and hands it to the three-argument
            // overload; exceptions from the service propagate to the caller.
            List<object> _proInfo = new List<object>();
            privedor.Service service = new privedor.Service();

            try
            {
                _proInfo = service.GetKeyInfoWithOutLogout(pinCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ChkProBySer(pinCode, projectcode, _proInfo);
        }

        public string ChkProBySer(string pinCode, string projectcode, List<object> listall)
        {
            try
            {
                // Gets the key's auth JSON for the given PIN and pre-read key info, then forwards
                // its time range and product IDs to the seven-argument remote check.
                privedor.Service service = new privedor.Service();
                string result = service.GetKeyAuthWithOutLogOut(pinCode, listall);
                string hostName = PriveDor.PriveDor.Default.HostName;
                string domainname = "";
                // With domainname null, the condition below is true but hostName.Equals(null) is
                // false, so the early "0" return is skipped and the service result is always
                // parsed.
                domainname = null;
                if (!"".Equals(domainname))
                {
                    if (hostName.Equals(domainname))
                    {
                        Pridevio.Entities.UTCEntity.chkold = "new";
                        return "0";
                    }
                }
                // Outer JSON carries Code, Message and Result, where Result is itself a JSON
                // string; a Code other than "0" throws with the service's Message.
                JObject resJson = (JObject)JsonConvert.DeserializeObject(result);
                string proStr = resJson["Result"].ToString();
                string errorRemind = resJson["Message"].ToString();
                if (!resJson["Code"].ToString().Equals("0"))
                {
                    logger.Error("获取签章数据失败：" + result);

                    throw new Exception(errorRemind);
                }
                JObject ety = (JObject)JsonConvert.DeserializeObject(proStr);
                string time = ety["authTime"].ToString();//验证是否超时的
                string val = ety["authName"].ToString();
                string projcode = string.Empty;
                string newProID = string.Empty;
                // A name with "||" has it replaced by '%' and is then split on '&'; "X||Y&Z" gives
                // projcode "X%Y" and newProID "Z". Without "||" both stay empty, which makes the
                // callee throw.
                if (val.Contains("||"))
                {
                    projcode = val.Replace("||", "%").Split('&')[0];
                    newProID = val.Replace("||", "%").Split('&')[1];
                }
                // authTime must be "before|after", e.g. "a|b" gives authBefor "a" and authAfter
                // "b"; a value without '|' throws a format exception.
                if (time.Contains("|"))
                {
                    string authBefor = time.Split('|')[0];
                    string authAfter = time.Split('|')[1];
                    logger.Error("authBefor:" + authBefor);
                    return ChkProBySer(projectcode, authBefor, authAfter, projcode, newProID, domainname);
                }
                else
                {
                    throw new Exception("数据格式不正确");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string ChkProBySer(string projectcode, string authBefor, string authAfter, string authName, string newProID, string domainname, bool isencprojectcode = true)
        {
            // Fixed reference time; only its comparison with the licence start decides whether the
            // old key is logged.
            string server_pridevio_now_time = "2019-01-25 00:00:00";

            string jsonValue = string.Empty;
            string platformcode = string.Empty;
            string platformoldcode = string.Empty;
            string str = string.Empty;
            Return _return = new Return();

            try
            {
                // At least one of the old name and the new product ID must be present, otherwise
                // nothing could be sent for verification.
                if (string.IsNullOrEmpty(authName) && string.IsNullOrEmpty(newProID)) //是否为空
                {
                    throw new Exception("钥匙不可以在该平台使用，签章数据为空");
                }
                DateTime date_now_time = DateTime.Now;
                DateTime dt_authBefor;
                DateTime dt_authAfter;
                try
                {
                    // Null or empty times, and text Convert.ToDateTime cannot parse, all end in
                    // the catch and are rethrown as one time-conversion message.
                    if (authBefor.Equals("") || authBefor == null || authAfter.Equals("") || authAfter == null)
                    {
                        throw new Exception("授权时间为空");
                    }
                    dt_authBefor = Convert.ToDateTime(authBefor);
                    dt_authAfter = Convert.ToDateTime(authAfter);
                }
                catch (Exception ex)
                {
                    logger.Error(ex.ToString());
                    throw new Exception("时间转换异常,请检查授权时间是否正确");
                }
                DateTime.Compare(dt_authAfter, date_now_time); //authAfter值表示授权结束时间

                DateTime dt_server_pridevio_now;
                try
                {
                    dt_server_pridevio_now = Convert.ToDateTime(server_pridevio_now_time);
                }
                catch (Exception ex)
                {
                    logger.Error(ex.ToString());
                    throw new Exception("时间转换异常");
                }
                // Negative when the licence start precedes the reference time; used only for
                // logging below.
                int result = DateTime.Compare(dt_authBefor, dt_server_pridevio_now);
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                var oldproid = string.Empty;
                try
                {
                    // A 128-character authName is sent unchanged. Any other non-empty value is
                    // RSA-encrypted with the test1 resource key, and an empty one leaves
                    // platformoldcode empty.
                    if (authName.Length==128)
                    {
                        platformoldcode = authName;
                    }
                    else
                    {
                        if (authName.Equals("") || authName == null)
                        {
                            logger.Error("老授权码是空");
                        }
                        else
                        {
                            oldproid = EnDeUtil.RsaEncrypt(authName, PriveDor.Properties.Resources.test1);
                        }
                        logger.Error("authName" + authName);
                        platformoldcode = oldproid;
                    }
                }
                catch (Exception ex)
                {
                    str = ex.ToString();
                    logger.Error("加密失败" + str);
                    throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
                }
                // Request body keys: platformoldcode, platformcode, projectcode and domainname,
                // each added once in this order.
                parameters.Add("platformoldcode", platformoldcode);
                if (result < 0)
                {
                    logger.Error("老的钥匙：" + oldproid);
                }
                string newpcode = "";
                try
                {
                    // An empty new ID sends an empty platformcode. A non-empty one is
                    // RSA-encrypted and also sets the static UTCEntity.chkold flag to "new".
                    if (string.IsNullOrEmpty(newProID))
                    {
                        logger.Error("新的授权ID是空：" + newProID);
                        newpcode = string.Empty;
                    }
                    else
                    {
                        newpcode = EnDeUtil.RsaEncrypt(newProID, PriveDor.Properties.Resources.test1);
                        Pridevio.Entities.UTCEntity.chkold = "new";
                    }
                    logger.Error("authName" + authName);
                }
                catch (Exception ex)
                {
                    // An encryption failure is reported as E0x03000023, the same code ChkProID
                    // uses for a remote "304".
                    _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000023));
                    logger.Error("加密失败" + ex.ToString());
                    throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
                }
                platformcode = newpcode;
                parameters.Add("platformcode", platformcode);
                // projectcode is encrypted here only when the caller says it is not encrypted yet;
                // with the default true it is sent as given.
                if (!isencprojectcode)
                {
                    projectcode = EnDeUtil.RsaEncrypt(projectcode, PriveDor.Properties.Resources.test1);
                }
                parameters.Add("projectcode", projectcode);
                // A null or empty domain is normalised to "" so the key is always present in the
                // request.
                if (domainname == null || domainname.Equals(""))
                {
                    parameters.Add("domainname", "");
                }
                else
                {
                    parameters.Add("domainname", domainname);
                }
                jsonValue = PRIDEVIORemote.CheckUkeyProjAuth(parameters);
                logger.Error("服务器结果是：" + jsonValue);
                // Only the Code field of the server's JSON reply is returned; ChkProID turns it
                // into an error or success.
                jsonValue = PRIDEVIOFn.DeserializeJson<PridevioResult>(jsonValue).Code;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return jsonValue;
        }

        public static PridevioResult GetProID(Pkcs11Slot _selectedSlot, out PridevioEAuth auther)
        {
            // Always logs out the slot and disposes the PKCS#11 library afterwards, whether the
            // read succeeded, failed or threw.
            auther = new PridevioEAuth();
            try
            {
                // The out value is reassigned by the callee, so the fresh instance above is only
                // seen if the callee throws before assigning it.
                return GetProIDNoLogOut(_selectedSlot, out auther);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return UTConvert.ToErrRet(ErrCode.E0x03000000, e.Message);
            }
            finally
            {
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
            }
        }
        public static PridevioResult GetProIDLogOut(Pkcs11Slot _selectedSlot, out PridevioEAuth auther)
        {
            // Same as GetProID, but an exception is swallowed and the default result is returned
            // instead of E0x03000000.
            PridevioResult result = new PridevioResult();
            auther = new PridevioEAuth();
            try
            {
                result = GetProIDNoLogOut(_selectedSlot, out auther);
            }
            catch
            {
            }
            finally
            {
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
            }
            return result;
        }
        /// <summary>
        /// 无序列号获取产品ID
        /// </summary>
        public static PridevioResult GetProID_Skf(out PridevioEAuth auther)
        {
            // Reads the licence from an SKF key: opens the configured device, application and PIN,
            // reads file "10", derives the key ID from the device serial and decrypts and parses
            // the stored JSON.
            PridevioResult ret = new PridevioResult();
            auther = new PridevioEAuth();
            try
            {
                var key = new PriveDor.Skf.API.CoreApi(PriveDor.Skf.SEntity.SKF_APP.phdev,
                    PriveDor.Skf.SEntity.SKF_APP.ppapp,
                    PriveDor.Skf.SEntity.SKF_APP.KeyPin);
                var licb64 = key.ReadFile("10");
                string retjson = string.Empty;
                // An empty or missing file "10" means no licence has been written and gives
                // E0x03000026.
                if (string.IsNullOrEmpty(licb64))
                {
                    return UTConvert.ToErrRet(ErrCode.E0x03000026);
                }
                var kid = string.Empty;

                Lm_SApi.DEVINFO devInfo = new Lm_SApi.DEVINFO();
                uint lmresult = key.GetKeyInfo(ref devInfo);
                // A non-zero GetKeyInfo status throws E0x03000006; the outer catch rewraps it as
                // E0x03000000 with the original code and message in the text.
                switch (lmresult)
                {
                    case 0:
                        {
                            kid = PriveDor.Skf.Utils.GetKeyIdBySkf(devInfo.SerialNumber);
                            break;
                        }
                    default:
                        {
                            ret = UTConvert.ToErrRet(ErrCode.E0x03000006);
                            logger.Error(PRIDEVIOFn.SerializeToJson(ret));
                            throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
                        }
                }
                // Decryption key is the SKF key ID plus UTCKEYTAG.utckey, the same key
                // SetAllLic_Skf uses when it writes file "10".
                var newkey = kid + UTCKEYTAG.utckey;
                var de = PRIDEVIOEnDe.PRIDEVIODecryptString(licb64, newkey);
                PridevioEAuth entyAuth = JsonUtil.Deserialize<PridevioEAuth>(PriveDor.Skf.Utils.GetString(de));
                // Success needs a parsed entity marked IsAuth with a non-empty AuthName; the
                // entity is returned in ret.Result with code "0".
                if (entyAuth != null && entyAuth.IsAuth && !string.IsNullOrEmpty(entyAuth.AuthName))
                {
                    ret.Result = entyAuth;
                    ret.Code = "0";
                    return ret;
                }
                else
                {
                    ret = UTConvert.ToErrRet(ErrCode.E0x03000039);
                    throw new Exception(ret.Code + "PRIDEVIOError" + ret.Message);
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString()); ;
                return UTConvert.ToErrRet(ErrCode.E0x03000000, e.Message);
            }
        }
        /// <summary>
        /// 无序列号获取产品ID
        /// </summary>
        public static PridevioResult GetProIDNoLogOut(Pkcs11Slot _selectedSlot, out PridevioEAuth auther)
        {
            // Finds the label-"10" data object on the token, decrypts it with the serial plus
            // UTCKEYTAG.utckey, and fills both a result dictionary and auther; the session is left
            // open for the caller.
            PridevioResult result = new PridevioResult();
            auther = new PridevioEAuth();
            PRIDEVIOServices services = new PRIDEVIOServices();
            try
            {
                // A missing slot, or a library identified by AreLibraryCfca, makes it select a
                // slot with the configured PIN and store it in the shared static slot.
                if (_selectedSlot == null || PRIDEVIOFn.AreLibraryCfca())
                {
                    _selectedSlot = services.GetSelectedSlot(PridevioEUkey.KeyPin);
                    privedor.Service._selectedSlot = _selectedSlot;
                }
                List<Pkcs11DataObjectInfo> dataObjects = _selectedSlot.ReadDataObjects();
                if (dataObjects == null)
                {
                    result = UTConvert.ToErrRet(ErrCode.E0x03000036);
                    logger.Error(result.Message);
                    return result;
                }
                var ti = _selectedSlot.ReadTokenInfo();
                if (ti == null)
                {
                    result = UTConvert.ToErrRet(ErrCode.E0x03000035);
                    logger.Error(result.Message);
                    return result;
                }
                // An empty object list triggers one more slot selection and read; a second empty
                // list simply falls through to the "not found" error.
                if (dataObjects.Count <= 0)
                {
                    _selectedSlot = services.GetSelectedSlot(PridevioEUkey.KeyPin);
                    privedor.Service._selectedSlot = _selectedSlot;
                    dataObjects = _selectedSlot.ReadDataObjects();
                }
                string dataObjectName = null;
                byte[] dataObjectValue = null;
                bool hashAuthMsg = false;
                foreach (var dataObject in dataObjects)
                {
                    string name = dataObject.CkaLabel;
                    // Labels are matched with or without a trailing NUL character; only the first
                    // matching object is processed because each path inside returns.
                    if (dataObject != null && name != null && (name.Equals("10\0") || name.Equals("10")))//根据字符判断是否是我需要的
                    {
                        hashAuthMsg = true;
                        try
                        {
                            // An export failure on the matched object is reported as E0x03000007
                            // rather than the general error.
                            _selectedSlot.ExportDataObject(dataObject, out dataObjectName, out dataObjectValue);
                        }
                        catch (Exception nomediaObject)
                        {
                            result = UTConvert.ToErrRet(ErrCode.E0x03000007);
                            logger.Error(nomediaObject.ToString());
                            return result;
                        }
                        if (dataObjectValue != null && !dataObjectValue.Equals(""))
                        {
                            string sval = Encoding.UTF8.GetString(dataObjectValue);
                            logger.Info("UKEY Auth:" + sval);
                            // The exported bytes are UTF-8 text that PRIDEVIODecryptString turns
                            // back into bytes; these are read with the system default encoding and
                            // line breaks are removed.
                            byte[] fval = PRIDEVIOEnDe.PRIDEVIODecryptString(sval, ti.SerialNumber + UTCKEYTAG.utckey);
                            sval = Encoding.Default.GetString(fval);
                            sval = sval.Replace("\r\n", "");
                            // Fields are separated by "--END--"; only 9, 11 or 12 fields are
                            // accepted, and any other count gives E0x03000040.
                            string[] fsval = privedor.StringOperator.split(sval, "--END--", true);
                            if (fsval.Length != 11 && fsval.Length != 9&&fsval.Length!=12)
                            {
                                result = UTConvert.ToErrRet(ErrCode.E0x03000040);
                                logger.Error(result.Message);
                                return result;
                            }
                            Dictionary<string, string> proMsg = new Dictionary<string, string>();
                            string authtime = "";
                            string authstoptime = "";

                            string time1 = fsval[4];
                            string time2 = fsval[5];

                            #region 处理授权时间
                            // Field 4 is the start and field 5 the end. Values containing '-' are
                            // kept as date text; otherwise Time2DateS converts them. Either value
                            // empty stores an empty authTime.
                            if (!time1.Equals("") && !time2.Equals(""))
                            {
                                if (time1.Contains("-")&&time2.Contains("-"))
                                {
                                    authtime = time1;
                                    authstoptime = time2;
                                    proMsg.Add("authTime", authtime + "|" + authstoptime);
                                }
                                else
                                {
                                    authtime = privedor.StringOperator.Time2DateS(time1);
                                    authstoptime = privedor.StringOperator.Time2DateS(time2);
                                    proMsg.Add("authTime", authtime + "|" + authstoptime);
                                }
                            }
                            else
                            {
                                proMsg.Add("authTime", "");
                            }
                            #endregion

                            #region 处理授权码
                            string tvalue = "";
                            string platformoldcode = fsval[7];
                            // With 12 fields, authName is field 7 + "|" + field 10. With 11
                            // fields, field 10 is read but only field 7 is stored. With 9 fields,
                            // field 10 is absent.
                            string platformnewcode = fsval.Length > 10 ? fsval[10] : "";
                            if (fsval.Length >= 12)
                            {
                                tvalue = platformoldcode + "|" + platformnewcode;
                                proMsg.Add("authName", tvalue);
                            }
                            else
                            {
                                tvalue = platformoldcode;
                                proMsg.Add("authName", tvalue);
                            }

                            if (fsval.Length >= 13)
                            {
                                string saveType = fsval[11];
                                proMsg.Add("saveType", saveType);
                            }
                            auther.AuthName = tvalue;
                            auther.IsAuth = true;
                            // Both times must be integer text here; a non-numeric value throws,
                            // and the outer catch returns E0x03000000 instead of the parsed
                            // record.
                            auther.StartUnixTime = Convert.ToInt32(time1);
                            auther.ExpireUnixTime = Convert.ToInt32(time2);
                            #endregion

                            // Callers get two views: the dictionary with authTime and authName in
                            // result.Result, and typed values in auther, which ChkProID uses.
                            result.Result = proMsg;
                            result.Code = "0";
                            return result;
                        }
                        // A matching object that exported a null value ends the search with
                        // E0x03000002.
                        result = UTConvert.ToErrRet(ErrCode.E0x03000002);
                        return result;
                    }
                }
                // No label-"10" object on the token gives E0x03000024.
                if (!hashAuthMsg)
                {
                    result = UTConvert.ToErrRet(ErrCode.E0x03000024);
                    logger.Error(result.Message);
                    return result;
                }
                else
                {
                    logger.Error("hashAuthMsg结果为：" + hashAuthMsg + "，但是文件导出失败了");
                    result = UTConvert.ToErrRet(ErrCode.E0x03000024);
                    logger.Error(result.Message);
                    return result;
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                return UTConvert.ToErrRet(ErrCode.E0x03000000, e.Message);
            }
        }

        /// <summary>
        /// 写入授权码
        /// </summary>
        public static PridevioResult WriteKeyAuth(string pin, string authCode, string startUnixTime, string expireUnixTime)
        {
            // Writes the product code first and the licence time second through the service; a
            // failed code write stops before the time is written.
            PridevioResult result = new PridevioResult();
            try
            {
                privedor.Service service = new privedor.Service();
                if (!string.IsNullOrEmpty(authCode))
                {
                    result = PRIDEVIOFn.DeserializeJson<PridevioResult>(service.SetProInfo(pin, authCode));
                    if (!PRIDEVIOFn.ValidRetCode(result.Code))
                    {
                        return result;
                    }
                }
                // The time is written only when an expiry is given; the result returned is from
                // the last call made, and exceptions are swallowed, leaving that result.
                if (!string.IsNullOrEmpty(expireUnixTime))
                {
                    result = PRIDEVIOFn.DeserializeJson<PridevioResult>(service.SetLisenceTime(pin, startUnixTime, expireUnixTime));
                }
            }
            catch
            { }

            return result;
        }
        public static PridevioResult WriteKeyAuth(Pkcs11Slot _slot, PridevioEAuth auth)
        {
            // Returns a success result only when SetAllLic reports a created object; every other
            // outcome, including exceptions, returns a default result.
            PridevioResult result = new PridevioResult();
            try
            {
                PRIDEVIOAuth ua = new PRIDEVIOAuth();
                string authName = auth.AuthName;
                // A non-empty name and positive start and expiry are all required. AuthName goes
                // to SetAllLic as proID, so it must be "old|new" text or an encrypted value of at
                // least 100 characters.
                if (!string.IsNullOrEmpty(authName) && auth.StartUnixTime > 0 && auth.ExpireUnixTime > 0)
                {
                    if (ua.SetAllLic(_slot, authName, auth.StartUnixTime + "", auth.ExpireUnixTime + "", compname))
                    {
                        return UTConvert.ToSuccessRet("Success", "Success");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("写入SQ失败了：" + ex);
            }
            return result;
        }

        /// <summary>
        /// 除了服务器验证版本，不要使用
        /// </summary>
        internal bool SetProLic(Pkcs11Slot _slot, string proID, string cname)
        {
            string dataObjectName = String.Empty;
            Return _return = new Return();
            string oldproid = string.Empty;
            string newproid = string.Empty;
            try
            {
                // proID becomes old and new IDs; any decode failure, including a value without
                // '|', is reported as E0x03000023.
                DECProID(proID, out oldproid, out newproid);
            }
            catch (Exception ex)
            {
                _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000023));
                logger.Error(ex.ToString());
                throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
            }

            Pkcs11TokenInfo ti = _slot.ReadTokenInfo();
            if (ti == null)
            {
                _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000035));
                logger.Error(PRIDEVIOFn.SerializeToJson(_return));
                throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
            }
            string serialnum = ti.SerialNumber;
            // Same encryption key the reader uses, so the record written here stays readable by
            // GetProIDNoLogOut.
            var serialnumnew = serialnum + UTCKEYTAG.utckey;
            bool hashlicmsg = false;
            try
            {
                foreach (var dataObject in _slot.ReadDataObjects())
                {
                    string name = "";
                    name = dataObject.CkaLabel;
                    // && binds tighter than ||, so this matches an object whose label is null,
                    // "10" or "10\0"; the first match returns from inside the block.
                    if (hashlicmsg && dataObject == null || name == null || name.Equals("10\0") || name.Equals("10"))
                    {
                        hashlicmsg = true;
                        try
                        {
                            string dataObjectNames = null;
                            byte[] dataObjectValues = null;
                            _slot.ExportDataObject(dataObject, out dataObjectNames, out dataObjectValues);
                            string sval = System.Text.Encoding.UTF8.GetString(dataObjectValues);
                            byte[] fval = PRIDEVIOEnDe.PRIDEVIODecryptString(sval, serialnumnew);
                            sval = System.Text.Encoding.Default.GetString(fval);
                            sval = sval.Replace("\r\n", "");
                            bool needDeleteFlag = true;
                            List<ObjectAttribute> objectAttributes;
                            if (needDeleteFlag)
                            {
                                privedor.Service._selectedSlot = _slot;
                                try
                                {
                                    var list1 = _slot.ReadDataObjects();
                                    // The existing object is removed before its replacement is
                                    // created, so a failed create after a successful delete leaves
                                    // no label-"10" object on the token.
                                    PRIDEVIOKey.DeleteObjectFormKey(_slot, dataObject);
                                }
                                catch (Exception ex)
                                {
                                    Pridevio.Entities.Globals.logger.Error("先写后删除" + ex);
                                }
                            }
                            // Rebuilds the record from the decrypted old content with oldproid and
                            // newproid each passed after a true flag, while the time slots stay
                            // empty strings, so no start or end is given here.
                            objectAttributes = sers.DoAuthStr(dataObject, serialnum, sval, serialnumnew, needDeleteFlag, false, "", "", false, "", false, "", true, oldproid, false, "", true, newproid, cname, "");
                            // Creates on the shared static slot, which was set to _slot just
                            // above, and returns whether creation succeeded.
                            return PRIDEVIOKey.CreateObjectToKey(privedor.Service._selectedSlot, objectAttributes);
                        }
                        catch (Exception ex)
                        {
                            _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000000), ex);
                            logger.Error(ex.ToString());
                            throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
                        }
                    }
                }
                // With no existing record, a new one is built from empty content with only the IDs
                // and company name.
                if (!hashlicmsg)
                {
                    var objectAttributes = sers.DoAuthStr(null, serialnum, "", serialnumnew, false, false, "", "", false, "", false, "", true, oldproid, false, "", true, newproid, cname, "");
                    return PRIDEVIOKey.CreateObjectToKey(_slot, objectAttributes);
                }
            }
            catch (Exception ex)
            {
                _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000000), ex);
                logger.Error(ex.ToString());
                throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
            }
            return false;
        }
        internal bool SetProLic(string proID, string cname)
        {
            // Uses whatever slot was last stored in the shared static, so a slot must have been
            // selected by an earlier call.
            Pkcs11Slot _slot = privedor.Service._selectedSlot;
            return SetProLic(_slot, proID, cname);
        }
        private void DECProID(string proID, out string oldproid, out string newproid)
        {
            string oldid = string.Empty;
            string newid = string.Empty;
            string str = string.Empty;
            Return _return = new Return();
            // An empty proID yields two empty IDs. One shorter than 100 characters is used as
            // plain text; a longer one is RSA-decrypted first.
            if (!proID.Equals("") && proID != null)
            {
                if (proID.Length < 100)
                {
                    str = proID;
                }
                else
                {
                    str = EnDeUtil.RsaDecrypt(proID);
                }
                // The decoded text must contain '|'. "OLD|NEW" gives oldproid "OLD" and newproid
                // "NEW", and text after a second '|' is dropped.
                if (!str.Contains("|"))
                {
                    _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000030));
                    throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
                }
                oldid = str.Split('|')[0];
                newid = str.Split('|')[1];
            }
            else
            {
                oldid = "";
                newid = "";
            }
            oldproid = oldid;
            newproid = newid;
        }

        /// <summary>
        /// 写入单位authName授权码
        /// </summary>
        [Obsolete("无使用场景")]
        private bool SetCompLic(string cname)
        {
            // Works only on the shared static slot and writes the company name with no product IDs
            // or times.
            var dataObjects = new List<Pkcs11DataObjectInfo>();
            Return _return = new Return();
            string mc = string.Empty;

            try
            {
                // A null object list is reported as E0x03000001 here, unlike readers that use
                // E0x03000036.
                dataObjects = privedor.Service._selectedSlot.ReadDataObjects();
                if (dataObjects == null)
                {
                    _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000001));
                    logger.Error(PRIDEVIOFn.SerializeToJson(_return));
                    throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
                }
                var ti = privedor.Service._selectedSlot.ReadTokenInfo();
                if (ti == null)
                {
                    _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000035));
                    logger.Error(PRIDEVIOFn.SerializeToJson(_return));
                    throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
                }
                string serialnum = ti.SerialNumber;
                mc = serialnum + UTCKEYTAG.utckey;
                bool hashlicmsg = false;
                try
                {
                    foreach (var dataObject in dataObjects)
                    {
                        string name = "";
                        name = dataObject.CkaLabel;
                        if (hashlicmsg && dataObject == null || name == null || name.Equals("10\0") || name.Equals("10")) //根据字符判断是否是我需要的
                        {
                            hashlicmsg = true;
                            try
                            {
                                string dataObjectNames = null;
                                byte[] dataObjectValues = null;
                                privedor.Service._selectedSlot.ExportDataObject(dataObject, out dataObjectNames, out dataObjectValues);
                                string sval = System.Text.Encoding.UTF8.GetString(dataObjectValues);
                                byte[] fval = PRIDEVIOEnDe.PRIDEVIODecryptString(sval, mc);
                                sval = System.Text.Encoding.Default.GetString(fval);
                                sval = sval.Replace("\r\n", "");
                                bool needDeleteFlag = true;
                                List<ObjectAttribute> objectAttributes;
                                objectAttributes = sers.DoAuthStr(dataObject, serialnum, sval, mc, needDeleteFlag, false, "", "",
                                    false, "", false, "", false, "", false, "", false, "", cname, "");
                                // Unlike SetProLic, the new object is created before the old one
                                // is deleted, so for a moment two label-"10" objects exist.
                                bool temp = PRIDEVIOKey.CreateObjectToKey(privedor.Service._selectedSlot, objectAttributes);
                                if (needDeleteFlag)
                                {
                                    try
                                    {
                                        dataObjects = privedor.Service._selectedSlot.ReadDataObjects();
                                        PRIDEVIOKey.DeleteObjectFormKey(privedor.Service._selectedSlot, dataObject);
                                    }
                                    catch (Exception ex)
                                    {
                                        Pridevio.Entities.Globals.logger.Error("先写后删除" + ex);
                                    }
                                }
                                return temp;
                            }
                            catch (Exception ex)
                            {
                                _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000000), ex);
                                logger.Error(ex.ToString());
                                throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
                            }
                        }
                    }
                    //没找到对应的证书
                    if (!hashlicmsg)
                    {
                        // No existing record means a new one is created from empty content
                        // carrying only the company name.
                        var objectAttributes = sers.DoAuthStr(null, serialnum, "", mc,
                            false, false, "", "", false, "", false, "", false, "", false, "", false, "", cname, "");
                        return PRIDEVIOKey.CreateObjectToKey(privedor.Service._selectedSlot, objectAttributes);
                    }
                }
                catch (Exception ex)
                {
                    _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000000), ex);
                    logger.Error(ex.ToString());
                    throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
                }
            }
            catch (Exception ex)
            {
                _return = TorbeRio.UTCENUM.codeStr(TorbeRio.UTCENUM.DES(ErrCode.E0x03000000), ex);
                logger.Error(ex.ToString());
                throw new Exception(_return.Code + "PRIDEVIOError" + _return.Message);
            }
            return false;
        }

        /// <summary>
        /// 写入时限（初始化和试用）
        /// </summary>
        internal bool SetLicTime(Pkcs11Slot _slot, string startTime, string endTime, string cname)
        {
            // Writes a start and end time into the label-"10" record, keeping its other decrypted
            // content, and returns whether the new object was created.
            PridevioResult result = new PridevioResult();
            string dataObjectName = String.Empty;
            var dataObjects = new List<Pkcs11DataObjectInfo>();
            var mc = string.Empty;
            bool temp = false;
            bool hashlicmsg = false;
            try
            {
                dataObjects = _slot.ReadDataObjects();
                if (dataObjects == null)
                {
                    result = UTConvert.ToErrRet(ErrCode.E0x03000001);
                    logger.Error(PRIDEVIOFn.SerializeToJson(result));
                    throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
                }
                var ti = _slot.ReadTokenInfo();
                if (ti == null)
                {
                    result = UTConvert.ToErrRet(ErrCode.E0x03000035);
                    logger.Error(PRIDEVIOFn.SerializeToJson(result));
                    throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
                }
                string serialnum = ti.SerialNumber;
                string serialnumnew = serialnum + UTCKEYTAG.utckey;
                string sval = string.Empty;
                foreach (var dataObject in dataObjects)
                {
                    // Objects without a label are skipped instead of being matched as in
                    // SetProLic.
                    if (dataObject == null || dataObject.CkaLabel == null)
                    {
                        continue;
                    }
                    else
                    {
                        string name = dataObject.CkaLabel;
                        if (name.Equals("10\0") || name.Equals("10"))
                        {
                            // After the first match has been rewritten, any further label-"10"
                            // objects are deleted so only one record remains; delete failures are
                            // logged and ignored.
                            if (hashlicmsg)
                            {
                                try
                                {
                                    var r = PRIDEVIOKey.DeleteObjectFormKey(_slot, dataObject);
                                    Pridevio.Entities.Globals.logger.Info("Delete Other Label10" + r);
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    Pridevio.Entities.Globals.logger.Error("Delete Other Label10 Fail:" + ex);
                                    continue;
                                }
                            }
                            try
                            {
                                string dataObjectNames = null;
                                byte[] dataObjectValues = null;
                                _slot.ExportDataObject(dataObject, out dataObjectNames, out dataObjectValues);
                                string sval1 = System.Text.Encoding.UTF8.GetString(dataObjectValues);
                                byte[] fval = PRIDEVIOEnDe.PRIDEVIODecryptString(sval1, serialnumnew);
                                sval1 = System.Text.Encoding.Default.GetString(fval);
                                sval1 = sval1.Replace("\r\n", "");
                                List<ObjectAttribute> objectAttributes;
                                try
                                {
                                    // A delete failure is only logged, so creation still runs and
                                    // the old object may stay beside the new one.
                                    PRIDEVIOKey.DeleteObjectFormKey(_slot, dataObject);
                                }
                                catch (Exception ex)
                                {
                                    Pridevio.Entities.Globals.logger.Error("Delete Label 10 Fail" + ex);
                                }
                                // Both flags true with startTime and endTime: the rewritten record
                                // keeps the old content and carries the new time range.
                                objectAttributes = sers.DoAuthStr(dataObject, serialnum, sval1, serialnumnew,
                                    true, true, startTime, endTime, false, "", false, "", false, "", false, "", false, "", cname, "");
                                temp = PRIDEVIOKey.CreateObjectToKey(_slot, objectAttributes);
                                logger.Error("SetLicTime CreateObjectToKey Result：" + temp);
                                hashlicmsg = true;
                            }
                            catch (Exception ex)
                            {
                                result = UTConvert.ToErrRet(ErrCode.E0x03000030, ex.Message);
                                logger.Error(ex.ToString());
                                throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
                            }

                        }
                    }
                }

                // A token without any record gets a new one holding only the time range and
                // company name.
                if (!hashlicmsg)
                {
                    var objectAttributes = sers.DoAuthStr(null, serialnum,
                        "", serialnumnew, false, true, startTime, endTime, false, "", false, "", false, "", false, "", false, "", cname, "");
                    temp = PRIDEVIOKey.CreateObjectToKey(_slot, objectAttributes);
                }
            }
            catch (Exception ex)
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000030, ex.Message);
                logger.Error(ex.ToString());
                throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
            }
            finally
            {
                // Runs on success and failure, so the shared static slot always points at the slot
                // just written.
                privedor.Service._selectedSlot = _slot;
            }
            return temp;
        }

        internal bool SetLicTime(string startTime, string endTime, string cname)
        {
            Pkcs11Slot _slot = privedor.Service._selectedSlot;
            return SetLicTime(_slot, startTime, endTime, cname);
        }

        /// <summary>
        /// 同时写入PID和授权时间
        /// </summary>
        public bool SetAllLic_Skf(string proID, string startTime, string endTime, string cname)
        {
            // Writes product IDs and a time range to an SKF key as encrypted JSON in file "10",
            // the format GetProID_Skf reads.
            PridevioResult result = new PridevioResult();
            int CON = 10;
            string oldproid = string.Empty;
            string newproid = string.Empty;
            string id = string.Empty;
            string jsonval = string.Empty;
            try
            {
                DECProID(proID, out oldproid, out newproid);
            }
            catch (Exception ex)
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000023);
                logger.Error(ex.ToString());
                throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
            }
            // Times shorter than 10 characters are rejected with E0x03000057; longer ones are cut
            // to their first 10, e.g. "1700000000123" becomes "1700000000".
            if (startTime.Length < CON || endTime.Length < CON)
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000057);
                logger.Error(PRIDEVIOFn.SerializeToJson(result));
                throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
            }
            if (startTime.Length > CON)
            {
                startTime = startTime.Substring(0, CON);
            }
            if (endTime.Length > CON)
            {
                endTime = endTime.Substring(0, CON);
            }
            var key = new PriveDor.Skf.API.CoreApi(PriveDor.Skf.SEntity.SKF_APP.phdev, PriveDor.Skf.SEntity.SKF_APP.ppapp, PriveDor.Skf.SEntity.SKF_APP.KeyPin);
            var devInfo = new Lm_SApi.DEVINFO();
            uint lmresult = key.GetKeyInfo(ref devInfo);
            switch (lmresult)
            {
                case 0:
                    {
                        id = PriveDor.Skf.Utils.GetKeyIdBySkf(devInfo.SerialNumber);
                        break;
                    }
                default:
                    {
                        result = UTConvert.ToErrRet(ErrCode.E0x03000006);
                        logger.Error(PRIDEVIOFn.SerializeToJson(result));
                        throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
                    }
            }
            // Stored AuthName is "old|new"; Convert.ToInt32 throws for a 10-digit value above
            // 2147483647, and that exception propagates uncaught from this method.
            string auditstr = JsonUtil.Serialize(new PridevioEAuth()
            {
                AuthName = oldproid + "|" + newproid,
                IsAuth = true,
                isNeedRewrite = false,
                StartUnixTime = Convert.ToInt32(startTime),
                ExpireUnixTime = Convert.ToInt32(endTime)
            });
            // Key ID plus UTCKEYTAG.utckey must match the key GetProID_Skf derives, or the written
            // file cannot be read back.
            var keyid = id + UTCKEYTAG.utckey;
            jsonval = PRIDEVIOEnDe.PRIDEVIOEncryptString(PriveDor.Skf.Utils.GetBytes(auditstr), keyid);
            var isclear2 = key.CreateAndWriteFile("10", jsonval);
            // A non-zero status from writing file "10" gives E0x03000003.
            if (isclear2 != 0)
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000003);
                logger.Error(PRIDEVIOFn.SerializeToJson(result));
                throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
            }
            return true;
        }

        /// <summary>
        /// 因为存储中，产品ID有版本号两个字段，所以区分为两个方法
        /// </summary>
        public bool SetAllLic(string proID, string startTime, string endTime, string cname, string saveType="")
        {
            // Acts on the shared static slot, which must have been set by an earlier call.
            return SetAllLic(privedor.Service._selectedSlot, proID, startTime, endTime, cname, saveType);
        }
        /// <summary>
        /// 因为存储中，产品ID有版本号两个字段，所以区分为两个方法
        /// </summary>
        public bool SetAllLic(Pkcs11Slot _slot, string proID, string startTime, string endTime, string cname, string saveType = "")
        {
            // Writes product IDs, time range, company name and save type in one record, replacing
            // the existing label-"10" object or creating one when none exists.
            logger.Error("SetAllLic Parm：" + proID + "," + startTime + "," + endTime);
            bool temp = false;
            PridevioResult result = new PridevioResult();
            string oldproid = string.Empty;
            string newproid = string.Empty;
            int CON = 10;
            bool hashlicmsg = false;
            try
            {
                DECProID(proID, out oldproid, out newproid);
            }
            catch (Exception ex)
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000023);
                logger.Error(ex.ToString());
                throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
            }
            // Same rule as SetAllLic_Skf: each time needs at least 10 characters and is cut to its
            // first 10.
            if (startTime.Length < CON || endTime.Length < CON)
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000057);
                logger.Error(PRIDEVIOFn.SerializeToJson(result));
                throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
            }
            if (startTime.Length > CON)
            {
                startTime = startTime.Substring(0, CON);
            }
            if (endTime.Length > CON)
            {
                endTime = endTime.Substring(0, CON);
            }
            var ti = _slot.ReadTokenInfo();
            if (ti == null)
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000035);
                logger.Error(PRIDEVIOFn.SerializeToJson(result));
                throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
            }
            string serialnum = ti.SerialNumber;
            string serialnumnew = serialnum + UTCKEYTAG.utckey;
            try
            {
                // A null object list makes the foreach throw, and the outer catch reports it as
                // E0x03000000.
                foreach (var dataObject in _slot.ReadDataObjects())
                {
                    if (dataObject == null || dataObject.CkaLabel == null)
                    {
                        continue;
                    }
                    string name = dataObject.CkaLabel;
                    if (!name.Equals("10\0") && !name.Equals("10"))
                    {
                        continue;
                    }
                    // Only the first label-"10" object is rewritten; every later one is deleted so
                    // reads find a single record.
                    if (hashlicmsg)
                    {
                        try
                        {
                            var r = PRIDEVIOKey.DeleteObjectFormKey(_slot, dataObject);
                            Pridevio.Entities.Globals.logger.Info("Delete Other Label10" + r);
                            continue;
                        }
                        catch (Exception ex)
                        {
                            Pridevio.Entities.Globals.logger.Error("Delete Other Label10 Fail:" + ex);
                            continue;
                        }
                    }
                    try
                    {
                        string dataObjectNames = null;
                        byte[] dataObjectValues = null;
                        _slot.ExportDataObject(dataObject, out dataObjectNames, out dataObjectValues);
                        string sval1 = System.Text.Encoding.UTF8.GetString(dataObjectValues);
                        byte[] fval = PRIDEVIOEnDe.PRIDEVIODecryptString(sval1, serialnumnew);
                        sval1 = System.Text.Encoding.Default.GetString(fval);
                        sval1 = sval1.Replace("\r\n", "");
                        List<ObjectAttribute> objectAttributes;
                        // Attributes are built from the old decrypted content before the old
                        // object is deleted, so the delete cannot affect what is written next.
                        objectAttributes = sers.DoAuthStr(dataObject, serialnum, sval1, serialnumnew,
                            true, true, startTime, endTime, false, "", false, "", true, oldproid, false, "", true, newproid, cname, saveType);
                        try
                        {
                            PRIDEVIOKey.DeleteObjectFormKey(_slot, dataObject);
                        }
                        catch (Exception ex)
                        {
                            Pridevio.Entities.Globals.logger.Error("Delete Label10 Fail:" + ex);
                        }
                        // The create result is returned, so a successful delete followed by a
                        // failed create returns false with the old record gone.
                        temp = PRIDEVIOKey.CreateObjectToKey(_slot, objectAttributes);
                        logger.Error("SetAllLic CreateObjectToKey Result：" + temp);
                        hashlicmsg = true;
                    }
                    catch (Exception ex)
                    {
                        result = UTConvert.ToErrRet(ErrCode.E0x03000000, ex.Message);
                        logger.Error(ex.ToString());
                        throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
                    }
                }
                if (!hashlicmsg)
                {
                    // New record from empty content carrying the IDs, the time range, the company
                    // name and saveType.
                    var objectAttributes = sers.DoAuthStr(null, serialnum,
                       "", serialnumnew, false, true, startTime, endTime, false, "", false, "", true, oldproid, false, "", true, newproid, cname, saveType);
                    temp = PRIDEVIOKey.CreateObjectToKey(_slot, objectAttributes);
                }
            }
            catch (Exception ex)
            {
                result = UTConvert.ToErrRet(ErrCode.E0x03000000, ex.Message);
                logger.Error(ex.ToString());
                throw new Exception(result.Code + "PRIDEVIOError" + result.Message);
            }
            finally
            {
                // The shared static slot is reset to _slot whether the write succeeded or threw.
                privedor.Service._selectedSlot = _slot;
            }
            return temp;
        }

        #region util

        internal static bool ArePridevioCoAuth(string corpauth)
        {
            // Null or empty input is never a match.
            if (string.IsNullOrEmpty(corpauth))
            {
                return false;
            }
            // Matches either the configured company name or one fixed literal; the comparison is
            // exact and case-sensitive.
            return corpauth == compname || corpauth == "Pridevio75687026-8_ESealV10";
        }

        #endregion
    }
}
