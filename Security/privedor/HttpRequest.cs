/*
 * Wraps HttpWebRequest for blocking HTTP calls. It offers a form-encoded POST and a JSON POST of a
 * string dictionary that return the body text, a GET that returns text, and a GET and a JSON POST
 * that return a System.Drawing.Image. GetHtml repeats a GET until it receives a 200 response. The
 * text POSTs return an empty string for a non-200 response that does not throw, and the image POST
 * returns null for it. Only the JSON text POST changes ServicePointManager.SecurityProtocol, a
 * process-wide setting that stays in force for later requests.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;

namespace PriveDor
{
    class HttpRequest
    {
        public static string CreatePostHttpResponse(string url, string parameters, CookieCollection  cookies)
        {
            HttpWebRequest request=null;

            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // The value is in milliseconds: 100 × 60 × 1000 = 6,000,000 ms, which is 100 minutes.
            request.Timeout = 100 * 60 * 1000;

            // A container is attached only when cookies are given. Without one, cookies set by the
            // response are not kept.
            if (cookies!=null)
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }

            //如果需要POST数据
            if (parameters!=null )
            {
                // ASCII encoding turns any non-ASCII character into '?', so parameters must
                // already be URL-encoded form text.
                byte[] data= Encoding.ASCII.GetBytes(parameters.ToString());

                using (System.IO.Stream stream= request.GetRequestStream())
                {
                    stream.Write(data,0,data.Length);
                    
                }
            }


            HttpWebResponse response =(HttpWebResponse)request.GetResponse();

            string strResult = "";

            // A status that does not throw but is not 200 leaves strResult empty. The response is
            // still closed below.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                StreamReader readerResult = new StreamReader(response.GetResponseStream());

                strResult = readerResult.ReadToEnd();               
            }

            response.Close();


            return strResult;
        }

        /// <summary>
        /// Despite the name, this overload sends a GET.
        /// </summary>
        public static Image CreatePostHttpResponse(string url)
        {
            HttpWebRequest request = null;

            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }

            request.Method = "GET";

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            
            Stream stream = response.GetResponseStream();

            // The body is copied into a MemoryStream that stays open, because an Image made by
            // Image.FromStream needs its stream for as long as the image is used.
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            memory.Position = 0;

            Image img = Image.FromStream(memory);

            stream.Close();

            return img;
        }
        public static string CreatePostHttpResponse(string url, IDictionary<string, string> parameters)
        {
            // This setting is process-wide. It allows TLS 1.0, 1.1 and 1.2 for this request and
            // for every later one in the process.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/json";

            // The request is sent as HTTP/1.0.
            request.ProtocolVersion =HttpVersion.Version10;

            //如果需要POST数据

            if (parameters != null && parameters.Count > 0)
            {
                // The dictionary is serialized as one JSON object of string pairs. A null or empty
                // dictionary sends no body at all.
                String strDatabody = JsonConvert.SerializeObject(parameters);

                byte[] data = Encoding.UTF8.GetBytes(strDatabody);

                using (System.IO.Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            


            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            string strResult = "";

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                StreamReader readerResult = new StreamReader(response.GetResponseStream());

                strResult = readerResult.ReadToEnd();
            }

            response.Close();

            return strResult;
        }

        /// <summary>
        /// Reads the whole body whatever the status code. Exceptions, including WebException for
        /// error statuses, reach the caller.
        /// </summary>
        public static string CreateGetHttpResponse(string Url)
        {
            try
            {
                string result = string.Empty;

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
                request.Method = "GET";
                request.ContentType="application/x-www-form-urlencoded";

                //将返回结果转换为字符串
                Stream responseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();

                StreamReader streamReader = new StreamReader(responseStream);

                result = streamReader.ReadToEnd();

                streamReader.Close();
                responseStream.Close();

                
                return result;

            }catch(Exception Err)
            {
                throw Err;
            }
            
        }

        /// <summary>
        /// Any exception or non-200 status gives null instead of throwing, so callers cannot tell a
        /// network error from a bad status.
        /// </summary>
        public static Image CreatePostHttpResponse(string url, IDictionary<string, Object> parameters)
        {
            try
            {
                //URL
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "POST";
                request.ContentType = "application/json";


                //Post 数据到指定URL
                if (parameters != null && parameters.Count > 0)
                {
                    String strDatabody = JsonConvert.SerializeObject(parameters);

                    byte[] data = Encoding.UTF8.GetBytes(strDatabody);

                    using (System.IO.Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
               

                //获取返回结果
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        MemoryStream memory = new MemoryStream();
                        stream.CopyTo(memory);
                        memory.Position = 0;
                        // The image data is already copied into memory, so disposing the response
                        // stream on return does not affect the returned image.
                        return Image.FromStream(memory);
                    }
                    
                }

                response.Close();

                return null;

            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Loops until a request returns 200 and gives back the trimmed UTF-8 body. A WebException
        /// or any other status starts the next attempt at once, with no delay and no attempt limit.
        /// Each attempt can wait up to 100 minutes.
        /// </summary>
        internal static string GetHtml(string URI)
        {

            string object_html = null;

            //开始死循环
            while (true)
            {
                try
                {
                    GC.Collect();

                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(URI);

                    httpWebRequest.Method = "GET";
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.KeepAlive = false;
                    httpWebRequest.Timeout = 100 * 60 * 1000;


                    HttpWebResponse httpWebResponse = null;
                    try
                    {
                        httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    }
                    catch (WebException e)
                    {

                        WebExceptionStatus status = e.Status;
                        // A failed GetResponse skips to the next attempt. The status is read but
                        // not used.
                        continue;

                    }

                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                        System.IO.StreamReader streamReader = new System.IO.StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8);

                        object_html = streamReader.ReadToEnd().Trim();


                        //短路关闭
                        httpWebResponse.Close();
                        streamReader.Close();



                        // Leaving the loop here is the only way object_html is returned.
                        break;

                    }


                }
                catch (WebException e)
                {
                    e.StackTrace.ToString();
                    Trace.WriteLine(e.Message);
                    continue;
                }

            }

            return object_html;
        }

    }
}
