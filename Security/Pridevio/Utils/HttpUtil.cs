using System.IO;
using System.Net;
using System.Text;

namespace Pridevio.Utils
{
    /// <summary>
    /// Plain HTTP GET and POST returning the response body as UTF-8 text. Network errors and
    /// error status codes throw (WebException), so callers can tell them from an empty body.
    /// </summary>
    static class HttpUtil
    {
        /// <param name="timeout">milliseconds; 0 or less keeps the framework default</param>
        public static string HttpGet(string url, int timeout)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            if (timeout > 0)
            {
                request.Timeout = timeout;
            }
            return ReadResponse(request);
        }

        /// <param name="isJson">true sends the body as application/json, false as form data</param>
        /// <param name="timeout">milliseconds; 0 or less keeps the framework default</param>
        public static string HttpPost(string url, string body, bool isJson, int timeout)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = isJson ? "application/json;charset=UTF-8" : "application/x-www-form-urlencoded;charset=UTF-8";
            if (timeout > 0)
            {
                request.Timeout = timeout;
            }
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return ReadResponse(request);
        }

        private static string ReadResponse(HttpWebRequest request)
        {
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
