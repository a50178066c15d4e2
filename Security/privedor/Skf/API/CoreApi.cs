/*
 * Wraps a smart-key device reached through the Lm_SApi SKF calls: it finds and connects a device,
 * opens its application, verifies the user PIN, and then manages containers, certificates and
 * files inside that application. The two handles, pDev and pApp, are kept per instance and
 * mirrored into SEntity.SKF_APP so other code sees the same connection. Each SKF status is stored
 * in rtn as well as returned. A device must be connected through InitKey, either directly or via a
 * constructor or LoginKey, before the container and file calls, which pass pApp straight to the
 * SKF functions. EndInitKey disconnects and zeroes both handles in both places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Pridevio.Entities;
using System.Management;
using System.Security.Cryptography.X509Certificates;
namespace PriveDor.Skf.API
{
    class CoreApi
    {
        /// <summary>
        /// Device handle from SKF_ConnectDev; 0 means no device is connected, which is what
        /// CheckPdev tests and InitKey uses to decide whether to enumerate.
        /// </summary>
        uint pDev = 0;
        /// <summary>
        /// Application handle from SKF_OpenApplication; 0 makes both LoginKey overloads open the
        /// application before verifying the PIN.
        /// </summary>
        uint pApp = 0;

        /// <summary>
        /// Compared against the public key OID's FriendlyName in ImportCert to choose the key blob
        /// type.
        /// </summary>
        const string OID_RSA = "RSA";
        const string OID_ECC = "ECC";


        /// <summary>
        /// Status of the most recent SKF call, shared by all methods. It starts at 0xFFFFFFFF, and
        /// some paths read it back later, for example LoginKey(keyPin, appname) when pApp is 0.
        /// </summary>
        internal uint rtn = 0xFFFFFFFF;

        /// <summary>
        /// Name of the opened application, written by InitKey through its out parameter and passed
        /// to LoginKey by the PIN constructor.
        /// </summary>
        string ApplicationName = string.Empty;
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="phdev"></param>
        /// <param name="ppapp"></param>
        public CoreApi(uint phdev,uint ppapp)
        {
            // A nonzero phdev is adopted as is, with no InitKey call, so the caller vouches that
            // it is already connected.
            if (phdev!=0)
            {
                pDev = phdev;
            }
            else
            {
                int n = 0;
                bool stop = false;
                do
                {
                    // Counting: on the tenth pass stop is set before InitKey runs, so InitKey is
                    // called at most 10 times, fewer if one returns SAR_OK.
                    n++;
                    Console.WriteLine("次数：" + n.ToString());
                    if (n >= 10)
                    {
                        stop = true;
                    }
                    rtn = InitKey(out ApplicationName);
                    if (rtn == MagicName.SAR_OK)
                    {
                        stop = true;
                    }

                } while (!stop);
            }
        
            // A nonzero ppapp replaces pApp even if InitKey just opened an application, so the
            // caller's handle wins.
            if (ppapp!=0)
            {
                pApp = ppapp;
            }
        }

        /// <summary>
        /// Like the two-argument constructor, but after a successful InitKey it also verifies a PIN
        /// through LoginKey; the PIN result is kept only in rtn.
        /// </summary>
        public CoreApi(uint phdev, uint ppapp,string keypin)
        {
            if (phdev != 0)
            {
                pDev = phdev;
            }
            else
            {
                int n = 0;
                bool stop = false;
                do
                {
                    n++;
                    if (n >= 10)
                    {
                        stop = true;
                    }
                    rtn = InitKey(out ApplicationName);
                    if (rtn == MagicName.SAR_OK)
                    {
                        stop = true;
                    }

                } while (!stop);
                if (rtn == MagicName.SAR_OK)
                {
                    // An empty keypin falls back to the PIN cached by a previous successful
                    // LoginKey(keyPin, appname); if that is empty too, construction throws.
                    if (string.IsNullOrEmpty(keypin))
                    {
                        keypin = UtcEUkey.KeyPin;
                    }
                    if (string.IsNullOrEmpty(keypin))
                    {
                        throw new Exception("未获取到钥匙密码");
                    }
                    // InitKey has already set pApp here, so LoginKey skips opening the application
                    // and goes straight to SKF_VerifyPIN.
                    rtn = this.LoginKey(keypin, ApplicationName);
                }
                else
                {
                    // If all InitKey attempts fail, the constructor returns early, so ppapp is
                    // ignored and rtn holds the last failure.
                    return;
                }
            }

            if (ppapp != 0)
            {
                pApp = ppapp;
            }
        }

        #region 导入证书

        /// <summary>
        /// Imports a certificate and its private key into a new container with a random name.
        /// certbase is tried first as Base64 DER data; if that throws, it is treated as a PFX path
        /// opened with pwd. Returns the first non-SAR_OK status or the certificate import status.
        /// </summary>
        internal uint ImportCert(string certbase, string pwd)
        {
            byte[] rndBytes = new byte[15];
            uint peContainer = 0;

            // Fifteen random bytes from the device become the container name through
            // Utils.ToHexString, which also names the RSA blob source.
            rtn = Lm_SApi.SKF_GenRandom(pDev, rndBytes, (uint)rndBytes.Length);
            if (rtn != MagicName.SAR_OK)
            {
                return rtn;
            }

            string str = Utils.ToHexString(rndBytes);
            StringBuilder container = new StringBuilder(str);
            rtn = Lm_SApi.SKF_CreateContainer(pApp, container, ref peContainer);
            if (rtn != MagicName.SAR_OK)
            {
                return rtn;
            }

            X509Certificate2 cert = null;
            try
            {
                // Any exception from Base64 decoding or parsing falls through to the file path and
                // password constructor; if that one fails as well, the exception propagates to the
                // caller.
                cert = new X509Certificate2(Convert.FromBase64String(certbase));
            }
            catch
            {
                cert = new X509Certificate2(certbase, pwd, X509KeyStorageFlags.Exportable);
            }
            string alg = cert.PublicKey.Oid.FriendlyName;

            // For an algorithm other than RSA or ECC no key is imported, and rtn still holds
            // SAR_OK from SKF_CreateContainer, so only the certificate is written.
            switch (alg)
            {
                case OID_RSA:
                    
                    Console.WriteLine(cert.HasPrivateKey ? cert.PrivateKey.ToString() : string.Empty);
                    // Without a private key this blob has default fields, and the import call
                    // receives it unchanged.
                    Lm_SApi.Struct_RSAPRIVATEKEYBLOB priKey_RSA = GetRsaPrivateKey(cert, str);
                    rtn = Lm_SApi.SKF_ImportExtRSAKeyPair(peContainer, true, ref priKey_RSA);
                    break;
                case OID_ECC:
                    // Receives certbase, so key bytes are only read when certbase is a path to an
                    // existing PFX file.
                    Lm_SApi.Struct_ECCPRIVATEKEYBLOB priKey_ECC = GetECCPrivateKey(certbase, pwd);
                    rtn = Lm_SApi.SKF_ImportExtECCKeyPair(peContainer, true, ref priKey_ECC);
                    break;
                default:
                    break;
            }

            if (rtn != MagicName.SAR_OK)
            {
                return rtn;
            }

            // Flag value 1 imports the certificate as a signing certificate, matching the key pair
            // imported with true above.
            uint bSignFlag = 1; //1:签名证书
            byte[] bCert = cert.GetRawCertData();

            rtn = Lm_SApi.SKF_ImportCertificate(peContainer, bSignFlag, bCert, (uint)bCert.Length);
            return rtn;
        }

        /// <summary>
        /// Copies the RSA private parameters into the SKF blob. The cast requires cert.PrivateKey
        /// to be an RSACryptoServiceProvider, and the using block disposes that key object
        /// afterward. cname is not read.
        /// </summary>
        private static Lm_SApi.Struct_RSAPRIVATEKEYBLOB GetRsaPrivateKey(X509Certificate2 cert,string cname)
        {
            Lm_SApi.Struct_RSAPRIVATEKEYBLOB priKey = new Lm_SApi.Struct_RSAPRIVATEKEYBLOB();
            if (cert.HasPrivateKey)
            {
                using (var rsaCsp = (RSACryptoServiceProvider)cert.PrivateKey)
                {
                    priKey.AlgID = 65536; //密钥算法标识（对称密码：SGD_SSF33，RSA：SGD_RSA）固定
                    // KeySize is in bits, for example 2048 for a 256-byte modulus.
                    priKey.BitLen = (uint)rsaCsp.KeySize;//密钥的模数的实际位长度

                    RSAParameters privParam = rsaCsp.ExportParameters(true);
                    priKey.Modulus = privParam.Modulus; //公开密钥对的模数n
                    byte[] publicExpponent = new byte[4];
                    // The exponent is right-aligned in 4 bytes. For e = 65537 the parameter bytes
                    // {01,00,01} are copied at index 1, giving {00,01,00,01}. An exponent longer
                    // than 4 bytes gives a negative start index and Array.Copy throws.
                    Array.Copy(privParam.Exponent, 0, publicExpponent, 4 - privParam.Exponent.Length, privParam.Exponent.Length);
                    priKey.PublicExponent = publicExpponent;//公开密钥对的公开指数e
                    priKey.PrivateExponent = privParam.D; //大整数
                    priKey.Prime1 = privParam.P; //大整数  素数p
                    priKey.Prime2 = privParam.Q;//大素数 与Prime1独立生成
                    priKey.Prime1Exponent = privParam.DP;//大整数 Prime1，满足DP=DModP-1
                    priKey.Prime2Exponent = privParam.DQ;//大整数 Prime2，满足DQ=DModQ-1
                    priKey.Coefficient = privParam.InverseQ;//大整数
                }
            }
            return priKey;
        }

        /// <summary>
        /// Builds an ECC private key blob with a fixed 256-bit length from the key entry of a
        /// PKCS#12 file read with BouncyCastle.
        /// </summary>
        private static Lm_SApi.Struct_ECCPRIVATEKEYBLOB GetECCPrivateKey(string pfxFile, string pwd)
        {
            Lm_SApi.Struct_ECCPRIVATEKEYBLOB priKey = new Lm_SApi.Struct_ECCPRIVATEKEYBLOB();
            priKey.BitLen = 256;
            // The certificate's own private key d, read from its PFX file and right-aligned in the
            // 64-byte buffer. A certificate given as Base64 data has no key, and the buffer stays zero.
            byte[] priKeyData = new byte[64];
            if (System.IO.File.Exists(pfxFile))
            {
                var store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
                using (var pfx = System.IO.File.OpenRead(pfxFile))
                {
                    store.Load(pfx, pwd.ToCharArray());
                }
                // First alias holding a key entry; First throws InvalidOperationException if the
                // store has none. The key is cast to ECPrivateKeyParameters, so a non-EC key
                // throws.
                string alias = store.Aliases.Cast<string>().First(store.IsKeyEntry);
                byte[] d = ((Org.BouncyCastle.Crypto.Parameters.ECPrivateKeyParameters)store.GetKey(alias).Key).D.ToByteArrayUnsigned();
                // ToByteArrayUnsigned drops leading zero bytes. A 32-byte d lands at index 32, and
                // a 31-byte d lands at index 33, with the gap staying zero.
                Array.Copy(d, 0, priKeyData, priKeyData.Length - d.Length, d.Length);
            }
            priKey.PrivateKey = priKeyData;
            return priKey;
        }

        

        #endregion

        #region 容器操作

        /// <summary>
        /// 创建容器
        /// </summary>
        /// <param name="name"></param>
        internal uint CreateContainer(string name, out uint pcontainer)
        {
            // Set before the call so the out value is 0 whenever SKF_CreateContainer does not fill
            // it.
            pcontainer = 0;
            StringBuilder container = new StringBuilder(name);
            rtn = Lm_SApi.SKF_CreateContainer(pApp, container, ref pcontainer);
            return rtn;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal uint DeleteContainer(string name)
        {
            StringBuilder container = new StringBuilder(name);
            rtn = Lm_SApi.SKF_DeleteContainer(pApp, container);
            return rtn;
        }
        /// <summary>
        /// 获取证书
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="bSignFlag"></param>
        internal uint EnumCerts(bool bSignFlag,out X509Certificate2Collection certcoll)
        {
            uint pcontainer = 0;

            certcoll = new X509Certificate2Collection();

            // Container names are read into a single 256-byte buffer, which Utils.GetStringName
            // splits into individual names.
            byte[] bName = new byte[256];
            uint uiSize = 256;

            rtn = Lm_SApi.SKF_EnumContainer(pApp, bName, ref uiSize);
            if (rtn != MagicName.SAR_OK)
            {
                return rtn;
            }


            foreach (var v in Utils.GetStringName(bName))
            {
                var cert_item = v.ToString();
                if (string.IsNullOrEmpty(cert_item))
                {
                    continue;
                }
                StringBuilder container = new StringBuilder(cert_item);

                rtn = Lm_SApi.SKF_OpenContainer(pApp, container, ref pcontainer);
                if (rtn != MagicName.SAR_OK)
                {
                    return rtn;
                }

                byte[] bCert = new byte[4096];
                uint bLen = 4096;

                // bLen goes in as the buffer capacity of 4096 and comes back as the real
                // certificate length, which sizes the copy below.
                rtn = Lm_SApi.SKF_ExportCertificate(pcontainer, bSignFlag, bCert, ref bLen);

                if (rtn==MagicName.SAR_OK)
                {
                    byte[] uubCert = new byte[bLen];
                    Array.Copy(bCert, 0, uubCert, 0, bLen);
                    X509Certificate2 cert = new X509Certificate2(uubCert);
                    certcoll.Add(cert);
                }
            }
            // pcontainer is reused for every open, so this closes the handle from the last
            // container opened, or passes 0 when no names were found.
            rtn = Lm_SApi.SKF_CloseContainer(pcontainer);
            return rtn;
        }
        /// <summary>
        /// 枚举容器
        /// </summary>
        internal List<string> EnumContainers()
        {
            List<string> cname = new List<string>();

            byte[] bName = new byte[256];
            uint uiSize = 256;


            rtn = Lm_SApi.SKF_EnumContainer(pApp, bName, ref uiSize);
            if (rtn != MagicName.SAR_OK)
            {
                
                return null;
            }
            if (uiSize>0)
            {
                foreach (var v in Utils.GetStringName(bName))
                {
                    var cert_item = v.ToString();
                    if (string.IsNullOrEmpty(cert_item))
                    {
                        continue;
                    }
                    cname.Add(cert_item);
                }
            }
            return cname;
        }

        #endregion

        #region 文件操作

        /// <summary>
        /// 读取指定文件信息
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        internal SEntity.SKF_FileInfo ReadFileInfo(string filename)
        {
            StringBuilder fiename = new StringBuilder(filename);
            SEntity.SKF_FileInfo info = new SEntity.SKF_FileInfo();
            rtn = Lm_SApi.SKF_GetFileInfo(pApp, fiename, ref info);
            return info;
        }
        /// <summary>
        /// 读取指定文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        internal string ReadFile(string filename)
        {
            StringBuilder fiename = new StringBuilder(filename);
            
            // A size of 0 covers both an empty file and a failed info lookup, and either way
            // yields null without reading.
            uint fsi = ReadFileInfo(filename).FileSize;

            if (fsi <= 0)
            {
                return null;
            }
            uint ui32FileOffset = Convert.ToUInt32(fsi);

            byte[] bb = new byte[fsi];

            uint ui32Offset = 0;
            uint ui32Len = Convert.ToUInt32(bb.Length);
            // Reads fsi bytes starting at offset 0 into bb; the status is stored in rtn and not
            // checked, so the buffer is decoded even after a failed read.
            rtn = Lm_SApi.SKF_ReadFile(pApp, fiename, ui32Offset, ui32FileOffset, bb, ref ui32Len);

            return Utils.GetString(bb);
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        internal uint DeleteFile(string filename)
        {
            StringBuilder fiename = new StringBuilder(filename);
            rtn = Lm_SApi.SKF_DeleteFile(pApp, fiename);
            return rtn;
        }
        /// <summary>
        /// 读取文件列表
        /// </summary>
        /// <returns></returns>
        internal List<SEntity.SKF_FileInfo> EnumFileInfo()
        {
            var fileInfo = new List<SEntity.SKF_FileInfo>();

            byte[] bFiles = new byte[512];
            uint sStr = 512;

            rtn = Lm_SApi.SKF_EnumFiles(pApp, bFiles, ref sStr);
            if (rtn != MagicName.SAR_OK)
            {
                return null;
            }
            foreach (var v in Utils.GetStringName(bFiles))
            {
                var item = v.ToString();
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }
                var info = ReadFileInfo(item);
                if (info.FileSize>0)
                {
                    fileInfo.Add(info);
                }

            }
            return fileInfo;
        }

        /// <summary>
        ///读取加密章数据
        /// </summary>
        /// <returns></returns>
        internal List<UtcESeal> EnumEncSealsData()
        {
            var seals = new List<UtcESeal>();

            byte[] bFiles = new byte[512];
            uint sStr = 512;

            rtn = Lm_SApi.SKF_EnumFiles(pApp, bFiles, ref sStr);
            if (rtn != MagicName.SAR_OK)
            {
                return null;
            }
            foreach (var v in Utils.GetStringName(bFiles))
            {
                var item = v.ToString();
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                if (Utils.CheckIsSeal(item)==false)
                {
                    continue;
                }
                var sealData = this.ReadFile(item);                
                var entity = new UtcESeal();
                entity.Value = sealData;
                entity.Id = item;
                entity.Name = "";
                entity.Signature = "";
                seals.Add(entity);
            }
            return seals;
        }



        /// <summary>
        /// 读取印章图片数据，注意：1.0带私钥，1.2不带私钥（印章再1.0生成的电子印章）
        /// </summary>
        /// <param name="key">私钥</param>
        /// <returns></returns>
        internal List<UtcESeal> EnumSealsData(string key,UtcEnums.SealSignType sealType=UtcEnums.SealSignType.NoEncSealStr)
        {
            switch (sealType)
            {
                case UtcEnums.SealSignType.EncSealStr:
                    return EnumEncSealsData();
                default:
                    return EnumSealsData(key);
            }
           
        }
        /// <summary>
        /// Like EnumEncSealsData, but each file's text is decrypted with key through
        /// TorbeRio.PRIDEVIOEnDe.UTCDecryptString, and the result is stored as Base64.
        /// </summary>
        internal List<UtcESeal> EnumSealsData(string key)
        {
            var seals = new List<UtcESeal>();
            byte[] bFiles = new byte[512];
            uint sStr = 512;

            rtn = Lm_SApi.SKF_EnumFiles(pApp, bFiles, ref sStr);
            if (rtn != MagicName.SAR_OK)
            {
                return null;
            }
            foreach (var v in Utils.GetStringName(bFiles))
            {
                var item = v.ToString();
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                if (Utils.CheckIsSeal(item) == false)
                {
                    continue;
                }

                var sealBase64= Convert.ToBase64String(TorbeRio.PRIDEVIOEnDe.UTCDecryptString(this.ReadFile(item), key));

                var entity = new UtcESeal();
                entity.Value = sealBase64;
                entity.Id = item;
                entity.Name = "";
                entity.Signature = "";
                seals.Add(entity);
            }
            return seals;
        }
        /// <summary>
        /// 创建文件并写入内容
        /// </summary>
        /// <param name="name"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        internal uint CreateAndWriteFile(string name, string data)
        {
            StringBuilder fiename = new StringBuilder(name);
            uint fileLen = uint.Parse(data.Length.ToString());
            uint readrights = 16;
            uint writerights = 16;
            rtn = Lm_SApi.SKF_CreateFile(pApp, fiename, fileLen, readrights, writerights);
            if (rtn==MagicName.SAR_OK)
            {
                uint ui32Offset = 0;
                byte[] texts = Utils.GetBytes(data);
                uint ui32Len = Convert.ToUInt32(texts.Length);
                rtn = Lm_SApi.SKF_WriteFile(pApp, fiename, ui32Offset, texts, ui32Len);
            }
            else
            {
                return rtn;
            }
            return rtn;
        }
        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal uint WriteFile(string name, string data)
        {
            CheckPdev();
            StringBuilder fiename = new StringBuilder(name);

            uint ui32Offset = 0;
            byte[] texts = Utils.GetBytes(data);
            uint ui32Len = Convert.ToUInt32(texts.Length);
            rtn = Lm_SApi.SKF_WriteFile(pApp, fiename, ui32Offset, texts, ui32Len);

            return rtn;
        }
        /// <summary>
        /// 创建文件
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal uint CreateFile(string name,int fileLen)
        {
            CheckPdev();
            StringBuilder fiename = new StringBuilder(name);
            // uint.Parse of a negative length throws OverflowException before the device is
            // touched.
            uint filelen = uint.Parse(fileLen.ToString());
            uint readrights = 16;
            uint writerights = 16;
            rtn = Lm_SApi.SKF_CreateFile(pApp, fiename, filelen, readrights, writerights);

            return rtn;
        }

        #endregion
        /// <summary>
        /// 获取key的基本信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        internal uint GetKeyInfo(ref Lm_SApi.DEVINFO info)
        {
            bool lsContinue = false;
            try
            {
                lsContinue = true;
            }
            catch { }

            if (lsContinue)
            {
                CheckPdev();
                info = new Lm_SApi.DEVINFO();
                rtn = Lm_SApi.SKF_GetDevInfo(pDev, ref info);
                if (rtn == MagicName.SAR_OK)
                {
                    SEntity.SKF_APP.DeviceInfo = info;
                }
                return rtn;
            }
            else
            {
                info = SEntity.SKF_APP.DeviceInfo;
                return MagicName.SAR_OK;
            }
        }

        #region 公共操作

        /// <summary>
        /// Disconnects the device and clears both handles locally and in SEntity.SKF_APP. After
        /// this call, InitKey must run again before any device or application call.
        /// </summary>
        public uint EndInitKey()
        {
            CheckPdev();
            rtn= Lm_SApi.SKF_DisConnectDev(pDev);
            try
            {
                this.pDev = 0;
                this.pApp = 0;
                SEntity.SKF_APP.phdev = 0;
                SEntity.SKF_APP.ppapp = 0;
            }
            catch
            {

            }
            return rtn;

        }
        internal void CheckPdev()
        {
            if (pDev==0)
            {
                throw new Exception("电子钥匙未准备好，请稍后在试");
            }
        }
        /// <summary>
        /// Used when a step after connecting fails. It disconnects, clears the device handle in
        /// both places, and passes the failing status through unchanged; pApp is left as it was.
        /// </summary>
        private uint ResetDev(uint status)
        {
            Lm_SApi.SKF_DisConnectDev(pDev);
            pDev = 0;
            SEntity.SKF_APP.phdev = 0;
            return status;
        }
        /// <summary>
        /// Connects the first present device and opens the first application it reports, publishing
        /// both handles to SEntity.SKF_APP. When pDev is already nonzero it returns SAR_OK at once
        /// and apName stays empty.
        /// </summary>
        internal uint InitKey(out string apName)
        {
            apName = string.Empty;
            if (this.pDev==0)
            {
                //枚举
                bool bPresent = true;
                StringBuilder sDevName = new StringBuilder(256);
                uint sDevNameSize = 256;
                rtn = Lm_SApi.SKF_EnumDev(bPresent, sDevName, ref sDevNameSize);
                // An empty device name returns whatever SKF_EnumDev reported, which can be SAR_OK,
                // and pDev stays 0.
                if (sDevName.ToString()==null||sDevName.ToString()=="")
                {
                    return rtn;
                }
                //连接
                rtn = Lm_SApi.SKF_ConnectDev(sDevName.ToString(), ref pDev);

                if (rtn != MagicName.SAR_OK)
                {
                    return rtn;
                }

                // The device handle is published before the application is opened; it is cleared
                // again if enumerating or opening the application fails.
                SEntity.SKF_APP.phdev = pDev;

                //枚举应用
                sDevNameSize = 512;
                byte[] szAppName = new byte[512];

                rtn = Lm_SApi.SKF_EnumApplication(pDev, szAppName, ref sDevNameSize);

                if (rtn != MagicName.SAR_OK)
                {
                    return ResetDev(rtn);
                }
                var enumnames = Utils.GetStringName(szAppName);
                // Throws when the second entry from Utils.GetStringName is longer than one
                // character.
                if (enumnames[1].Length>1)
                {
                    throw new Exception("Too many keys inserted");
                }
                apName = enumnames[0];
                ApplicationName = apName;
                if (rtn!=MagicName.SAR_OK)
                {
                    return rtn;
                }
                rtn = Lm_SApi.SKF_OpenApplication(pDev, apName, ref pApp);
                if (rtn!=MagicName.SAR_OK)
                {
                    return ResetDev(rtn);
                }
                SEntity.SKF_APP.ppapp = pApp;

                return rtn;
            }
            return MagicName.SAR_OK;
        }
        /// <summary>
        /// Only acts when pApp is 0: it connects if needed (up to 10 InitKey attempts), opens the
        /// application, and verifies the user PIN. When pApp is already set it returns SAR_OK
        /// without verifying anything.
        /// </summary>
        internal uint LoginKey(string keyPin)
        {
            string apName = string.Empty;
            if (pApp==0)
            {
                if (string.IsNullOrEmpty(this.ApplicationName))
                {
                    //枚举
                    int n = 0;
                    bool t = false;
                    do
                    {
                        n++;
                        if (n >= 10)
                        {
                            t = true;
                        }
                        // The out argument writes straight into the ApplicationName field, which
                        // the next line copies.
                        rtn = InitKey(out ApplicationName);
                        if (rtn == MagicName.SAR_OK)
                        {
                            t = true;
                        }
                    } while (!t);
                    apName = ApplicationName;
                }
                else
                {
                    apName = ApplicationName;
                }
                // When ApplicationName was already known, no InitKey ran, so this tests the rtn
                // left by an earlier call.
                if (rtn != MagicName.SAR_OK)
                {
                    return rtn;
                }
                SEntity.SKF_APP.phdev = pDev;
                rtn = Lm_SApi.SKF_OpenApplication(pDev, apName, ref pApp);
                if (rtn != MagicName.SAR_OK)
                {
                    return rtn;
                }
                SEntity.SKF_APP.ppapp = pApp;

                StringBuilder password = new StringBuilder(16);
                password.Append(keyPin);
                uint pwframes = Convert.ToUInt32(password.Length);
                rtn = Lm_SApi.SKF_VerifyPIN(pApp, (uint)MagicName.USER_TYPE, password, ref pwframes);

                if (rtn != MagicName.SAR_OK)
                {
                    // As in the two-argument overload, pwframes is returned on failure (rtn when it is
                    // zero), but this overload never caches the PIN.
                    return pwframes != 0 ? pwframes : rtn;
                }
                return rtn;
            }
            return MagicName.SAR_OK;
        }

        /// <summary>
        /// Opens appname if pApp is 0, then always verifies keyPin. Only this overload caches a
        /// verified PIN, which the PIN constructor later falls back to.
        /// </summary>
        internal uint LoginKey(string keyPin,string appname)
        {
            if (pApp==0)
            {

                // No SKF call precedes this check, so a failure status left in rtn by an earlier
                // call stops the open.
                if (rtn != MagicName.SAR_OK)
                {
                    return rtn;
                }
                rtn = Lm_SApi.SKF_OpenApplication(pDev, appname, ref pApp);
                if (rtn != MagicName.SAR_OK)
                {
                    return rtn;
                }
                SEntity.SKF_APP.ppapp = pApp;
            }
            StringBuilder password = new StringBuilder(16);
            password.Append(keyPin);
            uint pwframes = Convert.ToUInt32(password.Length);
            rtn = Lm_SApi.SKF_VerifyPIN(pApp, (uint)MagicName.USER_TYPE, password, ref pwframes);

            if (rtn != MagicName.SAR_OK)
            {
                // On a failed verification this returns the value SKF_VerifyPIN left in pwframes,
                // or rtn when that is zero; the status itself stays in rtn.
                return pwframes != 0 ? pwframes : rtn;
            }
            // The PIN is cached only after SKF_VerifyPIN succeeds, both in SEntity.SKF_APP and in
            // UtcEUkey.
            SEntity.SKF_APP.KeyPin = keyPin;
            Pridevio.Entities.UtcEUkey.KeyPin = keyPin;

            return rtn;
        }
        #endregion
    }

    
}
