/*
 * Reads, exports, deletes and imports signing material on a PKCS#11 token, and lists attached USB
 * and HID devices. The seal methods log in through GetKeyInfoWithOutLogout, whose result holds the
 * token's data objects at index 0 and its token info at index 1. They then act on the shared
 * static Service._selectedSlot that this call leaves selected. Certificate deletion instead loads
 * the library, picks a slot and logs in on its own. Each seal or certificate operation reports
 * through a TorbeRio.Return serialized to JSON, with Code "0" on success, and most release the
 * session in a finally block so early returns still log out.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Pridevio.Utils.NLog;
using TorbeRio;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace privedor{
  internal partial class Service
  {
    /// <summary>
    /// Deletes the first data object whose label equals num, using the slot selected during login.
    /// A null or empty pin or num is rejected before the try block, so no session is opened and the
    /// finally block does not run.
    /// </summary>
    public string DelSealInfo(string pin, string num)
    {
      CKR ckr = CKR.CKR_OK;
      TorbeRio.Return @return = new TorbeRio.Return();
      Pridevio.Utils.PRIDEVIOServices utcServices = new Pridevio.Utils.PRIDEVIOServices();
      if (pin == null || pin.Equals("") || (num == null || num.Equals("")))
      {
        @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
        return JsonConvert.SerializeObject((object) @return);
      }
      try
      {
        // GetKeyInfoWithOutLogout leaves the session logged in and the slot selected, which the
        // deletion below relies on; the finally block performs the logout.
        List<object> keyInfoWithOutLogout = this.GetKeyInfoWithOutLogout(pin);
        List<Pkcs11DataObjectInfo> pkcs11DataObjectInfoList = (List<Pkcs11DataObjectInfo>) keyInfoWithOutLogout[0];
        if (pkcs11DataObjectInfoList == null)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
          logger.Error(JsonConvert.SerializeObject((object) @return));
          return JsonConvert.SerializeObject((object) @return);
        }
        // A missing token info is reported with its own code, separate from the one used for a
        // missing object list.
        if ((Pkcs11TokenInfo) keyInfoWithOutLogout[1] == null)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000035));
          logger.Error(JsonConvert.SerializeObject((object) @return));
          return JsonConvert.SerializeObject((object) @return);
        }
        logger.Info("p11doi的元素个数" + pkcs11DataObjectInfoList.Count.ToString());
        int num1 = 0;
        foreach (Pkcs11DataObjectInfo pkcs11DataObjectInfo in pkcs11DataObjectInfoList)
        {
          string str = pkcs11DataObjectInfo.CkaLabel;
          logger.Info("CkaApplication:" + pkcs11DataObjectInfo.CkaApplication + "，CkaLabel：" + str);
          // Labels are matched with and without a trailing NUL character, so num "11" matches a
          // stored label of "11" or "11\0"; a label with any other extra text is skipped.
          if (str != null && (str.Equals(num) || str.Equals(num + "\0")))
          {
            ++num1;
            // Only the first matching object is deleted: both the success and failure branches
            // return at once, so later objects with the same label stay on the token.
            ckr = Pridevio.Cores.UTCKey.DeleteObjectFormKey(Service._selectedSlot, pkcs11DataObjectInfo);
            if (ckr == CKR.CKR_OK)
            {
              @return.Code = "0";
              @return.Result = "success";
            }
            else
            {
              @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000018));
              // The raw CKR value is appended to the log because the returned code does not carry
              // it.
              logger.Error(JsonConvert.SerializeObject((object) @return) + "|" + ckr.ToString());
            }
            return JsonConvert.SerializeObject((object) @return);
          }
        }
        // The loop returns on the first match, so reaching this point means no label matched and
        // num1 is still zero.
        if (num1 == 0)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000039));
          logger.Error("找不到印章数据：" + num1.ToString());
          return JsonConvert.SerializeObject((object) @return);
        }
      }
      catch (Exception ex)
      {
        // Exceptions from login, enumeration or deletion become the returned JSON through
        // HandleException; the finally block still logs out and disposes the library.
        return utcServices.HandleException(ex, out @return);
      }
      finally
      {
        LogOutFromSlot();
        this.DisposeLibrary();
      }
      return JsonConvert.SerializeObject((object) @return);
    }

    /// <summary>
    /// Performs the same label lookup and single deletion as the two-argument overload, but logs in
    /// through GetKeyInfoWithOutLogout(pin, proID). Its finally block only logs out and does not
    /// call DisposeLibrary.
    /// </summary>
    public string DelSealInfo(string pin, string num, string proID)
    {
      CKR ckr = CKR.CKR_OK;
      TorbeRio.Return @return = new TorbeRio.Return();
      Pridevio.Utils.PRIDEVIOServices utcServices = new Pridevio.Utils.PRIDEVIOServices();
      if (pin == null || pin.Equals("") || (num == null || num.Equals("")))
      {
        @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
        return JsonConvert.SerializeObject((object) @return);
      }
      try
      {
        List<object> keyInfoWithOutLogout = this.GetKeyInfoWithOutLogout(pin, proID);
        List<Pkcs11DataObjectInfo> pkcs11DataObjectInfoList = (List<Pkcs11DataObjectInfo>) keyInfoWithOutLogout[0];
        if (pkcs11DataObjectInfoList == null)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
          logger.Error(JsonConvert.SerializeObject((object) @return));
          return JsonConvert.SerializeObject((object) @return);
        }
        if ((Pkcs11TokenInfo) keyInfoWithOutLogout[1] == null)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000035));
          logger.Error(JsonConvert.SerializeObject((object) @return));
          return JsonConvert.SerializeObject((object) @return);
        }
        logger.Info("p11doi的元素个数" + pkcs11DataObjectInfoList.Count.ToString());
        bool flag1 = false;
        foreach (Pkcs11DataObjectInfo pkcs11DataObjectInfo in pkcs11DataObjectInfoList)
        {
          string str = pkcs11DataObjectInfo.CkaLabel;
          logger.Info("CkaApplication:" + pkcs11DataObjectInfo.CkaApplication + "，CkaLabel：" + str);
          if (str != null && (str.Equals(num) || str.Equals(num + "\0")))
          {
            flag1 = true;
            // The deletion call has its own handler, so a failure there is converted by
            // HandleException and returned at once, before the outer handler is reached.
            try
            {
              ckr = Pridevio.Cores.UTCKey.DeleteObjectFormKey(Service._selectedSlot, pkcs11DataObjectInfo);
            }
            catch (Exception ex)
            {
              return utcServices.HandleException(ex, out @return);
            }
            if (ckr == CKR.CKR_OK)
            {
              @return.Code = "0";
              @return.Result = "success";
            }
            else
            {
              @return = UTCENUM.codeStr(UTCENUM.DES((Enum  ) CODECLA.E0x03000018));
              logger.Error(JsonConvert.SerializeObject((object) @return) + "|" + ckr.ToString());
            }
            return JsonConvert.SerializeObject((object) @return);
          }
        }
        // With no matching label, the code and message are set directly on the existing Return
        // object instead of through UTCENUM.codeStr, then serialized after the try block.
        if (!flag1)
        {
          @return.Code = "0x03000041";
          @return.Message = "没有印章";
        }
      }
      catch (Exception ex)
      {
        return utcServices.HandleException(ex, out @return);
      }
      finally
      {
        LogOutFromSlot();
      }
      return JsonConvert.SerializeObject((object) @return);
    }

    /// <summary>
    /// Deletes every certificate on the token whose subject distinguished name equals dn. After
    /// each successful certificate deletion it also deletes the keys that share the certificate's
    /// CKA_ID. Unlike the seal methods, it loads the library, chooses a slot and logs in itself.
    /// </summary>
    public string DelCertInfo(string dn, string pin)
    {
      // ckr starts at this value so that the login handler below can tell Login threw before
      // returning any CKR value.
      CKR ckr = (CKR) 1000U;
      TorbeRio.Return returnn = new TorbeRio.Return();
      Pridevio.Utils.PRIDEVIOServices utcServices = new Pridevio.Utils.PRIDEVIOServices();
      if (dn == null || dn.Equals("") || (pin == null || pin.Equals("")))
      {
        returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
        return JsonConvert.SerializeObject((object) returnn);
      }
      List<Pkcs11CertificateInfo> pkcs11CertificateInfoList = new List<Pkcs11CertificateInfo>();
      List<Pkcs11KeyInfo> pkcs11KeyInfoList1 = new List<Pkcs11KeyInfo>();
      try
      {
        // The library is chosen from the result of getKeyTypeAndLoadDll and stored in the static
        // _selectedLibrary, which other Service members share.
        List<string> keyTypeAndLoadDll = utcServices.getKeyTypeAndLoadDll();
        Service._selectedLibrary = utcServices.LoadDllLibrary(keyTypeAndLoadDll);
        if (Service._selectedLibrary == null)
        {
          returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000009));
          logger.Error(JsonConvert.SerializeObject((object) returnn));
          // Setup failures are thrown with the code and message joined by "UTCError", so the outer
          // catch passes them to HandleException.
          throw new Exception(returnn.Code + "UTCError" + returnn.Message);
        }
        if (Service._selectedLibrary.Slots.Count <= 0)
        {
          returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000006));
          logger.Error(JsonConvert.SerializeObject((object) returnn));
          throw new Exception(returnn.Code + "UTCError" + returnn.Message);
        }
        try
        {
          List<Pkcs11Slot> slots = Service._selectedLibrary.Slots;
          // The first slot whose ReadTokenInfo returns a non-null token becomes the selected slot.
          // A slot that throws is logged and skipped: if slot 0 throws and slot 1 answers, slot 1
          // is chosen.
          for (int index = 0; index < slots.Count; ++index)
          {
            Pkcs11TokenInfo pkcs11TokenInfo = (Pkcs11TokenInfo) null;
            try
            {
              pkcs11TokenInfo = slots[index].ReadTokenInfo();
            }
            catch (Exception ex)
            {
              NLogger logger1 = logger;
              Exception exception = ex;
              string str;
              if (ex == null)
              {
                str = (string) null;
              }
              else
              {
                str = exception.ToString();
              }
              string message = "查找钥匙信息出现错误：" + str;
              logger1.Error(message);
            }
            if (pkcs11TokenInfo == null)
            {
              logger.Info("无可用的slot");
            }
            else
            {
              Service._selectedSlot = slots[index];
              logger.Info("找到可用的slot");
              break;
            }
          }
        }
        catch (Exception ex)
        {
          returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000000), ex);
          logger.Error(ex.ToString());
          throw new Exception(returnn.Code + "UTCError" + returnn.Message);
        }
        // _selectedSlot is a static field, so this check fires only when the loop chose nothing
        // and no earlier call had set it.
        if (Service._selectedSlot == null)
        {
          returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) Pridevio.Entities.UtcErrs.ErrCode.E03300002));
          logger.Error(JsonConvert.SerializeObject((object) returnn));
          throw new Exception(returnn.Code + "UTCError" + returnn.Message);
        }
        try
        {
          // If Login throws, ckr keeps its previous value, and that value decides the recovery
          // path below.
          ckr = Service._selectedSlot.Login(Service._userType, pin);
        }
        catch (Exception ex1)
        {
          returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000027));
          logger.Error(utcServices.index(ckr) + ",登录失败" + ex1.ToString());
          if (ckr == CKR.CKR_USER_ALREADY_LOGGED_IN)
          {
            try
            {
              Service._selectedSlot.Logout();
              ckr = Service._selectedSlot.Login(Service._userType, pin);
              logger.Error(ckr.ToString() + ",登录失败后在来一次：" + ex1.ToString());
            }
            catch (Exception ex2)
            {
              logger.Error(ckr.ToString() + ",登录失败1" + ex2.ToString());
            }
          }
          else if (ckr == (CKR) 1000U)
          {
            try
            {
              // When Login threw before assigning ckr, the slot is selected again through
              // GetSelectedSlot(pin) and ckr is forced to CKR_OK, so the certificate and key reads
              // below go ahead.
              Pridevio.Utils.PRIDEVIOServices utcServices1 = new Pridevio.Utils.PRIDEVIOServices();
              Service._selectedSlot = utcServices1.GetSelectedSlot(pin);
              ckr = CKR.CKR_OK;
              logger.Error(ckr.ToString() + ",登录失败后在来一次：" + ex1.ToString());
            }
            catch (Exception ex2)
            {
              logger.Error(ckr.ToString() + ",登录失败1" + ex2.ToString());
            }
          }
        }
        // Login may also return CKR_USER_ALREADY_LOGGED_IN without throwing. The session is then
        // logged out and logged in again with this pin; a second failure is only logged.
        if (ckr == CKR.CKR_USER_ALREADY_LOGGED_IN)
        {
          try
          {
            Service._selectedSlot.Logout();
            ckr = Service._selectedSlot.Login(Service._userType, pin);
          }
          catch (Exception ex)
          {
            logger.Error(utcServices.index(ckr) + ",登录失败2" + ex.ToString());
          }
        }
        // Both lists are read once, before any deletion, and the key list is reused for every
        // matching certificate.
        pkcs11CertificateInfoList = Service._selectedSlot.ReadCertificates();
        pkcs11KeyInfoList1 = Service._selectedSlot.ReadKeys();
        if (pkcs11CertificateInfoList.Count > 0)
        {
          logger.Error("所有证书的数量：" + pkcs11CertificateInfoList.Count.ToString());
          if (pkcs11CertificateInfoList != null && pkcs11CertificateInfoList.Count > 0)
          {
            foreach (Pkcs11CertificateInfo pkcs11CertificateInfo in pkcs11CertificateInfoList)
            {
              if (pkcs11CertificateInfo != null && pkcs11CertificateInfo.CkaLabel != null)
              {
                // CkaValue is parsed as an X.509 certificate, and its subject name string is
                // compared to dn with exact, case-sensitive equality. A DN written with different
                // spacing or component order does not match.
                X509Certificate2 x509Certificate2 = new X509Certificate2(pkcs11CertificateInfo.CkaValue);
                string s = x509Certificate2.SubjectName.Name;
                if (dn.Equals(s))
                {
                  ckr = Service._selectedSlot.DeleteObject(pkcs11CertificateInfo);
                  if (ckr == CKR.CKR_OK)
                  {
                    // Certificate and key IDs are compared as strings decoded with
                    // Encoding.Default, and each key with an equal ID is deleted. ckr ends up
                    // holding the result of the last key deletion, or the certificate deletion
                    // result if no key matched, and that decides the reported status.
                    string str = Encoding.Default.GetString(pkcs11CertificateInfo.CkaId);
                    foreach (Pkcs11KeyInfo pkcs11KeyInfo in pkcs11KeyInfoList1)
                    {
                      string keyId = Encoding.Default.GetString(pkcs11KeyInfo.CkaId);
                      if (str.Equals(keyId))
                        ckr = Service._selectedSlot.DeleteObject(pkcs11KeyInfo);
                    }
                  }
                  // The loop keeps going after a match, so with several certificates carrying the
                  // same DN each is deleted and returnn reflects the last one. If none matches,
                  // returnn stays the empty Return created at the start.
                  if (ckr == CKR.CKR_OK)
                  {
                    returnn.Code = "0";
                    returnn.Result = "success";
                  }
                  else
                  {
                    returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000019));
                    logger.Error(JsonConvert.SerializeObject((object) returnn) + "|" + ckr.ToString());
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        return utcServices.HandleException(ex, out returnn);
      }
      finally
      {
        LogOutFromSlot();
        this.DisposeLibrary();
      }
      return JsonConvert.SerializeObject((object) returnn);
    }

    /// <summary>
    /// Imports a Base64 certificate into the named container through three calls made in order: set
    /// the key algorithm, set the CSP information with the key length, then import the signing
    /// certificate. Each call runs only if the previous one returned true, and any false result
    /// ends in the same import error code.
    /// </summary>
    internal string SetCertInfo(
      string certInfo,
      string cspName,
      string keyAlgorithm,
      int keyLength,
      string containerName,
      int certType,
      Dictionary<string, string> recordData)
    {
      TorbeRio.Return returnn = new TorbeRio.Return();
      // certType is overwritten with 1 before validation, so the type check below passes and the
      // signing-certificate import branch runs for every caller.
      certType = 1;
      Pridevio.Utils.PRIDEVIOServices utcServices = new Pridevio.Utils.PRIDEVIOServices();
      // When the "NeedSetCert" entry in the "Cert" profile section contains "false", success is
      // returned before any argument is checked.
      if (UTCEnDe.readProfile("Cert", "NeedSetCert")[0].Contains("false"))
      {
        returnn.Code = "0";
        returnn.Result = "success";
        return JsonConvert.SerializeObject((object) returnn);
      }
      if (certInfo == null || certInfo.Equals(string.Empty))
      {
        logger.Error("证书内容为空");
        returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
        return JsonConvert.SerializeObject((object) returnn);
      }
      if (cspName == null || cspName.Equals(string.Empty))
      {
        logger.Error("csp内容为空");
        returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
        return JsonConvert.SerializeObject((object) returnn);
      }
      if (keyAlgorithm == null || keyAlgorithm.Equals(string.Empty))
      {
        logger.Error("算法内容为空");
        returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
        return JsonConvert.SerializeObject((object) returnn);
      }
      // Only key lengths of 256, 1024, 2048 or 4096 are accepted; for example, 3072 is logged and
      // rejected.
      switch (keyLength)
      {
        case 256:
        case 1024:
        case 2048:
        case 4096:
          break;
        default:
          logger.Error("密钥长度不正确:" + keyLength.ToString());
          returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
          return JsonConvert.SerializeObject((object) returnn);
      }
      if (containerName == null || containerName.Equals(string.Empty))
      {
        logger.Error("证书容器为空");
        returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
        return JsonConvert.SerializeObject((object) returnn);
      }
      if (certType != 1 && certType != 2)
      {
        logger.Error("证书类型不能为空:" + certType.ToString());
        returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
        return JsonConvert.SerializeObject((object) returnn);
      }
      string s;
      try
      {
        // certInfo must be Base64 certificate data; bad input throws into the outer handler. The
        // subject DN is then looked up with GetSignerCertByDN, and a non-null result stops the
        // import with its own error code.
        X509Certificate2 x509Certificate2 = new X509Certificate2(Convert.FromBase64String(certInfo));
        if (GetSignerCertByDN(x509Certificate2.SubjectName.Name, false) != null)
        {
          returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000053));
          return JsonConvert.SerializeObject((object) returnn);
        }
        bool flag1 = false;
        bool flag2 = false;
        bool flag3 = false;
        try
        {
          flag1 = CFCA_SetKeyAlgorithm(keyAlgorithm);
        }
        catch (Exception ex)
        {
          logger.Error(ex.ToString());
          // An exception whose message contains the runtime's localized null-reference text gets a
          // separate error code from other failures of the algorithm step.
          if (ex.Message.Contains("未将对象引用设置到"))
          {
            returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000049));
            return JsonConvert.SerializeObject((object) returnn);
          }
          logger.Error(ex.ToString() + GetLastErrorDesc());
          returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000041));
          return JsonConvert.SerializeObject((object) returnn);
        }
        if (flag1)
        {
          try
          {
            flag2 = CFCA_SetCSPInfo(keyLength, cspName);
          }
          catch (Exception ex)
          {
            logger.Error(ex.ToString() + GetLastErrorDesc());
            returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000042));
            return JsonConvert.SerializeObject((object) returnn);
          }
        }
        // If the CSP step returned false, or was skipped because the algorithm step returned
        // false, flag3 stays false and the method falls through to the generic error below.
        if (flag2)
        {
          if (certType == 1)
          {
            try
            {
              flag3 = CFCA_ImportSignCert(certType, certInfo, containerName);
            }
            catch (Exception ex)
            {
              logger.Error("单证：" + ex.ToString() + GetLastErrorDesc());
              returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000043));
              return JsonConvert.SerializeObject((object) returnn);
            }
          }
        }
        if (flag3)
        {
          returnn.Code = "0";
          returnn.Result = "success";
          return JsonConvert.SerializeObject((object) returnn);
        }
        // Reached when any of the three steps returned false; the same code is used whichever step
        // it was.
        logger.Error("接口返回false：" + GetLastErrorDesc());
        returnn = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000043));
        s = JsonConvert.SerializeObject((object) returnn);
      }
      catch (Exception ex)
      {
        logger.Error(ex.ToString());
        s = utcServices.HandleException(ex, out returnn);
      }
      return s;
    }

    /// <summary>
    /// Fills deviceList with the device interface paths of present HID devices using SetupAPI. It
    /// gets the HID class GUID, opens a device-information set for present interfaces of that
    /// class, then walks interface indices 0 through 639. Indices that fail to enumerate are
    /// skipped, so the list holds only paths that were read.
    /// </summary>
    public static void GetHidDeviceList(ref List<string> deviceList)
    {
      Guid HidGuid = Guid.Empty;
      uint memberIndex = 0;
      deviceList.Clear();
      Service.HidD_GetHidGuid(ref HidGuid);
      IntPtr ClassGuid = Service.SetupDiGetClassDevs(ref HidGuid, 0U, IntPtr.Zero, Service.DIGCF.DIGCF_DEVICEINTERFACE | Service.DIGCF.DIGCF_PRESENT);
      if (ClassGuid != IntPtr.Zero)
      {
        Service.SP_DEVICE_INTERFACE_DATA deviceInterfaceData = new Service.SP_DEVICE_INTERFACE_DATA();
        deviceInterfaceData.cbSize = Marshal.SizeOf<Service.SP_DEVICE_INTERFACE_DATA>(deviceInterfaceData);
        // The bound of 640 caps the scan, so interfaces past that index are not listed.
        for (memberIndex = 0U; memberIndex < 640U; ++memberIndex)
        {
          if (Service.SetupDiEnumDeviceInterfaces(ClassGuid, IntPtr.Zero, ref HidGuid, memberIndex, ref deviceInterfaceData))
          {
            int requiredSize = 0;
            // The first call passes no buffer; it only reports requiredSize, which sizes the
            // unmanaged buffer for the second call.
            Service.SetupDiGetDeviceInterfaceDetail(ClassGuid, ref deviceInterfaceData, IntPtr.Zero, 0, ref requiredSize, (Service.SP_DEVINFO_DATA) null);
            IntPtr ptr = Marshal.AllocHGlobal(requiredSize);
            Service.SP_DEVICE_INTERFACE_DETAIL_DATA structure = new Service.SP_DEVICE_INTERFACE_DETAIL_DATA();
            // cbSize must be written into the buffer before the second call, because SetupAPI
            // checks it against the structure layout it expects.
            structure.cbSize = Marshal.SizeOf(typeof (Service.SP_DEVICE_INTERFACE_DETAIL_DATA));
            Marshal.StructureToPtr<Service.SP_DEVICE_INTERFACE_DETAIL_DATA>(structure, ptr, false);
            if (Service.SetupDiGetDeviceInterfaceDetail(ClassGuid, ref deviceInterfaceData, ptr, requiredSize, ref requiredSize, (Service.SP_DEVINFO_DATA) null))
              deviceList.Add(Marshal.PtrToStringAuto((IntPtr) ((long) ptr + 4L)));
            // The buffer is freed on each iteration, whether or not the detail call succeeded.
            Marshal.FreeHGlobal(ptr);
          }
        }
      }
      Service.SetupDiDestroyDeviceInfoList(ClassGuid);
    }

    /// <summary>
    /// Returns the PNPDeviceID of every Plug and Play entity whose ID begins with "USB", as
    /// reported by WMI; the list is empty when none match.
    /// </summary>
    public List<string> Getdevice()
    {
      List<string> stringList = new List<string>();
      ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity where PNPDeviceID like 'USB%'");
      foreach (ManagementObject managementBaseObject in managementObjectSearcher.Get())
      {
        object propertyValue = managementBaseObject.GetPropertyValue("PNPDeviceID");
        stringList.Add(propertyValue.ToString());
      }
      return stringList;
    }

    /// <summary>
    /// Exports the seal data object labelled sealID to the file sealPath. When enable is true, the
    /// data is decrypted with a key built from the token serial number; otherwise the stored bytes
    /// are written unchanged.
    /// </summary>
    public string GetSealInfoById(string sealPath, string sealID, string pin, bool enable)
    {
      Pridevio.Entities.Globals.logger.Error("sealPath:" + sealPath + "sealID:" + sealID);
      // sealID is forced to "11" unless it is exactly "11" or "12", so a null or empty sealID
      // becomes "11" and passes the argument check below.
      if (sealID != "11" && sealID != "12")
        sealID = "11";
      TorbeRio.Return @return = new TorbeRio.Return();
      Pridevio.Utils.PRIDEVIOServices utcServices = new Pridevio.Utils.PRIDEVIOServices();
      if (sealPath == null || sealID == null || (pin == null || sealPath.Equals("")) || (sealID.Equals("") || pin.Equals("")))
      {
        @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
        return JsonConvert.SerializeObject((object) @return);
      }
      try
      {
        List<object> keyInfoWithOutLogout = this.GetKeyInfoWithOutLogout(pin);
        List<Pkcs11DataObjectInfo> pkcs11DataObjectInfoList = (List<Pkcs11DataObjectInfo>) keyInfoWithOutLogout[0];
        if (pkcs11DataObjectInfoList == null)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
          logger.Error(JsonConvert.SerializeObject((object) @return));
          return JsonConvert.SerializeObject((object) @return);
        }
        Pkcs11TokenInfo tokenInfo1 = (Pkcs11TokenInfo) keyInfoWithOutLogout[1];
        if (tokenInfo1 == null)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000035));
          logger.Error(JsonConvert.SerializeObject((object) @return));
          return JsonConvert.SerializeObject((object) @return);
        }
        byte[] objectToArray = (byte[]) null;
        bool flag1 = false;
        logger.Info("p11doi的元素个数" + pkcs11DataObjectInfoList.Count.ToString());
        foreach (Pkcs11DataObjectInfo pkcs11DataObjectInfo in pkcs11DataObjectInfoList)
        {
          string s = "";
          string str = pkcs11DataObjectInfo.CkaLabel;
          logger.Info("CkaApplication:" + pkcs11DataObjectInfo.CkaApplication + "，CkaLabel：" + str);
          flag1 = false;
          // flag1 is reset for each object, and a match with a successful write returns at once,
          // so the first matching label that produces a non-empty file wins.
          if (str != null && (str.Equals(sealID) || str.Equals(sealID + "\0")))
          {
            Service._selectedSlot.ExportDataObject(pkcs11DataObjectInfo, out s, out objectToArray);
            if (objectToArray == null)
            {
              @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000007));
            }
            string SealBase64 = Encoding.Default.GetString(objectToArray);
            // The decryption key is the token serial number followed by UTCKEYTAG.utckey, so the
            // key differs for each token serial number.
            string Plain = tokenInfo1.SerialNumber + TorbeRio.UTCKEYTAG.utckey;
            if (enable)
            {
              byte[] dataToArray = UTCEnDe.UTCDecryptString(SealBase64, Plain);
              // For label "12", decrypted data that starts with "utcink" or "zycink" in any letter
              // case is parsed as an ink stream. If StreamIn accepts it, the data is replaced by
              // the output of draw(100); otherwise the decrypted bytes are written as they are.
              if (str.Equals("12"))
              {
                string Value1 = Encoding.Default.GetString(dataToArray);
                if (Value1.ToLower().StartsWith("utcink") || Value1.ToLower().StartsWith("zycink"))
                {
                  ZalneLio.UTCInk utcInk = new ZalneLio.UTCInk();
                  if (utcInk.StreamIn(Value1))
                    dataToArray = utcInk.draw(100);
                }
              }
              // FileMode.Create creates sealPath or truncates it, so any existing file is
              // replaced.
              using (FileStream fileStream = new FileStream(sealPath, System.IO.FileMode.Create))
                fileStream.Write(dataToArray, 0, dataToArray.Length);
            }
            else
            {
              using (FileStream fileStream = new FileStream(sealPath, System.IO.FileMode.Create))
                fileStream.Write(objectToArray, 0, objectToArray.Length);
            }
            // A zero-length file sets an error code, but the loop continues. Because flag1 stays
            // false, the check after the loop replaces that code with the not-found code.
            if (new FileInfo(sealPath).Length == 0L)
            {
              @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000003));
            }
            else
            {
              flag1 = true;
              @return.Code = "0";
              @return.Message = (string) null;
              @return.Result = sealPath;
              return JsonConvert.SerializeObject((object) @return);
            }
          }
        }
        if (!flag1)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000002));
          return JsonConvert.SerializeObject((object) @return);
        }
      }
      catch (Exception ex)
      {
        return utcServices.HandleException(ex, out @return);
      }
      finally
      {
        LogOutFromSlot();
        this.DisposeLibrary();
      }
      return JsonConvert.SerializeObject((object) @return);
    }

    /// <summary>
    /// Works like GetSealInfoById with decryption always on. The exported bytes are decoded as
    /// UTF-8 instead of Encoding.Default, and the decrypted data is re-encrypted with
    /// UTCEncryptBytes before being written to sealPath.
    /// </summary>
    public string SaveSealById(string sealPath, string sealID, string pin)
    {
      TorbeRio.Return @return = new TorbeRio.Return();
      Pridevio.Utils.PRIDEVIOServices utcServices = new Pridevio.Utils.PRIDEVIOServices();
      if (sealPath == null || sealID == null || (pin == null || sealPath.Equals("")) || (sealID.Equals("") || pin.Equals("")))
      {
        @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
        return JsonConvert.SerializeObject((object) @return);
      }
      try
      {
        List<object> keyInfoWithOutLogout = this.GetKeyInfoWithOutLogout(pin);
        List<Pkcs11DataObjectInfo> pkcs11DataObjectInfoList = (List<Pkcs11DataObjectInfo>) keyInfoWithOutLogout[0];
        if (pkcs11DataObjectInfoList == null)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000001));
          logger.Error(JsonConvert.SerializeObject((object) @return));
          return JsonConvert.SerializeObject((object) @return);
        }
        Pkcs11TokenInfo tokenInfo1 = (Pkcs11TokenInfo) keyInfoWithOutLogout[1];
        if (tokenInfo1 == null)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000035));
          logger.Error(JsonConvert.SerializeObject((object) @return));
          return JsonConvert.SerializeObject((object) @return);
        }
        byte[] objectToArray = (byte[]) null;
        bool flag1 = false;
        logger.Info("p11doi的元素个数" + pkcs11DataObjectInfoList.Count.ToString());
        foreach (Pkcs11DataObjectInfo pkcs11DataObjectInfo in pkcs11DataObjectInfoList)
        {
          flag1 = false;
          string s = "";
          string str = pkcs11DataObjectInfo.CkaLabel;
          logger.Info("CkaApplication:" + pkcs11DataObjectInfo.CkaApplication + "，CkaLabel：" + str);
          if (str != null && (str.Equals(sealID) || str.Equals(sealID + "\0")))
          {
            Service._selectedSlot.ExportDataObject(pkcs11DataObjectInfo, out s, out objectToArray);
            if (objectToArray == null)
            {
              @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000007));
            }
            string s1 = Encoding.UTF8.GetString(objectToArray);
            string KeyString = tokenInfo1.SerialNumber + TorbeRio.UTCKEYTAG.utckey;
            byte[] data = UTCEnDe.UTCDecryptString(s1, KeyString);
            if (str.Equals("12"))
            {
              string Value1 = Encoding.Default.GetString(data);
              if (Value1.ToLower().StartsWith("utcink") || Value1.ToLower().StartsWith("zycink"))
              {
                ZalneLio.UTCInk utcInk = new ZalneLio.UTCInk();
                if (utcInk.StreamIn(Value1))
                  data = utcInk.draw(100);
              }
            }
            // The text from UTCEncryptBytes has "@" and spaces mapped to "+" before
            // Convert.FromBase64String decodes it, so the file holds the decoded bytes rather than
            // text.
            byte[] bytes = Convert.FromBase64String(UTCEnDe.UTCEncryptBytes(data).Replace("@", "+").Replace(" ", "+"));
            using (FileStream fileStream = new FileStream(sealPath, System.IO.FileMode.Create))
              fileStream.Write(bytes, 0, bytes.Length);
            // As in GetSealInfoById, an empty file leaves flag1 false, so the final result is the
            // not-found code.
            if (new FileInfo(sealPath).Length == 0L)
            {
              @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000003));
            }
            else
            {
              flag1 = true;
              @return.Code = "0";
              @return.Message = (string) null;
              @return.Result = sealPath;
              return JsonConvert.SerializeObject((object) @return);
            }
          }
        }
        if (!flag1)
        {
          @return = UTCENUM.codeStr(UTCENUM.DES((Enum) CODECLA.E0x03000002));
          return JsonConvert.SerializeObject((object) @return);
        }
      }
      catch (Exception ex)
      {
        return utcServices.HandleException(ex, out @return);
      }
      finally
      {
        LogOutFromSlot();
        this.DisposeLibrary();
      }
      return JsonConvert.SerializeObject((object) @return);
    }
  }
}
