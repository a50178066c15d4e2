/*
 * Writes seal and signature images to the key. ImportSeals decrypts each image present with RC4
 * under MD5(UConsts.myStr), a key with no timestamp unlike the request keys, and passes the list
 * to ZalneLio.SetSealOrSign. Err2Mess shortens device error text for display.
 */
using System;
using System.Collections.Generic;
using Pridevio.Cores;
using Pridevio.Entities;
using UtcSelfVarious.Entity;
using privedor;
using Pridevio.Utils;
using SealSignType = Pridevio.Entities.UtcEnums.SealSignType;

namespace UtcSelfVarious.Utils
{
  class SetSeals
    {
        /// <summary>
        /// A message containing the PRIDEVIOError marker is reduced to element 1 of
        /// StringOperator.split on that marker; any other message comes back unchanged. A null msg
        /// throws.
        /// </summary>
        internal static string Err2Mess(string msg)
        {
            if (msg.Contains("PRIDEVIOError"))
            {
                return StringOperator.split(msg, "PRIDEVIOError", false)[1];
            }
            else
            {
                return msg;
            }
        }
        internal static String ImportSeals(TVarious tv , int time)
        {
            List<Dictionary<string, string>> sealInfos = new List<Dictionary<string, string>>();
            Pridevio.Cores.ZalneLio sealCore = new Pridevio.Cores.ZalneLio(SealSignType.签名数字证书);

            string sealImg64 = tv.sealImg64;
            string signImg64 = tv.signImg64;

            if (!string.IsNullOrEmpty(sealImg64))
            {

                string sealSealImg64 = EnDeUtil.Rc4Decrypt(sealImg64, EnDeUtil.GetMD5(UConsts.myStr));
                Dictionary<string, string> t = new Dictionary<string, string>();
                t.Add("type", "seal");
                // Seal entries use id "11" and signature entries use "12", and both may be sent in
                // one call.
                t.Add("id", "11");
                t.Add("value", sealSealImg64);

                t.Add("name", "印章");
                sealInfos.Add(t);
            }
            if (!string.IsNullOrEmpty(signImg64))
            {
                string signSealImg64 = EnDeUtil.Rc4Decrypt(signImg64, EnDeUtil.GetMD5(UConsts.myStr));
                Dictionary<string, string> t = new Dictionary<string, string>();
                t.Add("type", "sign");
                t.Add("id", "12");
                t.Add("value", signSealImg64);

                t.Add("name", "签字");
                sealInfos.Add(t);
            }
            // With neither image present nothing is written and NULL ("401") is returned.
            if (sealInfos.Count < 1)
            {
                return Errs.NULL;
            }
            bool iszz = false;
            try
            {
                iszz = sealCore.SetSealOrSign(sealInfos, false);
            }catch (System.Exception ex)
            {
                // If shortening the exception message itself throws, the empty catch falls through
                // with iszz still false, so FAIL is returned. A false result from SetSealOrSign
                // without an exception also gives FAIL.
                try
                {
                    return SetSeals.Err2Mess(ex.Message);
                }
                catch
                {
                }
            }
            if (iszz) 
            {
                return Errs.SUCCESS;
            } 
            else 
            {
                return Errs.FAIL;
            }

        }

    }
}
