using System;
using System.Net;
using System.Collections.Generic;

namespace MiveZo.Data.WebRequest
{
    /// <summary>
    /// Wrapping a http request.
    /// </summary>
    [Serializable]
    public class RequestParameter
    {
        private string url;
        private string param;
        private HttpRequestMethod method;
        /// <summary>
        /// Header, cookieContainer and proxy stay null until assigned, so any reader of them must
        /// handle null.
        /// </summary>
        private Dictionary<string, string> header;
        private CookieContainer cookieContainer;
        private string contentType;
        /// <summary>
        /// Defaults to false like any bool field, so keep-alive has to be set explicitly.
        /// </summary>
        private bool keepAlive;
        private IWebProxy proxy;
        private string referer;
        /// <summary>
        /// 100000 ms is 100 s, the same as the HttpWebRequest default timeout; zero or negative
        /// values are not checked here.
        /// </summary>
        private int timeOut = 100000; //100s
        /// <summary>
        /// True matches the HttpWebRequest default, so redirects are followed unless turned off.
        /// </summary>
        private bool allowAutoRedirect = true;

        public bool AllowAutoRedirect
        {
            get { return allowAutoRedirect; }
            set { allowAutoRedirect = value; }
        }

        /// <summary>
        /// The destination url of a http request.
        /// </summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }
        /// <summary>
        /// The query string of a http request.
        /// </summary>
        public string Param
        {
            get { return param; }
            set { param = value; }
        }
        /// <summary>
        /// The http method.
        /// </summary>
        public HttpRequestMethod Method
        {
            get { return method; }
            set { method = value; }
        }
        /// <summary>
        /// The http header.
        /// </summary>
        public Dictionary<string, string> Header
        {
            get { return header; }
            set { header = value; }
        }
        /// <summary>
        /// The container of all http cookies.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get { return cookieContainer; }
            set { cookieContainer = value; }
        }
        /// <summary>
        /// The http content type.
        /// </summary>
        public string ContentType
        {
            get { return contentType; }
            set { contentType = value; }
        }
        /// <summary>
        /// Whether the connection of the request is alive.
        /// </summary>
        public bool KeepAlive
        {
            get { return keepAlive; }
            set { keepAlive = value; }
        }
        /// <summary>
        /// The proxy of http request.
        /// </summary>
        public IWebProxy Proxy
        {
            get { return proxy; }
            set { proxy = value; }
        }
        /// <summary>
        /// The url of the http request's referer page.
        /// </summary>
        public string Referer
        {
            get { return referer; }
            set { referer = value; }
        }
        /// <summary>
        ///  The time in milliseconds to wait for a response of the server.
        /// </summary>
        public int TimeOut
        {
            get { return timeOut; }
            set { timeOut = value; }
        }
    }
    /// <summary>
    /// Values for the ContentType property. A FORM body is key=value pairs joined by '&amp;', with
    /// names and values URL-encoded.
    /// </summary>
    public class ContentType
    {
        /// <summary>
        /// Common default form type 
        /// </summary>
        public const string FORM = "application/x-www-form-urlencoded";
    }
}
