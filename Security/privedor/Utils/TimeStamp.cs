/*
 * Binds the native timestamp client library and provides the HTTP transport for timestamp queries.
 * STF_InitEnvironment returns a handle, and every other call except STF_CheckIdentical takes that
 * handle as its first argument, including STF_ClearEnvironment. CreatePostHttpResponse posts
 * request bytes to a timestamp server, and StreamToBytes collects the reply. Each function is
 * declared twice: once under its own name and once with an 86 suffix, bound through EntryPoint to
 * the same export of the same x86 library.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace PriveDor.Utils
{
    class TimeStamp
    {
        /// <summary>
        /// Cdecl must match the native export, because the caller then pops the arguments. The
        /// handle comes back through out, and every function returns a uint status code.
        /// </summary>
        [DllImport("TimestampClient.Standard.x86.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_InitEnvironment(out IntPtr phTSHandle);

        [DllImport("TimestampClient.Standard.x86.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_ClearEnvironment(IntPtr phTSHandle);

        /// <summary>
        /// Strings use default ANSI marshalling, so the paths and the password must be
        /// representable in the system code page.
        /// </summary>
        [DllImport("TimestampClient.Standard.x86.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_SetBusinessCert(IntPtr phTSHandle, string pcCertType, string pcPfxFile, string pcPassword);

        [DllImport("TimestampClient.Standard.x86.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_SetTSTrustCert(System.IntPtr phTSHandle, string pucTrustedCACertFilePath, string pucCRLFilePath);

        /// <summary>
        /// Byte arrays are passed as pointers to their first element, so the caller allocates
        /// pucTSRequest; the ref length is passed by address, so the native side can both read and
        /// update it.
        /// </summary>
        [DllImport("TimestampClient.Standard.x86.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_CreateTSRequest(IntPtr phTSHandle, byte[] pucInData, int uiInDataLength, int uiReqType, byte[] pucTSExt, int uiTSExtLength, int uiHashAlgID, byte[] pucTSRequest, ref int puiTSRequestLength);

        [DllImport("TimestampClient.Standard.x86.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_CreateTSResponse(IntPtr phTSHandle, byte[] pucTSRequest, int uiTSRequestLength, int uiSignatureAlgID, byte[] pucTSResponse, ref int puiTSResponseLength);

        /// <summary>
        /// Takes no handle, so a request and a response can be compared without an environment.
        /// </summary>
        [DllImport("TimestampClient.Standard.x86.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_CheckIdentical(byte[] pucTSRequest, int uiTSRequestLength, byte[] pucTSResponse, int uiTSResponseLength);

        /// <summary>
        /// All lengths are passed by value here, so only the status code comes back.
        /// </summary>
        [DllImport("TimestampClient.Standard.x86.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_VerifyTSValidity(IntPtr phTSHandle, byte[] pucTSResponse, int uiTSResponseLength, int uiHashAlgID, int uiSignatureAlgID, byte[] pucTSCert, int uiTSCertLength);

        /// <summary>
        /// Unlike the other calls, the issuer name and time arrays are out parameters, so the
        /// caller passes in no buffers for them.
        /// </summary>
        [DllImport("TimestampClient.Standard.x86.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_GetTSInfo(IntPtr phTSHandle, byte[] pucTSResponse, int uiTSResponseLength, out byte[] pucIssureName, ref int puiIssuerNameLength, out byte[] pucTime, ref int puiTimeLength);

        [DllImport("TimestampClient.Standard.x86.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_GetTSDetail(IntPtr phTSHandle, byte[] pucTSResponse, int uiTSResponseLength, int uiItemnumber, byte[] pucItemValue, ref int puiItemValueLength);

        /// <summary>
        /// This declaration and the following 86-suffixed ones bind by EntryPoint to the same
        /// exports as those above, so either name reaches the same native function.
        /// </summary>
        [DllImport("TimestampClient.Standard.x86.dll", EntryPoint = "STF_InitEnvironment", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_InitEnvironment86(out IntPtr phTSHandle);

        [DllImport("TimestampClient.Standard.x86.dll", EntryPoint = "STF_ClearEnvironment", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_ClearEnvironment86(IntPtr phTSHandle);

        [DllImport("TimestampClient.Standard.x86.dll", EntryPoint = "STF_SetBusinessCert", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_SetBusinessCert86(IntPtr phTSHandle, string pcCertType, string pcPfxFile, string pcPassword);

        [DllImport("TimestampClient.Standard.x86.dll", EntryPoint = "STF_SetTSTrustCert", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_SetTSTrustCert86(System.IntPtr phTSHandle, string pucTrustedCACertFilePath, string pucCRLFilePath);

        [DllImport("TimestampClient.Standard.x86.dll", EntryPoint = "STF_CreateTSRequest", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_CreateTSRequest86(IntPtr phTSHandle, byte[] pucInData, int uiInDataLength, int uiReqType, byte[] pucTSExt, int uiTSExtLength, int uiHashAlgID, byte[] pucTSRequest, ref int puiTSRequestLength);

        [DllImport("TimestampClient.Standard.x86.dll", EntryPoint = "STF_CreateTSResponse", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_CreateTSResponse86(IntPtr phTSHandle, byte[] pucTSRequest, int uiTSRequestLength, int uiSignatureAlgID, byte[] pucTSResponse, ref int puiTSResponseLength);

        [DllImport("TimestampClient.Standard.x86.dll", EntryPoint = "STF_CheckIdentical", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_CheckIdentical86(byte[] pucTSRequest, int uiTSRequestLength, byte[] pucTSResponse, int uiTSResponseLength);

        [DllImport("TimestampClient.Standard.x86.dll", EntryPoint = "STF_VerifyTSValidity", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_VerifyTSValidity86(IntPtr phTSHandle, byte[] pucTSResponse, int uiTSResponseLength, int uiHashAlgID, int uiSignatureAlgID, byte[] pucTSCert, int uiTSCertLength);

        [DllImport("TimestampClient.Standard.x86.dll", EntryPoint = "STF_GetTSInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_GetTSInfo86(IntPtr phTSHandle, byte[] pucTSResponse, int uiTSResponseLength, out byte[] pucIssureName, ref int puiIssuerNameLength, out byte[] pucTime, ref int puiTimeLength);

        [DllImport("TimestampClient.Standard.x86.dll", EntryPoint = "STF_GetTSDetail", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint STF_GetTSDetail86(IntPtr phTSHandle, byte[] pucTSResponse, int uiTSResponseLength, int uiItemnumber, byte[] pucItemValue, ref int puiItemValueLength);

        /// <summary>
        /// Sends the request bytes as application/timestamp-query and returns the reply bytes, or
        /// null when the status is anything other than 200.
        /// </summary>
        public static byte[] CreatePostHttpResponse(string url, byte[] requestBody)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/timestamp-query";
            //创建POST数据流
            request.ContentLength = requestBody.Length;

            // ContentLength is set before the request stream opens, and the using block closes
            // that stream, so the body is complete before GetResponse runs.
            using (Stream formDataStream = request.GetRequestStream())
            {
                //序列化请求数据传送到服务器
                formDataStream.Write(requestBody, 0, requestBody.Length);
            }
            //接收服务器返回结果
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            //发送请求并接收结果
            byte[] realBytes = null;
            // Error statuses such as 404 or 500 raise WebException from GetResponse instead of
            // reaching this test, so null comes back only for other non-200 replies.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                realBytes = StreamToBytes(response.GetResponseStream());
            }
            // Closing the response also releases its stream, which StreamToBytes leaves open.
            response.Close();
            return realBytes;
        }

        /// <summary>
        /// Copies in 5120-byte chunks until Read returns 0. A 12000-byte body might arrive as 5120,
        /// 5120 and 1760 bytes, although any single read may return fewer.
        /// </summary>
        public static byte[] StreamToBytes(System.IO.Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            byte[] buffer = new byte[5120];
            int readLength = stream.Read(buffer, 0, 5120);
            while (readLength > 0)
            {
                ms.Write(buffer, 0, readLength);
                readLength = stream.Read(buffer, 0, 5120);
            }
            return ms.ToArray();
        }
    }
}
