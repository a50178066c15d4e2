/*
 * Exposes seal, signing, verification, hashing and conversion operations as methods that take one
 * JSON object string and return one JSON string. Most methods turn the input into a string
 * dictionary and check required keys with PRIDEVIOFn.checkParams. They then convert the values and
 * call a worker: ZalneLio, AdobeSeal, PRIDEVIOPdfConvert or Usamp. The worker's string is returned
 * directly, or a Return object is filled and serialized. A failed key check yields the E0x05000001
 * error built through UTCENUM. Any exception is logged and passed with the current Return to
 * AdobeSeal.HandleException, whose string becomes the response. No instance state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pridevio.Utils;
using Pridevio.Entities;
using Pridevio.Extensions;
using System.Windows.Forms;


namespace ZalneLio.BLL
{
    using ZalneLio = Pridevio.Cores.ZalneLio;
    /// <summary>
    /// Each method builds its own worker objects, so calls on one instance don't affect each other.
    /// </summary>
    class PRIDEVIO_InterFace
    {
        /// <summary>
        /// False and never reassigned in this class. The proID check in GetPdfStdSealDataByKey and
        /// the authorization branch of GetPdfStdSealDataBySM2Key are therefore never taken.
        /// </summary>
        static bool IsNeedCheckAuthorizeOn = false;//暂不校验授权编码

        /// <summary>
        /// 转成pdf输出
        /// </summary>
        /// <param name="parmStr">srcFileName:文件路径</param>
        /// <returns></returns>
        public string ConvertToPDF(string parmStr)
        {
            // Converts the file named by srcFileName, the only required key. The converter's
            // string is returned unchanged.
            string returnStr = string.Empty;
            PRIDEVIOPdfConvert convert = new PRIDEVIOPdfConvert();
            Return objr = new Return();
            string[] paramsArray = null;
            try
            {
                paramsArray = new string[] { "srcFileName" };
                // checkParams below decides whether every key in paramsArray is usable. Only then
                // are the values read with the indexer, which would otherwise throw for an absent
                // key.
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    string srcFileName = parameters["srcFileName"].ToString();
                    return convert.ConvertToPDF(srcFileName);
                }
                else
                {
                    // A missing or unusable required key yields the shared E0x05000001 error.
                    // Every checkParams failure in this class is answered this way.
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    return PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                // objr is still a fresh Return here, so HandleException builds its reply from the
                // exception alone.
                return AdobeSeal.HandleException(ex, objr);
            }
        }


        /// <summary>
        /// Seals a Word document at integer coordinates on a page through ZalneLio. The integer
        /// status is mapped into a Return object.
        /// </summary>
        public string DoSealInWordByCoord(string parmStr)
        {
            string returnStr = string.Empty;
            ZalneLio seal = new ZalneLio();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "sSourceFile", "xPosition", "yPosition", "pageNo" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    string sSourceFile = parameters["sSourceFile"].ToString();
                    // Convert.ToInt32 throws on text such as "10.5" or values beyond the int
                    // range. That ends in the catch block, not the parameter error.
                    int xPosition = Convert.ToInt32(parameters["xPosition"].ToString());
                    int yPosition = Convert.ToInt32(parameters["yPosition"].ToString());
                    int pageNo = Convert.ToInt32(parameters["pageNo"].ToString());
                    int iSignRet = seal.DoSealInWordByCoord(sSourceFile, xPosition, yPosition, pageNo);
                    // Zero from the worker means success. Any other status, for example 3, becomes
                    // Code "3" with the failure message in Result.
                    if (iSignRet == 0)
                    {
                        objr.Code = "0";
                        objr.Result = "success";
                    }
                    else
                    {
                        objr.Code = iSignRet.ToString();
                        objr.Result = "签章失败";
                    }
                    return PRIDEVIOFn.SerializeToJson(objr);
                }
                else 
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    return PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return AdobeSeal.HandleException(ex, objr);
            }
        }
        

        /// <summary>
        /// Same flow as the Word variant but calls DoSealInExcelByCoord. The local named
        /// pdfFileName holds the sSourceFile value.
        /// </summary>
        public string DoSealInExcelByCoord(string parmStr)
        {
            string returnStr = string.Empty;
            ZalneLio seal = new ZalneLio();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "sSourceFile", "xPosition", "yPosition", "pageNo" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    string pdfFileName = parameters["sSourceFile"].ToString();
                    int xPosition = Convert.ToInt32(parameters["xPosition"].ToString());
                    int yPosition = Convert.ToInt32(parameters["yPosition"].ToString());
                    int pageNo = Convert.ToInt32(parameters["pageNo"].ToString());
                    int iSignRet = seal.DoSealInExcelByCoord(pdfFileName,xPosition,yPosition,pageNo);
                    if (iSignRet == 0)
                    {
                        objr.Code = "0";
                        objr.Result = "success";
                    }
                    else
                    {
                        objr.Code = iSignRet.ToString();
                        objr.Result = "签章失败";
                    }
                    return PRIDEVIOFn.SerializeToJson(objr);
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    return PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return AdobeSeal.HandleException(ex, objr);
            }
        }


        /// <summary>
        /// Asks ZalneLio for a hash string of the file. Any null or empty result counts as failure.
        /// </summary>
        public string getHashCode(string parmStr)
        {
            string returnStr = string.Empty;
            ZalneLio seal = new ZalneLio();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "fileName" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    string fileName = parameters["fileName"].ToString();
                    // Calls ZalneLio's GetHashCode(string) overload, not object.GetHashCode. Its
                    // string result is the payload.
                    returnStr = seal.GetHashCode(fileName);
                    // Code "0" for a non-empty string, otherwise "1". Result carries the returned
                    // value either way, null included.
                    if (returnStr != null && !returnStr.Equals(""))
                    {
                        objr.Code = "0";
                    }
                    else
                    {
                        objr.Code = "1";
                    }
                    objr.Result = returnStr;
                    return PRIDEVIOFn.SerializeToJson(objr);
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    return PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return AdobeSeal.HandleException(ex, objr);
            }
        }


        /// <summary>
        /// 获取PDF文档>=GM/T 0031签名服务协议：摘要数据以及标准数据返回
        /// </summary>
        /// <param name="parmStr">fileAbs(pdf文件绝对路径)、pwd(电子印章登录密码)、keyDn（电子印章名）、proID（授权编码） sigAlg(签名算法)</param>
        /// <returns></returns>
        public string GetPdfStdSealDataByKey(string parmStr)
        {
            // Unlike most methods here, keys are read with GetString from an object dictionary.
            // Only a null or empty dictionary is rejected; absent individual keys pass through as
            // GetString yields them.
            AdobeSeal adobe = new AdobeSeal();
            Return objr = new Return();
            try
            {
                Dictionary<string, object> parameters = UTConvert.DeserializeStrToDictionary<string, object>(parmStr);
                if (parameters == null || parameters.Count == 0)
                    return UReturn.ErrJsonResult(CODECLA.E0x05000001, "INVALID JSON FORMAT");

                // Needs a non-empty proID only when the authorization flag is on.
                if (IsNeedCheckAuthorizeOn && string.IsNullOrEmpty(parameters.GetString("proID")))
                    return UReturn.ErrJsonResult(CODECLA.E0x05000001, "INVALID INVOKE LICENSE");

                string fileAbs = parameters.GetString("fileAbs");
                string pwd = parameters.GetString("pwd");
                string keyDn = parameters.GetString("keyDn");

                // The SM2 decision comes from sigAlg and keyDn together. The resulting flag picks
                // the algorithm path inside AdobeSeal.GetPdfStdSealDataByKey.
                var isSM2 = CertUtils.AreSM2Cert(parameters.GetString("sigAlg"), keyDn);

                // fileAbs goes to the worker as received, with no '@' or space replacement.
                return adobe.GetPdfStdSealDataByKey(fileAbs, pwd, keyDn, isSM2);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return AdobeSeal.HandleException(ex, objr);
            }
        }

        /// <summary>
        /// 批量获取PDF文档>=GM/T 0031签名服务协议：摘要数据以及标准数据返回
        /// </summary>
        /// <param name="parmStr">fileAbs(pdf文件绝对路径)、pwd(电子印章登录密码)、keyDn（电子印章名）、proID（授权编码） sigAlg(签名算法)</param>
        /// <returns></returns>
        public string GetPdfStdSealDataMultiByKey(string parmStr)
        {
            // Batch form of GetPdfStdSealDataByKey. filesAbs, pwd and keyDn are required; sigAlg
            // is optional.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            Return objr = new Return();
            try
            {
                string[] paramsArray = new string[] { "filesAbs", "pwd", "keyDn" };
                 
                Dictionary<string, object> parameters = UTConvert.DeserializeStrToDictionary<string, object>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    // The filesAbs value is taken as text and parsed again as a JSON string array,
                    // then passed to the array overload of the worker.
                    string[] filesAbs = JsonUtil.Deserialize<string[]>(parameters["filesAbs"].ToString());
                    string pwd = parameters["pwd"].ToString();
                    string keyDn = parameters["keyDn"].ToString();

                    // sigAlg is not in the required list, so it is read with GetString rather than
                    // the throwing indexer.
                    var isSM2 = CertUtils.AreSM2Cert(parameters.GetString("sigAlg"), keyDn);

                    return adobe.GetPdfStdSealDataByKey(filesAbs, pwd, keyDn, isSM2);
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    return PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return AdobeSeal.HandleException(ex, objr);
            }
        }

        /// <summary>
        /// 获取PDF文档>=GM/T 0031签名服务协议SM2：摘要数据以及标准数据返回
        /// </summary>
        /// <param name="parmStr">fileAbs(pdf文件绝对路径)、pwd(电子印章登录密码)、keyDn（电子印章名）、proID（授权编码）</param>
        /// <returns></returns>
        public string GetPdfStdSealDataBySM2Key(string parmStr)
        {
            // Two branches differ only in whether proID is a required key. Both call the same
            // worker with fileAbs, pwd and keyDn. All outcomes leave through returnStr after the
            // try block.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                // With the flag false, the conventional branch below is the one that runs.
                if (IsNeedCheckAuthorizeOn)
                {
                    //授权模式
                    paramsArray = new string[] { "fileAbs", "pwd", "keyDn", "proID" };
                    Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                    if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                    {
                        string fileAbs = parameters["fileAbs"].ToString();
                        string pwd = parameters["pwd"].ToString();
                        string keyDn = parameters["keyDn"].ToString();
                        string proID = parameters["proID"].ToString();
                        //签名下传的+号发生转换问题所致，需将空格替换成+号
                        fileAbs = fileAbs.Replace("@", "+");
                        // '@' and spaces both become '+', so the order of the two replacements
                        // doesn't matter: "ab@c d" becomes "ab+c+d".
                        fileAbs = fileAbs.Replace(" ", "+");
                        proID.Replace("@", "+").Replace(" ", "+");


                        returnStr = adobe.GetPdfStdSealDataBySM2Key(fileAbs, pwd, keyDn);
                    }
                    else
                    {
                        objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                        returnStr = PRIDEVIOFn.SerializeToJson(objr);
                    }

                }
                else
                {
                    //常规模式
                    paramsArray = new string[] { "fileAbs", "pwd", "keyDn" };
                    Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                    if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                    {
                        string fileAbs = parameters["fileAbs"].ToString();
                        string pwd = parameters["pwd"].ToString();
                        string keyDn = parameters["keyDn"].ToString();
                        //签名下传的+号发生转换问题所致，需将空格替换成+号
                        fileAbs = fileAbs.Replace("@", "+");
                        // Same restoration as the authorization branch, so both branches pass an
                        // identical path to the worker.
                        fileAbs = fileAbs.Replace(" ", "+");

                        returnStr = adobe.GetPdfStdSealDataBySM2Key(fileAbs, pwd, keyDn);
                    }
                    else
                    {
                        objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                        returnStr = PRIDEVIOFn.SerializeToJson(objr);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr =  AdobeSeal.HandleException(ex, objr);
            }
            return returnStr;
        }

        /// <summary>
        /// 获取PDF文档>=GM/T 0031签名服务协议P12：摘要数据以及标准数据返回
        /// </summary>
        /// <param name="parmStr">fileAbs(pdf文件绝对路径)、pwd(电子印章登录密码)、keyDn（电子印章名）、proID（授权编码）</param>
        /// <returns></returns>
        public string GetPdfStdSealDataByPfx(string parmStr)
        {
            // Requires fileAbs, pwd, keyDn and proID. The certificate comes from a local test.pfx
            // file found on disk, not from the request.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "fileAbs", "pwd", "keyDn", "proID" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    #region 获取pfx证书
                    string fileAbs = parameters["fileAbs"].ToString();
                    string pfxPath = "";
                    string pfxPath2 = "";
                    try
                    {
                        // Candidates are tried in order: Program Files\PRIDEVIO ESeal System, then
                        // Program Files\PRIDEVIO ESeal Middle, then the application base
                        // directory.
                        pfxPath = Environment.GetEnvironmentVariable("ProgramFiles") + "\\PRIDEVIO ESeal System\\test.pfx";
                        if (!System.IO.File.Exists(pfxPath))
                        {
                            pfxPath = Environment.GetEnvironmentVariable("ProgramFiles") + "\\PRIDEVIO ESeal Middle\\test.pfx";
                        }
                        else
                        {
                            pfxPath2 = pfxPath;
                        }
                        if (!System.IO.File.Exists(pfxPath))
                        {
                            pfxPath = AppDomain.CurrentDomain.BaseDirectory + "test.pfx";
                        }
                        else
                        {
                            pfxPath2 = pfxPath;
                        }
                        // Through these checks pfxPath2 ends as the first candidate that exists,
                        // or stays empty when none exists. Example: only the Middle file exists,
                        // so pfxPath2 is that path.
                        if (System.IO.File.Exists(pfxPath))
                        {
                            pfxPath2 = pfxPath;
                        }
                        // The chosen path is written at error level as a diagnostic even when a
                        // file was found.
                        Globals.logger.Error("pfxPath:" + pfxPath2);
                    }
                    catch (Exception e)
                    {
                        // Failures while probing are logged and swallowed, so signing still runs
                        // with whatever pfxPath2 holds.
                        Globals.logger.Error("获取系统下的pfx证书报错：" + e.ToString());
                    }
                        
                    string pfx_pwd = "<PFX_PASSWORD>";
                    #endregion
                    fileAbs = fileAbs.Replace("@", "+");
                    fileAbs = fileAbs.Replace(" ", "+");
                    // fileAbs has had its '+' characters restored. The worker reads the
                    // certificate from pfxPath2.
                    returnStr = adobe.GetPdfStdSealDataByPfx(fileAbs, pfxPath2, pfx_pwd);
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    returnStr = PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = AdobeSeal.HandleException(ex, objr);
            }
            return returnStr;
        }
        

        /// <summary>
        /// 根据坐标位置进行印章绘制
        /// </summary>
        /// <param name="parmStr">sourceFile(原始文件绝对路径)、pinCode(电子印章登录密码)、dnName(电子印章名)、imgBase64(原始印章图片base64)、pageNo(页码)、xPosition(x坐标)、yPosition(y坐标)</param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAtPos(string parmStr)
        {
            // Places a seal at a page position through AdobeSeal. The page number and coordinates
            // come from the request, and sigAlg is optional.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "sourceFile", "pinCode", "dnName", "imgBase64", "pageNo", "xPosition", "yPosition" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    string sourceFile = parameters["sourceFile"].ToString();
                    string pinCode = parameters["pinCode"].ToString();
                    string dnName = parameters["dnName"].ToString();
                    string imgBase64 = parameters["imgBase64"].ToString();
                    int pageNo = Convert.ToInt32(parameters["pageNo"].ToString());
                    // Convert.ToSingle follows the current culture, so under a comma-decimal
                    // culture "12.5" fails to parse. The exception goes to the catch block.
                    float xPosition = Convert.ToSingle(parameters["xPosition"].ToString());
                    float yPosition = Convert.ToSingle(parameters["yPosition"].ToString());

                    var sigAlg = parameters.GetString("sigAlg");

                    // sigAlg comes from GetString because it is optional, and it is forwarded as
                    // the last argument.
                    returnStr = adobe.DoPdfStdSealByKeyAtPosBase(sourceFile, pinCode, dnName, imgBase64, pageNo, xPosition, yPosition,sigAlg);
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    returnStr = PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = AdobeSeal.HandleException(ex, objr);
            }
            return returnStr;
        }

        /// <summary>
        /// 根据关键字进行印章绘制
        /// </summary>
        /// <param name="parmStr">sourceFile原始文件绝对路径、pinCode电子印章登录密码、dnName电子印章名、imgBase64原始印章图片base64、charString关键字例如"{#字符}"</param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAtKw(string parmStr)
        {
            // Places a seal at a keyword in the document. The five required keys go to
            // DoPdfStdSealByKeyAtKwBase, and its string is returned unchanged.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "sourceFile", "pinCode", "dnName", "imgBase64", "charString" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    string sourceFile = parameters["sourceFile"].ToString();
                    string pinCode = parameters["pinCode"].ToString();
                    string dnName = parameters["dnName"].ToString();
                    string imgBase64 = parameters["imgBase64"].ToString();
                    string charString = parameters["charString"].ToString();

                    var sigAlg = parameters.GetString("sigAlg");

                    returnStr = adobe.DoPdfStdSealByKeyAtKwBase(sourceFile, pinCode, dnName, imgBase64, charString);
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    returnStr = PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = AdobeSeal.HandleException(ex, objr);
            }
            return returnStr;
        }


        /// <summary>
        /// 根据电子印章进行网页验章签章
        /// </summary>
        /// <param name="parmStr">dn(电子印章名)、password(电子印章登录密码)、boundID(数据绑定方式：CN(印章名)、MAC地址(MAC地址)、IP地址(IP地址))"、boundVal（boundID对应的值）、dataID(服务器经过验证后返回的数据)</param>
        /// <returns></returns>
        public string DoWebSealByEKey(string parmStr)
        {
            // Web sealing with an electronic key. All five required values go to the worker
            // exactly as received, with no '+' restoration.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "dn", "password", "boundID", "boundVal", "dataID" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    
                    string dn = parameters["dn"].ToString();
                    string password = parameters["password"].ToString();
                    string boundID = parameters["boundID"].ToString();
                    string boundVal = parameters["boundVal"].ToString();
                    string dataID = parameters["dataID"].ToString();

                    returnStr = adobe.DoWebSealByEKey(dn, password, boundID, boundVal, dataID);
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    returnStr = PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = AdobeSeal.HandleException(ex, objr);
            }
            return returnStr;
        }
        /// <summary>
        /// 根据电子印章进行网页验章获取boundID
        /// </summary>
        /// <param name="parmStr">签章数据</param>
        /// <returns></returns>
        public string DoWebSealGetBoundId(string parmStr)
        {
            // Returns the bound identifier extracted from the sealinfo data by AdobeSeal.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "sealinfo" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    string sealinfo = parameters["sealinfo"].ToString();
                    //签名下传的+号发生转换问题所致，需将空格替换成+号
                    sealinfo = sealinfo.Replace(" ", "+");
                    sealinfo = sealinfo.Replace("@", "+");
                    returnStr = adobe.DoWebSealGetBoundId(sealinfo);
                    
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    returnStr = PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = AdobeSeal.HandleException(ex, objr);
            }
            return returnStr;
        }

        /// <summary>
        /// 根据电子印章进行网页验章验证
        /// </summary>
        /// <param name="parmStr">val(验证数据)、sealinfo(签章数据)</param>
        /// <returns></returns>
        public string DoWebSealVerify(string parmStr)
        {
            // Checks val against sealinfo through AdobeSeal. Only sealinfo gets the '+'
            // restoration; val is passed as received.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "val", "sealinfo" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    string val = parameters["val"].ToString();
                    string sealinfo = parameters["sealinfo"].ToString();
                    //签名下传的+号发生转换问题所致，需将空格替换成+号
                    sealinfo = sealinfo.Replace(" ", "+");
                    sealinfo = sealinfo.Replace("@", "+");
                    returnStr = adobe.DoWebSealVerify(val, sealinfo);
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    returnStr = PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = AdobeSeal.HandleException(ex, objr);
            }
            return returnStr;
        }



        /// <summary>
        /// 从UTCDPC服务器获取用户证书
        /// </summary>
        /// <param name="parmStr">base64Hash：印章镜像数据的base64值,userName：用户名,id：口令</param>
        /// <returns></returns>
        public string GetUserCert(string parmStr)
        {
            // Fetches a certificate from the configured GetCertUrl service, then signs base64Hash
            // with it. The finally block logs out of the slot whichever path is taken.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "base64Hash", "userName", "id" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    #region 获取pfx证书
                    string base64Hash = parameters["base64Hash"].ToString();
                    string userName = parameters["userName"].ToString();
                    string id = parameters["id"].ToString();
                    // Sends userName and id as a form-style body "userName=...&id=..." to
                    // Properties.Settings.Default.GetCertUrl. The reply is expected to be a JSON
                    // object.
                    string postJsonStr = PriveDor.HttpRequest.CreatePostHttpResponse(Properties.Settings.Default.GetCertUrl, "userName=" + userName + "&id=" + id, null);

                    Dictionary<string, string> getCertRet = UTConvert.DeserializeStrToDictionary<string, string>(postJsonStr);
                    // The indexer throws when the reply lacks code, result or message, and that
                    // failure goes to the catch block.
                    string code = getCertRet["code"].ToString();
                    string cert = getCertRet["result"].ToString();
                    string message = getCertRet["message"].ToString();
                    // This is a substring test: "0" takes the success path, and so does any code
                    // containing a zero, such as "10".
                    if (code.Contains("0"))
                    {
                        string pfx = cert;
                        AdobeSeal adl = new AdobeSeal();
                        base64Hash = base64Hash.Replace(" ", "+");
                        base64Hash = base64Hash.Replace("@", "+");
                        pfx = pfx.Replace(" ", "+");
                        pfx = pfx.Replace("@", "+");
                        // Both the hash and the returned certificate text get the '+' restoration
                        // before the base64 values go to the worker. The finally block still runs
                        // after this return.
                        return adl.GetPdfStdSealDataByPfxBase64(base64Hash, pfx, "<PFX_PASSWORD>");
                    }
                    // When the service reports failure, its code and message are passed back to
                    // the caller in the Return object.
                    objr.Code = code;
                    objr.Message = message;
                    return PRIDEVIOFn.SerializeToJson(objr);
                    #endregion
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    returnStr = PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = AdobeSeal.HandleException(ex, objr);
            }
            finally
            {
                try
                {
                    // Runs after every path, including early returns: it logs out of the slot and
                    // disposes the library. Errors here are only logged, so they never replace the
                    // response.
                    privedor.Service.LogOutFromSlot();
                    privedor.Service Lservice = new privedor.Service();
                    Lservice.DisposeLibrary();
                }
                catch(Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                }
            }
            return returnStr;
        }

        /// <summary>
        /// pdf文档验证签名
        /// </summary>
        /// <param name="parmStr">pdfFile(pdf文件绝对路径)</param>
        /// <returns></returns>
        public string VerifySeal(string parmStr)
        {
            // Verifies signatures in pdfFile through AdobeSeal.VerifySeal and returns its string.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] {"pdfFile" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    
                    string pdfFile = parameters["pdfFile"].ToString();
                    
                    returnStr = adobe.VerifySeal(pdfFile);
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    returnStr = PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = AdobeSeal.HandleException(ex, objr);
            }
            return returnStr;
        }




        /// <summary>
        /// PDF文档验证 >= GM/T 0031签名服务协议 签名
        /// </summary>
        /// <param name="parmStr">pdfFile(pdf文件绝对路径)</param>
        /// <returns></returns>
        public string VerifyFSeal(string parmStr)
        {
            // Same shape as VerifySeal but calls AdobeSeal.VerifyFSeal for standard-protocol
            // signatures.
            string returnStr = string.Empty;
            AdobeSeal adobe = new AdobeSeal();
            string[] paramsArray = null;
            PRIDEVIOServices util = new PRIDEVIOServices();
            Return objr = new Return();
            try
            {
                paramsArray = new string[] { "pdfFile" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {

                    string pdfFile = parameters["pdfFile"].ToString();

                    returnStr = adobe.VerifyFSeal(pdfFile);
                }
                else
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    returnStr = PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = AdobeSeal.HandleException(ex, objr);
            }
            return returnStr;
        }


        /// <summary>
        /// PDF验签 获取打印的数据
        /// </summary>
        /// <param name="parmStr">pdfile(pdf文件绝对路径)、key(关键字"{#文档校验码打印}"指定的文字)</param>
        /// <returns></returns>
        public string GetSampText(string parmStr)
        {
            // Reads text tied to key from the PDF through Usamp.Gettxt. The result is returned as
            // a serialized Return object.
            string[] paramsArray = null;
            Return objr = new Return();
            Utils.Usamp iUsamp = new Utils.Usamp();
            try
            {
                paramsArray = new string[] { "pdfile", "key", "eid" };
                Dictionary<string, string> parameters = UTConvert.DeserializeStrToDictionary<string, string>(parmStr);
                if (PRIDEVIOFn.checkParams(parameters, paramsArray))
                {
                    
                    string pdfile = parameters["pdfile"].ToString();
                    string key = parameters["key"].ToString();
                    string seal = parameters["eid"].ToString();
                    bool eid = false;
                    // Only the exact string "1" sets the flag. "true", "01" or anything else
                    // leaves it false.
                    if (seal == "1")
                    {
                        eid = true;
                    } else
                    {
                        eid = false;
                    }
                    // Gettxt returns a Return object, which replaces objr and is serialized as the
                    // response.
                    objr = iUsamp.Gettxt(pdfile, key, eid);

                    return PRIDEVIOFn.SerializeToJson(objr);
                }
                else 
                {
                    objr = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    return PRIDEVIOFn.SerializeToJson(objr);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                return AdobeSeal.HandleException(ex, objr);
            }
        }
    }
}
