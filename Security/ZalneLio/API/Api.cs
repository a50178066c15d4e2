/*
 * Guards a reflection-based JSON entry point behind a one-time license check. CheckInvoked fetches
 * the calling assembly's identifier once, validates the given license against it through ApiUtil,
 * and stores success in a static flag that every instance shares. Invoked refuses calls until that
 * flag is set and the function name passes ApiUtil's filter. It then turns the JSON into a
 * dictionary and calls the same-named non-public instance method of classType on classInstance,
 * returning its result as JSON. Neither field is assigned here, so both must be set before Invoked
 * runs. Static helpers check the verified PIN, showing a dialog when none is cached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Pridevio.Entities;
using static Pridevio.Entities.UErrs;
using Pridevio.Utils;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;

namespace ZalneLio.API
{
    /// <summary>
    /// 电子印章接口
    /// </summary>
    public class Api
    {
        /// <summary>
        /// 授权码
        /// </summary>
        static string assGuid = string.Empty;
        /// <summary>
        /// 授权調用标识指示。
        /// </summary>
        static bool bInvoked = false;

        /// <summary>
        /// 调用许可码，由调用方在创建接口对象前设置。
        /// </summary>
        public static string license = string.Empty;


        /// <summary>
        /// 初始化授权转载的资源。
        /// </summary>
        protected static bool CheckInvoked(string invokeLicense = "")
        {
            // Any exception, including the invalid-license one, reaches the caller as an exception
            // rather than as a JSON error result.
            try
            {
                // After one success the static flag stays true for the process, so later calls
                // skip validation and ignore invokeLicense.
                if (!bInvoked)
                {
                    if (string.IsNullOrEmpty(assGuid))
                    {
                        // The identifier is kept even when the license check below fails, so a
                        // retry reuses it instead of fetching it again.
                        assGuid = ApiUtil.GetCallAssGuid();
                    }
                    bInvoked = ApiUtil.CheckInvokeLic(invokeLicense, assGuid);
                    //意外检查报错
                    if (!bInvoked)
                        throw new Exception("Liceness is Invalid or Expired");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Only reached with true, because a false check result throws first.
            return bInvoked;
        }

        /// <summary>
        /// 反射调用
        /// </summary>
        protected Type classType;
        /// <summary>
        /// Target object for ReflectInvoke; classType must describe its type, since the method is
        /// looked up on classType and invoked on this object.
        /// </summary>
        protected Object classInstance;
        /// <summary>
        /// Returns ERR_INVALID_INVOKE JSON when no license check has succeeded or the name is
        /// rejected. Every other failure is logged and mapped to E0x05000001.
        /// </summary>
        public string Invoked(string funName, string parsJson)
        {
            try
            {
                //避免误调用。
                if (!bInvoked || (!ApiUtil.CheckInvokeFn(funName)))
                    return UReturn.ErrJsonResult(ErrCode.ERR_INVALID_INVOKE, "");

                // The whole parameter object is handed over as one dictionary argument, so each
                // target method must take exactly one Dictionary<string, object> parameter.
                var par = JsonUtil.Deserialize<Dictionary<string, object>>(parsJson);

                return ReflectInvoke(funName, par);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(this.classType + " Invoked failed" + ex);
                return UReturn.ErrJsonResult(CODECLA.E0x05000001);
            }
        }

        private string ReflectInvoke(string funName, Dictionary<string, object> par)
        {
            const BindingFlags flag = BindingFlags.Instance | BindingFlags.NonPublic;
            // GetMethod returns null for an unknown name, and the call on null throws. Exceptions
            // raised inside the target arrive wrapped in TargetInvocationException. Both cases end
            // in Invoked's catch.
            var d = this.classType.GetMethod(funName, flag).Invoke(this.classInstance, new object[] { par });
            return JsonUtil.Serialize(d);
        }


        /// <summary>
        /// 获取PIN码
        /// </summary>
        /// <returns></returns>
        internal static bool CheckPin()
        {
            // The dialog opens only when no PIN is cached. Whether it fills VerifyedPin is up to
            // the form.
            if (string.IsNullOrEmpty(PridevioEUkey.VerifyedPin))
            {
                using (Forms.PinForm PinForm = new Forms.PinForm())
                {
                    PinForm.ShowDialog();
                }
            }

            // Read again after the dialog closes, so closing it without verifying gives false.
            return !string.IsNullOrEmpty(PridevioEUkey.VerifyedPin);
        }
        /// <summary>
        /// 判断pin码是否验证成功
        /// </summary>
        internal static bool CheckVerifyedPin(string keyPin)
        {
            // Accepts any keyPin while no PIN has been verified. Otherwise it needs an exact
            // match: with "1234" cached, "1234" passes and "4321" fails.
            return string.IsNullOrEmpty(PridevioEUkey.VerifyedPin)
                   || PridevioEUkey.VerifyedPin == keyPin;
        }
        internal static bool InvokeOK(string code)
        {
            // "0" is the success code, matching the Code the interface methods set on success.
            return code == "0";
        }





    }
}
