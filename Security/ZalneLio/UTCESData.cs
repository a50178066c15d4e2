/*
 * Holds one seal entity's settings, signer details and embedded images as public fields, and moves
 * them to and from an encrypted text record. GetSealEntity joins the fields in a fixed order,
 * separated by splitFlag and framed by start and end markers, then encrypts the text; ExportFile
 * writes the result to a file. ImportFile reads a file and passes its bytes to SetEntryData, which
 * decrypts, splits and assigns each part back by its position. Both methods must keep the same
 * position for each field. GetSealLog builds a separate, unencrypted summary of some of the
 * fields.
 */
using System;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace ZalneLio
{
    /// <summary>
    /// Summary description for CUTCESData.
    /// </summary>
    public class UTCESData
    {
        public String m_sVersion;
        /// <summary>
        /// Stays -1 until a non-empty part 1 is read by SetEntryData or the field is set directly,
        /// so -1 means no value was loaded.
        /// </summary>
        public int m_lSealFunction = -1;        //印章功能
        public int m_lOption;               //印章权限
        public int m_lEntityShow; //显示审批信息password
        public int m_lAllowViewMode; //允许浏览信息
        public int m_bLockInfo;             //锁定印章签名
        public int m_bLockFile;                 //锁定文档
        public String m_sCodingString="";

        public String m_sDigest="";             //文件摘要，生成方法: 先将用户签章信息（证书、签名图片等）拼接在一起
        public bool m_bSealInvalidated;     //印章是否失效 
        public bool m_bInitSealInvalidated; //会签印章是否失效 
        public bool m_bResealChanged;       //审批印章是否有修改
        /// <summary>
        /// Always six entries, filled from parts 12 to 17; SetEntryData resets all six to empty
        /// before parsing, so entries missing from a record do not keep older values.
        /// </summary>
        public String[] m_sResealLines = new String[6]; //外部传入签章内容
        public String m_sPrintCtrlPassword=""; //打印控制密码 
        public String m_sPrintPassword="";     //打印文档密码
        /// <summary>
        /// Written as a number at part 20 and read back with int.Parse, as is the print count that
        /// follows at part 21.
        /// </summary>
        public int m_lPrintNum;             //打印份数
        public int m_lPrintCurNum;          //打印次数
        public String m_sServer="";          //服务器地址
        public String m_sUserID="";          //UID
        public String m_sUserCompany="";     //公司
        public String m_sUserDepartment="";  //部门
        public String m_sUserName="";        //姓名
        public String m_sUserPosition="";    //职称
 
        public String m_sReason="";   //签章原因
        public String m_sLocation=""; //签章地点
        public long m_dtUserTime;            //签章时间
 
        public String m_sSealName="";     		//印章图案名称
        public String m_sSealBody="";    			//印章图案内容(.gif文件内容)
        public String m_sSignatureName="";     		//手写签名名称
        public String m_sSignatureBody="";   		//手写签名内容(.gif文件内容)
        public String m_sCertName="";    			//证书名称
        public String m_sCertBody="";     			//证书内容(.cer文件内容)
        public String m_sWaterMarkName1="";  		//印章水印名称
        public String m_sWaterMarkBody1=""; 			//印章水印内容(.gif文件内容)
        public String m_sWaterMarkName2=""; 			//手写签名水印名称
        public String m_sWaterMarkBody2="";			//手写签名水印内容(.gif文件内容)
        public String m_sWaterMarkName3="";			//备份公章名称
        public String m_sWaterMarkBody3=""; 			//备份公章内容(.gif文件内容)
        public String m_sVerifyMessageName=""; 		//外部传入数据件名称
        public String m_sVerifyMessageBody="";  		//外部传入数据件内容
        public String m_sTimeStampName="";  			//时间戳件名称
        public String m_sTimeStampBody="";  			//时间戳件内容
        /// <summary>
        /// GetSealEntity writes this as part 49, but SetEntryData stops at part 48, so importing a
        /// record leaves this field unchanged.
        /// </summary>
        public int m_lSealPageNo;           //页码
        public bool m_bFileWasLocked=false;
        /// <summary>
        /// Separates the parts of the decrypted record; GetSealEntity declares a local copy with
        /// the same text. A field value that itself contains this text would shift every later part
        /// by one when read back.
        /// </summary>
        private String splitFlag = "\r\n--END--\r\n";
        #region "Private Function"

		/*************************************************************
		 * 功能: 	读印章实体;
		 * 输入:  	加密的印章实体数据;
		 * 限制:   	无 
		 * 返回:           true:	成功; 
		 * 时间: 2004年1月20日
		 *************************************************************/
        public bool SetEntryData(byte[] keyData)
        {
            
            // The bytes are turned into text and decrypted by the aliased helper class before
            // splitting. Any exception from these steps or from the parsing below propagates, and
            // ImportFile turns it into false.
            String keyData2=UTCEnDe.b2s(keyData);
			String aa=UTCEnDe.UTCDecryptString(keyData2);
           
           String[] parts=UTCEnDe.split(aa,splitFlag,false);
           int length=parts.Length;
           m_sResealLines[0]="";
           m_sResealLines[1]="";
           m_sResealLines[2]="";
           m_sResealLines[3]="";
           m_sResealLines[4]="";
           m_sResealLines[5]="";
           // Part 0 is the start marker and has no case, so it is passed over; the bound of 48
           // ignores the page number at 49, the end marker and anything after them. Empty parts
           // are skipped, so a field that arrives empty keeps the value it held before the call: a
           // loaded m_sUserName survives a record whose part 26 is empty.
           for(int i=0;i<length && i<=48;i++)
           {
               if(parts[i].Length==0)
                   continue;
               switch(i)
               {
                case 1:
                       // Only part 1 goes through s2i. The other integer parts use int.Parse,
                       // which throws on non-numeric text after the earlier fields have already
                       // been assigned.
                       m_lSealFunction = UTCEnDe.s2i(parts[i]);
                       break;
                case 2:
                       m_lOption = int.Parse(parts[i]);
                       break;
                case 3:
                       m_lEntityShow = int.Parse(parts[i]);
                       break;
                case 4:
                       m_lAllowViewMode = int.Parse(parts[i]);
                       break;
                case 5:
                       m_bLockInfo = int.Parse(parts[i]);
                       break;
                case 6:
                       m_bLockFile = int.Parse(parts[i]);
                       break;
                case 7:
                       m_sCodingString = parts[i];
                       break;
                case 8:
                       m_sDigest = parts[i];
                       // The digest is stored in lower case whatever case it was written in, so
                       // "AB12" becomes "ab12".
                       m_sDigest=m_sDigest.ToLower();
                       break;
                case 9:
                       // A flag is true only for the exact text "1", which matches the "1"/"0"
                       // that GetSealEntity writes; any other non-empty text gives false.
                       if (parts[i] == "1")
                           m_bSealInvalidated = true;
                       else
                           m_bSealInvalidated = false;
                       break;
                case 10:
                       if (parts[i] == "1")
                           m_bInitSealInvalidated = true;
                       else
                           m_bInitSealInvalidated = false;
                       break;
                case 11:
                       if (parts[i] == "1")
                           m_bResealChanged = true;
                       else
                           m_bResealChanged = false;
                       break;
                case 12:
                       m_sResealLines[0] = parts[i];
                       break;
                case 13:
                       m_sResealLines[1] = parts[i];
                       break;
                case 14:
                       m_sResealLines[2] = parts[i];
                       break;
                case 15:
                       m_sResealLines[3] = parts[i];
                       break;
                case 16:
                       m_sResealLines[4] = parts[i];
                       break;
                case 17:
                       m_sResealLines[5] = parts[i];
                       break;
                case 18:
                       m_sPrintCtrlPassword = parts[i];
                       break;
                case 19:
                       m_sPrintPassword = parts[i];
                       break;
                case 20:
                       m_lPrintNum = int.Parse(parts[i]);
                       break;
                case 21:
                       m_lPrintCurNum = int.Parse(parts[i]);
                       break;
                case 22:
                       m_sServer = parts[i];
                       break;
                case 23:
                       m_sUserID = parts[i];
                       break;
                case 24:
                       m_sUserCompany = parts[i];
                       break;
                case 25:
                       m_sUserDepartment = parts[i];
                       break;
                case 26:
                       m_sUserName = parts[i];
                       break;
                case 27:
                       m_sUserPosition = parts[i];
                       break;
                case 28:
                       m_sReason = parts[i];
                       break;
                case 29:
                       m_sLocation = parts[i];
                       break;
                case 30:
                       // long.Parse throws on non-numeric or out-of-range text, just as int.Parse
                       // does for the integer parts.
                       m_dtUserTime = long.Parse(parts[i]);
                       break;
                case 31:
                       m_sSealName = parts[i];
                       break;
                case 32:
                       m_sSealBody = parts[i];
                       break;
                case 33:
                       m_sSignatureName = parts[i];
                       break;
                case 34:
                       m_sSignatureBody = parts[i];
                       break;
                case 35:
                       m_sCertName = parts[i];
                       break;
                case 36:
                       m_sCertBody = parts[i];
                       break;
                case 37:
                       m_sWaterMarkName1 = parts[i];
                       break;
                case 38:
                       m_sWaterMarkBody1 = parts[i];
                       break;
                case 39:
                       m_sWaterMarkName2 = parts[i];
                       break;
                case 40:
                       m_sWaterMarkBody2 = parts[i];
                       break;
                case 41:
                       m_sWaterMarkName3 = parts[i];
                       break;
                case 42:
                       m_sWaterMarkBody3 = parts[i];
                       break;
                case 43:
                       m_sVerifyMessageName = parts[i];
                       break;
                case 44:
                       m_sVerifyMessageBody = parts[i];
                       break;
                // From here the order differs from the field declarations: the time-stamp body is
                // at 45 and its name at 47, with the lock flag between them, which is how
                // GetSealEntity writes them.
                case 45:
                       m_sTimeStampBody = parts[i];
                       break;
                case 46:
                       if (parts[i] == "1")
                           m_bFileWasLocked = true;
                       else
                           m_bFileWasLocked = false;
                       break;
                case 47:
                       m_sTimeStampName = parts[i];
                       break;
                case 48:
                       m_sVersion = parts[i];
                       break;
                }
           }
          
           // Returns true whenever no exception was thrown, even if the record had fewer parts
           // than expected and some fields were never assigned.
           return true;

        }
		#endregion

		#region "Public Function"

		/*************************************************************
		 * 功能: 	导入印章文件;
		 * 输入:  	fileName: 印章文件名;
		 * 限制:   	无 
		 * 返回:          true:	成功; 
		 *   		false: 	失败;
		 * 时间: 2004年1月20日
		 *************************************************************/
        public bool ImportFile(String sFileName)
        {
            // Any failure while reading, decrypting or parsing is reported only as false; fields
            // assigned before the failure keep their new values.
            try
            {
                SetEntryData(UTCEnDe.readfile(sFileName));
            }
            catch(Exception)
            {
                return false;              
            }
            return true;
        }

		/*************************************************************
		 * 功能: 获取印章实体
		 * 输入:  无
		 * 限制:   无 
		 * 返回:  加密后的印章实体; 
		 *   		失败时返回空串;
		 * 时间: 2004年1月22日
		 *************************************************************/
        public String GetSealEntity()
        {
            String strSealEntity="";
			String sTemp="";
            // The same separator text as the splitFlag field, declared again locally.
            String splitFlag="\r\n--END--\r\n";            
			try
			{
				sTemp="";
				// The start marker becomes part 0, which SetEntryData skips. Each field below is
				// followed by a separator, so the field written at position n becomes part n when
				// split.
				sTemp+="UTCESealEntityBeging - Aldevik -2004";
				sTemp+=splitFlag;
				sTemp += m_lSealFunction.ToString();
				sTemp+= splitFlag;
				sTemp += m_lOption.ToString();
				sTemp+= splitFlag;
				sTemp += m_lEntityShow.ToString();
				sTemp+= splitFlag;
				sTemp += m_lAllowViewMode.ToString();
				sTemp+= splitFlag;
				// m_bLockInfo and m_bLockFile are ints and are written as numbers, while the bool
				// fields below are written as "1" or "0".
				sTemp += m_bLockInfo.ToString();
				sTemp+= splitFlag;
				sTemp += m_bLockFile.ToString();
				sTemp+= splitFlag;
				
				sTemp += m_sCodingString;
				sTemp+= splitFlag;
				

				sTemp += m_sDigest;
				sTemp+= splitFlag;
				if (m_bSealInvalidated)
					sTemp += "1";
				else
					sTemp += "0";
				sTemp+= splitFlag;
				if (m_bInitSealInvalidated)
					sTemp += "1";
				else
					sTemp += "0";
				sTemp+= splitFlag;
				if (m_bResealChanged)
					sTemp += "1";
				else
					sTemp += "0";
				sTemp+= splitFlag;
				// A null reseal line or null string field adds nothing here, so it reads back as
				// an empty part and is skipped on import.
				sTemp += m_sResealLines[0];
				sTemp+= splitFlag;
				sTemp += m_sResealLines[1];
				sTemp+= splitFlag;
				sTemp += m_sResealLines[2];
				sTemp+= splitFlag;
				sTemp += m_sResealLines[3];
				sTemp+= splitFlag;
				sTemp += m_sResealLines[4];
				sTemp+= splitFlag;
				sTemp += m_sResealLines[5];
				sTemp+= splitFlag;
				sTemp += m_sPrintCtrlPassword;
				sTemp+= splitFlag;
				sTemp += m_sPrintPassword;
				sTemp+= splitFlag;
				sTemp += m_lPrintNum.ToString();
				sTemp+= splitFlag;
				sTemp += m_lPrintCurNum.ToString();
				sTemp+= splitFlag;
				sTemp += m_sServer;
				sTemp+= splitFlag;
				sTemp += m_sUserID;
				sTemp+= splitFlag;
				sTemp += m_sUserCompany;
				sTemp+= splitFlag;
				sTemp += m_sUserDepartment;
				sTemp+= splitFlag;
				sTemp += m_sUserName;
				sTemp+= splitFlag;
				sTemp += m_sUserPosition;
				sTemp+= splitFlag;
				
				sTemp += m_sReason;
				sTemp+= splitFlag;
				sTemp += m_sLocation;
				sTemp+= splitFlag;
				sTemp += m_dtUserTime.ToString();
				sTemp+= splitFlag;
				
				
				sTemp += m_sSealName;
				sTemp+= splitFlag;
				sTemp += m_sSealBody;
				sTemp+= splitFlag;
				sTemp += m_sSignatureName;
				sTemp+= splitFlag;
				sTemp += m_sSignatureBody;
				sTemp+= splitFlag;
				sTemp += m_sCertName;
				sTemp+= splitFlag;
				sTemp += m_sCertBody;
				sTemp+= splitFlag;
				sTemp += m_sWaterMarkName1;
				sTemp+= splitFlag;
				sTemp += m_sWaterMarkBody1;
				sTemp+= splitFlag;
				sTemp += m_sWaterMarkName2;
				sTemp+= splitFlag;
				sTemp += m_sWaterMarkBody2;
				sTemp+= splitFlag;
				sTemp += m_sWaterMarkName3;
				sTemp+= splitFlag;
				sTemp += m_sWaterMarkBody3;
				sTemp+= splitFlag;
				sTemp += m_sVerifyMessageName;
				sTemp+= splitFlag;
				sTemp += m_sVerifyMessageBody;
				sTemp+= splitFlag;
				// Body, then lock flag, then name, mirroring cases 45 to 47 in SetEntryData.
				sTemp += m_sTimeStampBody;
				sTemp+= splitFlag;
				if (m_bFileWasLocked)
                    sTemp += "1";
				else
                    sTemp += "0";
				sTemp+= splitFlag;
				sTemp += m_sTimeStampName;
				sTemp+= splitFlag;
				
				
				sTemp += m_sVersion;
				sTemp+= splitFlag;
				sTemp += m_lSealPageNo.ToString();
				sTemp+= splitFlag;
				// The end marker follows the last separator; SetEntryData never parses its part or
				// any text after it.
				sTemp+="UTCESealEntityEnd - Aldevik -2004 \r\n";
				

				// Any exception while building or encrypting yields an empty string, which
				// ExportFile treats as failure.
				strSealEntity = UTCEnDe.UTCEncryptString(sTemp);
                
			}
			catch (Exception)
			{
                strSealEntity = "";			
			}
			return strSealEntity;
            
        }
		/*************************************************************
		 * 功能: 	导出印章文件
		 * 输入:  fileName
		 * 限制:   无
		 * 返回:          true:	成功; 
		 *   		false: 	失败;
		 * 时间: 2004年1月20日
		 *************************************************************/
        public bool ExportFile(String fileName)
        {
            try
            {
               
				String str = "";				
				str = GetSealEntity();
				// An empty entity means GetSealEntity failed, so no file is written.
				if (str == null||str.Length==0)
				{
					return false;
				}
				// The encrypted text passes through s2b before writing, while ImportFile reads
				// files back through readfile and b2s. Exceptions from writing are caught below
				// and returned as false.
				UTCEnDe.writefile(fileName,UTCEnDe.s2b(str));
				return true;
            }
            catch(Exception)
            {
                return false;              
            }
        }

		/*************************************************************
		 * 功能: 获取印章实体日志
		 * 输入:  
		 * 限制:  m_lSealFunction;
		 *  		m_lOption;
		 * 			m_lEntityShow;
		 *			m_lAllowViewMode;
		 *			m_bLockInfo;
		 *			m_bLockFile;
		 *			m_sCodingString;
		 *			m_sDigest;
		 *			m_bSealInvalidated;
		 *			m_bInitSealInvalidated;
		 *			m_bResealChanged;
		 *			m_sServer;
		 *			m_sUserCompany;
		 *			m_sUserDepartment;
		 *			m_sUserName;
		 *			m_sUserPosition;
		 *			m_sReason;
		 *			m_sLocation;
		 *			m_dtUserTime;
		 * 返回:  日志字符串;
		 * 时间: 2004年1月22日
		 *************************************************************/
        public String GetSealLog()
        {
            String keyLog="";
			String tempChar="";
			// Each value is followed by a "--LOG--" separator; unlike the entity record, the log
			// has no start marker and is not encrypted.
			tempChar=String.Format("{0}\r\n--LOG--\r\n",m_lSealFunction);
			keyLog +=tempChar;
			tempChar=String.Format("{0}\r\n--LOG--\r\n",m_lOption);
			keyLog +=tempChar;
			tempChar=String.Format("{0}\r\n--LOG--\r\n",m_lEntityShow);
			keyLog +=tempChar;
			tempChar=String.Format("{0}\r\n--LOG--\r\n",m_lAllowViewMode);
			keyLog +=tempChar;
			tempChar=String.Format("{0}\r\n--LOG--\r\n",m_bLockInfo);
			keyLog +=tempChar;
			tempChar=String.Format("{0}\r\n--LOG--\r\n",m_bLockFile);
			keyLog +=tempChar;

			tempChar=m_sCodingString;
			keyLog +=tempChar;
			keyLog+="\r\n--LOG--\r\n";

			tempChar=m_sDigest;
			keyLog +=tempChar;
			keyLog+="\r\n--LOG--\r\n";

			// Bools are logged as 1 or 0 through the conditional, the same encoding the entity
			// record uses.
			tempChar=String.Format("{0}\r\n--LOG--\r\n",m_bSealInvalidated?1:0);
			keyLog +=tempChar;
			tempChar=String.Format("{0}\r\n--LOG--\r\n",m_bInitSealInvalidated?1:0);
			keyLog +=tempChar;
			tempChar=String.Format("{0}\r\n--LOG--\r\n",m_bResealChanged?1:0);
			keyLog +=tempChar;
				
			keyLog +=m_sServer;
			keyLog+="\r\n--LOG--\r\n";
			keyLog +=m_sUserCompany;
			keyLog+="\r\n--LOG--\r\n";
			keyLog +=m_sUserDepartment;
			keyLog+="\r\n--LOG--\r\n";
			// A non-empty fourth reseal line replaces the user name in the log: with
			// m_sResealLines[3] = "X" and m_sUserName = "Y", the log shows X.
			if (m_sResealLines[3]=="")
				keyLog +=m_sUserName;
			else
				keyLog +=m_sResealLines[3];
			keyLog+="\r\n--LOG--\r\n";
			keyLog +=m_sUserPosition;
			keyLog+="\r\n--LOG--\r\n";

			keyLog +=m_sReason;
			keyLog+="\r\n--LOG--\r\n";
			keyLog +=m_sLocation;
			keyLog+="\r\n--LOG--\r\n";

			tempChar=String.Format("{0}\r\n--LOG--\r\n",m_dtUserTime);
			keyLog +=tempChar;
			// The time value already ends with a "--LOG--" separator, so the entry closes with
			// that separator followed by the "--LOGLINE--" line.
			keyLog +="\r\n--LOGLINE--\r\n";

			return keyLog;
        }
        #endregion
    }
}
