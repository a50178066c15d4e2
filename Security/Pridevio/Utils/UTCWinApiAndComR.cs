/*
 * Calls into a loaded certificate component by reflection. Each static wrapper packs its arguments
 * into a Type array and an object array, passes them with a method name, the component's Type and
 * its instance to the reflection helper in UTCFn, and converts the returned object to bool or
 * string. Callers load the component first and pass the same Type and instance to every wrapper. A
 * P/Invoke declaration for CertGetCertificateContextProperty in CRYPT32 is also kept here.
 */
using System;
using Pridevio.Utils.NLog;
using TorbeRio;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;
namespace Pridevio.Utils
{
    class UTCWinApiAndComR
    {
        /// <summary>
        /// SetLastError lets callers read the Win32 error with Marshal.GetLastWin32Error after a
        /// false return. Under the Win32 API, pvData may be IntPtr.Zero so that pcbData first
        /// receives the required buffer size.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CRYPT32.DLL", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        internal static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, int dwPropId, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] IntPtr pvData, ref int pcbData);

        internal static Boolean CFCA_SetCSPInfo(int length, string csp, Type gettype, object instanceOb)
        {
            // Parameter types come from the runtime types of the arguments, here int and string,
            // to pick the matching method overload. A null csp throws NullReferenceException here,
            // before any reflected call.
            Type[] parameterTypes = new Type[] { length.GetType(), csp.GetType() };
            object[] objParams = new object[] { length, csp };
            // Direct unboxing: a null result throws NullReferenceException and a non-bool result
            // throws InvalidCastException.
            return (Boolean)UTCFn.CommonReflect_CFCA("CFCA_SetCSPInfo", gettype, instanceOb, parameterTypes, objParams);
        }

        internal static Boolean CFCA_SetKeyAlgorithm(string alg, Type gettype, object instanceOb)
        {
            Type[] parameterTypes = new Type[] { alg.GetType() };
            object[] objParams = new object[] { alg };
            return (Boolean)UTCFn.CommonReflect_CFCA("CFCA_SetKeyAlgorithm", gettype, instanceOb, parameterTypes, objParams);
        }

        internal static string CFCA_GetContainer(Type gettype, object instanceOb)
        {
            // No parameter arrays are passed, for a parameterless method. ToString on a null
            // result throws NullReferenceException.
            return UTCFn.CommonReflect_CFCA("CFCA_GetContainer", gettype, instanceOb).ToString();
        }

        internal static string CFCA_PKCS10CertRequisition(string dn, int type, int flags, Type gettype, object instanceOb)
        {
            Type[] parameterTypes = new Type[] { dn.GetType(), type.GetType(), flags.GetType() };
            object[] objParams = new object[] { dn, type, flags };
            return UTCFn.CommonReflect_CFCA("CFCA_PKCS10CertRequisition", gettype, instanceOb, parameterTypes, objParams).ToString();
        }

        internal static string CFCA_PKCS10CertRequisitionwithMD5(string dn, int type, int flags, Type gettype, object instanceOb)
        {
            Type[] parameterTypes = new Type[] { dn.GetType(), type.GetType(), flags.GetType() };
            object[] objParams = new object[] { dn, type, flags };
            return UTCFn.CommonReflect_CFCA("CFCA_PKCS10CertRequisitionwithMD5", gettype, instanceOb, parameterTypes, objParams).ToString();
        }

        internal static Boolean CFCA_ImportSignCert(int type, string data, string con, Type gettype, object instanceOb)
        {
            Type[] parameterTypes = new Type[] { type.GetType(), data.GetType(), con.GetType() };
            object[] objParams = new object[] { type, data, con };
            // Convert.ToBoolean turns a null result into false and parses a string such as "true",
            // unlike the direct casts used elsewhere.
            return Convert.ToBoolean(UTCFn.CommonReflect_CFCA("CFCA_ImportSignCert", gettype, instanceOb, parameterTypes, objParams));
        }

        internal static string CFCA_GetVersion(Type gettype, object instanceOb)
        {
            return UTCFn.CommonReflect_CFCA("CFCA_GetVersion", gettype, instanceOb).ToString();
        }

        internal static Boolean CFCA_HavePermissiontoGenerateKeyPair(Type gettype, object instanceOb)
        {
            return (Boolean)UTCFn.CommonReflect_CFCA("CFCA_HavePermissiontoGenerateKeyPair", gettype, instanceOb);
        }

        internal static Boolean CFCA_CheckCertificateChain(Type gettype, object instanceOb)
        {
            return Convert.ToBoolean(UTCFn.CommonReflect_CFCA("CFCA_CheckCertificateChain", gettype, instanceOb));
        }

        internal static string GetLastErrorDesc(Type gettype, object instanceOb)
        {
            // Convert.ToString gives an empty string for a null result instead of throwing.
            return Convert.ToString(UTCFn.CommonReflect_CFCA("GetLastErrorDesc", gettype, instanceOb));
        }

        internal static string GetSealImage(string bstrP11Name, Type gettype, object instanceOb)
        {
            Type[] parameterTypes = new Type[] { bstrP11Name.GetType() };
            object[] objParams = new object[] { bstrP11Name };
            return UTCFn.CommonReflect_CFCA("GetSealImage", gettype, instanceOb, parameterTypes, objParams).ToString();
        }

    }
}
