/*
 * Wraps HttpWebRequest for web calls. Request(RequestParameter) builds and sends a configured
 * request and returns the open response, which RequestText and RequestBytes read to the end and
 * dispose. Request(url, callBack) is a separate path that issues a default GET and reads the body
 * as text. The callback overloads report progress through one reused InvokeResult and turn errors
 * into a Failed result instead of throwing. Without a callback, errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MiveZo.Data;
using System.IO;
using System.Net;
using MiveZo.Data.WebRequest;

namespace MiveZo.Util
{
    public class RequestUtility
    {
        /// <summary>
        /// Size of the chunk read per Stream.Read call; a read may return fewer bytes, so the loops
        /// copy only the returned count.
        /// </summary>
        const uint BUFFER_SIZE = 4096;
        
        /// <summary>
        /// Plain GET of url that returns the body as text; with no callback, any network or
        /// decoding error is rethrown.
        /// </summary>
        public static string Request(string url)
        {
            return Request(url, null);
        }

        /// <summary>
        /// Copies every setting from param onto a new request, sends it and returns the open
        /// response. The caller must dispose the response, as RequestText and RequestBytes do with
        /// using. GetResponse throws WebException for error statuses and for timeouts; TimeOut is
        /// in milliseconds.
        /// </summary>
        public static HttpWebResponse Request(RequestParameter param)
        {
            HttpWebRequest request = System.Net.WebRequest.Create(param.Url) as HttpWebRequest;
            request.KeepAlive = param.KeepAlive;
            request.AllowAutoRedirect = param.AllowAutoRedirect;
            request.ContentType = param.ContentType;
            request.CookieContainer = param.CookieContainer;
            if (param.Header != null)
            {
                foreach (KeyValuePair<string, string> pair in param.Header)
                {
                    request.Headers.Add(pair.Key, pair.Value);
                }
            }
            request.Proxy = param.Proxy;
            request.Referer = param.Referer;
            request.Timeout = param.TimeOut;
            request.Method = param.Method.ToString();
            // A body is written only for POST with a non-empty Param, so GET never sends Param.
            // ContentLength is set before GetRequestStream, since it cannot be changed once the
            // stream is open.
            if (param.Method==HttpRequestMethod.POST&&!string.IsNullOrEmpty(param.Param))
            {
                // Encoding.Default is the system code page, so how non-ASCII characters in Param
                // are encoded depends on the machine's locale.
                byte[] byteArray = Encoding.Default.GetBytes(param.Param);
                request.ContentLength = byteArray.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(byteArray, 0, byteArray.Length);
                }
            }
            
            return request.GetResponse() as HttpWebResponse;
        }

        public static string Request(string url, ProcessHandler callBack)
        {

            string result = "";
            // One InvokeResult is reused for every callback, so the receiver sees the same object
            // changed between calls.
            InvokeResult invokeResult = new InvokeResult(null, 200);
            HttpWebRequest request = null;
            try
            {
                request = System.Net.WebRequest.Create(url) as HttpWebRequest;

                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {

                    byte[] buffer = new byte[BUFFER_SIZE];
                    List<byte> byteList = new List<byte>();
                    // The first report comes once the response headers arrive, before any body
                    // byte is read.
                    if (callBack != null)
                    {
                        callBack(invokeResult);
                    }
                    using (Stream stream = response.GetResponseStream())
                    {
                        int readCount = 0;
                        while ((readCount = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            for (int i = 0; i < readCount; i++)
                            {
                                byteList.Add(buffer[i]);
                            }
                            if (callBack != null)
                            {
                                // Progress grows by a fixed 10 per chunk, not by bytes. A
                                // 10,000-byte body read as 4096, 4096 and 1808 bytes adds 30, then
                                // Process jumps to TotalProcess after decoding.
                                invokeResult.Process += 10;
                                callBack(invokeResult);
                            }
                        }
                    }
                    // The body is decoded only after it is fully buffered, using the encoding
                    // EncodeUtility picks for the response charset. The text also becomes
                    // UserData, so the final callback carries it.
                    result = EncodeUtility.GetEncoding(response.CharacterSet).GetString(byteList.ToArray());
                    invokeResult.UserData = result;
                    invokeResult.Process = invokeResult.TotalProcess;
                }

                if (callBack != null)
                {
                    callBack(invokeResult);
                }
            }
            catch (Exception ex)
            {
                // With a callback, the error is reported as a Failed result with its message and
                // the method returns an empty string; without one, the exception is rethrown.
                if (callBack != null)
                {
                    invokeResult.Failed = true;
                    invokeResult.Message = ex.Message;
                    callBack(invokeResult);
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                // Runs after both success and failure. request is null only when Create threw or
                // did not give an HTTP request.
                if (request != null)
                {
                    request.Abort();
                }
            }
            return result;
        }

        static HttpWebRequest CreateRequest(string url)
        {
            return System.Net.WebRequest.Create(url) as HttpWebRequest;
        }
        static HttpWebResponse CreateResponse(HttpWebRequest request)
        {
            return request.GetResponse() as HttpWebResponse;
        }
        /// <summary>
        /// Same text read as the GET overload, but it takes a full RequestParameter and has no
        /// callback and no catch, so every error reaches the caller.
        /// </summary>
        public static string RequestText(RequestParameter param)
        {
            string result = "";
            byte[] buffer = new byte[BUFFER_SIZE];
            List<byte> byteList = new List<byte>();

            using (HttpWebResponse response = Request(param))
            {
                using (Stream stream = response.GetResponseStream())
                {
                    int readCount = 0;
                    while ((readCount = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < readCount; i++)
                        {
                            byteList.Add(buffer[i]);
                        }
                    }
                }
                result = EncodeUtility.GetEncoding(response.CharacterSet).GetString(byteList.ToArray());
            }
            return result;
        }

        public static byte[] RequestBytes(RequestParameter param)
        {
            return RequestBytes(param, null);
        }

        /// <summary>
        /// Reads the whole response body into memory and returns it as a byte array.
        /// </summary>
        public static byte[] RequestBytes(RequestParameter param, ProcessHandler callBack)
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            List<byte> byteList = new List<byte>();
            InvokeResult result = new InvokeResult(null, 1);
            try
            {
                using (HttpWebResponse response = Request(param))
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        int readCount = 0;
                        while ((readCount = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            for (int i = 0; i < readCount; i++)
                            {
                                byteList.Add(buffer[i]);
                            }
                            if (callBack != null)
                            {
                                // Process holds the bytes received so far, not a share of
                                // Content-Length; the 10,000-byte example reports 4096, 8192 and
                                // then 10000.
                                result.Process = byteList.Count;
                                callBack(result);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After reporting Failed, the method still returns whatever bytes arrived before
                // the error, possibly an empty array.
                if (callBack != null)
                {
                    result.Failed = true;
                    result.Message = ex.Message;
                    callBack(result);
                }
                else
                {
                    throw ex;
                }
            }
            return byteList.ToArray();
        }
    }
}
