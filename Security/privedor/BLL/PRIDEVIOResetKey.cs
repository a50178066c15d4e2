/*
 * Resets a token's user PIN by logging in as security officer with an SO PIN and then calling
 * InitPin with the new PIN. The SO PIN is taken from application settings according to the
 * device's VID and PID. The one-argument InitKeyPin fetches the slot through
 * PRIDEVIOKey.GetPkcs11Slot and delegates to the two-argument overload, which does the work,
 * always attempts a logout and clears PridevioEUkey.p11slot. Failures come back as error results
 * rather than exceptions.
 */
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using System;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
using ErrCode = Pridevio.Entities.UtcErrs.ErrCode;
using PridevioResult = Pridevio.Entities.UtcResult;
using PRIDEVIOKey = Pridevio.Cores.UTCKey;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using PridevioEWare = Pridevio.Entities.UtcEWare;

namespace PriveDor.BLL
{
    class PRIDEVIOResetKey
    {
        /// <summary>
        /// Login user type for the reset. Under PKCS#11 the security officer is the role that may
        /// call InitPin.
        /// </summary>
        private static CKU _soType = CKU.CKU_SO;
        private static NLogger logger = NLogger.GetInstance();
        /// <summary>
        /// Fetches the slot itself. On every path it logs out, disposes the library and clears
        /// PridevioEUkey.p11slot, so the next token call has to load them again.
        /// </summary>
        public static PridevioResult InitKeyPin(string newPin)
        {
            // If GetPkcs11Slot throws, the exception leaves before the try and the finally below
            // does not run.
            Pkcs11Slot _selectedSlot = PRIDEVIOKey.GetPkcs11Slot();
            try
            {
                return InitKeyPin(_selectedSlot, newPin);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return UTConvert.ToErrRet(ErrCode.E0x03000000);
            }
            finally
            {
                PRIDEVIOServices.LogoutSlot();
                PRIDEVIOServices.DisposeLibrary();
                PridevioEUkey.p11slot = null;
            }
        }
        public static PridevioResult InitKeyPin(Pkcs11Slot _selectedSlot, string newPin)
        {
            CKR ckr;
            try
            {
                // A null slot returns E03300002. The finally still runs; there, Logout on the null
                // slot throws and is swallowed.
                if (_selectedSlot == null)
                {
                    return UTConvert.ToErrRet(ErrCode.E03300002);
                }
                PridevioEWare ware = PridevioEUkey.Ware;
                if (PridevioEUkey.Ware == null)
                {
                    return UTConvert.ToErrRet(ErrCode.E03300001);
                }
                // The lookup key is VID and PID joined by an underscore and upper-cased. For
                // example, VID "055c" with PID "e618" becomes "055C_E618" and selects Gm3000SoPin.
                // An unlisted device leaves soPin empty.
                String warecode = ware.VID + "_" + ware.PID;
                warecode = warecode.ToUpper();
                String soPin = string.Empty;
                switch (warecode)
                {
                    case "096E_0401":
                        soPin = global::PriveDor.Properties.Settings.Default.Ngp11v211SoPin;
                        break;
                    case "055C_E618":
                        soPin = global::PriveDor.Properties.Settings.Default.Gm3000SoPin;
                        break;
                    case "287F_0084":
                        soPin = global::PriveDor.Properties.Settings.Default.CfcaUkeySoPin;
                        break;
                    case "055C_3430":
                        soPin = global::PriveDor.Properties.Settings.Default.Gm3000NjytSoPin;
                        break;
                }

                // An SO PIN that is empty or shorter than four characters, including the case of
                // any unlisted device, stops with E0x03000064 before a login is tried.
                if (string.IsNullOrEmpty(soPin) || soPin.Length < 4)
                {
                    return UTConvert.ToErrRet(ErrCode.E0x03000064);
                }
                ckr = _selectedSlot.Login(_soType, soPin);

                // A wrong SO PIN is reported as E0x03200070, and InitPin is never reached.
                if (ckr == CKR.CKR_PIN_INCORRECT)
                {
                    return UTConvert.ToErrRet(ErrCode.E0x03200070);
                }

                // Only CKR_OK proceeds to InitPin. Any other login result is logged and returns
                // E0x03000031.
                switch (ckr)
                {
                    case CKR.CKR_OK:
                    case CKR.CKR_PIN_INCORRECT:
                        // The user PIN is set inside the security officer session. Only on success
                        // is newPin cached in PridevioEUkey.KeyPin.
                        ckr = _selectedSlot.InitPin(newPin);
                        if (ckr == CKR.CKR_OK)
                        {
                            PridevioEUkey.KeyPin = newPin;
                            return UTConvert.ToSuccessRet("Success");
                        }
                        else if (ckr == CKR.CKR_PIN_LOCKED)
                        {
                            // A locked PIN reported by InitPin maps to E0x03000022; other InitPin
                            // failures map to E0x03000031.
                            return UTConvert.ToErrRet(ErrCode.E0x03000022);
                        }
                        logger.Error("重置pin的时候，InitPin失败rv+:"+ckr.ToString());
                        return UTConvert.ToErrRet(ErrCode.E0x03000031);
                    default:
                        logger.Error("rv结果:" + ckr.ToString());
                        return UTConvert.ToErrRet(ErrCode.E0x03000031);
                }

            }
            catch (Exception ex)
            {
                logger.Error("init pin:"+ex);
                return UTConvert.ToErrRet(ErrCode.E0x03000000);
            }
            finally
            {
                // Logout errors are swallowed so they cannot replace the result already being
                // returned. p11slot is cleared afterwards on every path.
                try
                {
                    _selectedSlot.Logout();
                }
                catch { }
                PridevioEUkey.p11slot = null;
            }
        }
    }
}
