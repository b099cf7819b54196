/*
 * Talks to the update server over HTTP. GetUpdateList posts the product id, parses the XML reply
 * into products and tracks the highest version. Download streams one package into the cache
 * directory and reports progress through a single InvokeResult that it updates and passes to the
 * callback. The server address serves both as the list endpoint and as the base that package names
 * are appended to. The abort flag and the current HttpWebRequest are instance state that Download
 * and Abort share, so Abort can end a download that is in progress.
 */
using System;
using System.IO;
using System.Net;
using MiveZo.Core.Contract;
using MiveZo.Data;
using MiveZo.Data.Config;
using MiveZo.Data.WebRequest;
using MiveZo.Util;

namespace MiveZo.Core
{
    /// <summary>
    /// Asks the update server for the update list and downloads packages from it.
    /// </summary>
    public class ProductUpdate : IUpdate
    {
        const int BUFFER_SIZE = 4096;
        private string m_serverAddress;
        /// <summary>
        /// Download never clears this flag. After an abort, later downloads on this instance stop
        /// before their first read until IsAbort is set back to false.
        /// </summary>
        private bool m_abort;
        private HttpWebRequest m_request;

        public ProductUpdate(string serverAddress)
        {
            m_serverAddress = serverAddress;
        }

        public bool IsAbort
        {
            get { return m_abort; }
            set { m_abort = value; }
        }

        /// <summary>
        /// Returns the server's products and, in version, the highest version among them.
        /// </summary>
        public Product[] GetUpdateList(string productId, ref string version)
        {
            RequestParameter param = new RequestParameter();
            param.Url = m_serverAddress;
            param.Method = HttpRequestMethod.POST;
            param.ContentType = ContentType.FORM;
            param.Param = "productId=" + productId;
            Product[] products = XmlUtility.FromXml<Product[]>(RequestUtility.RequestText(param));
            foreach (Product product in products)
            {
                // A null version is replaced by the first product's version. After that, a product
                // replaces it only where VersionCompare(product, current) is positive, so a
                // passed-in version that no product exceeds is kept.
                if (version == null || VersionUtility.VersionCompare(product.Version, version) > 0)
                {
                    version = product.Version;
                }
            }
            return products;
        }

        /// <summary>
        /// Saves the package into the cache directory. The last report, once the file is closed,
        /// is the completed one.
        /// </summary>
        public void Download(Product product, bool resume, ProcessHandler callBack)
        {
            // Completion is measured against the listed PackageSize, not the response length. With
            // a PackageSize of 0 the result is completed from the start, so only the final report
            // is sent.
            InvokeResult result = new InvokeResult(product, product.PackageSize);
            string savePath = Path.Combine(SystemConfig.Current.CacheDirectory, product.PackageName);
            try
            {
                Directory.CreateDirectory(SystemConfig.Current.CacheDirectory);
                m_request = System.Net.WebRequest.Create(m_serverAddress + product.PackageName) as HttpWebRequest;
                if (resume && File.Exists(savePath))
                {
                    // Asks for the bytes from the current file length on. With 1000 bytes on disk,
                    // the request is for byte 1000 to the end.
                    m_request.AddRange(new FileInfo(savePath).Length);
                }
                // The file is appended to only on a 206 Partial Content reply. Any other status,
                // such as a 200 to an ignored range, recreates the file from zero so the old part
                // isn't duplicated.
                using (HttpWebResponse response = m_request.GetResponse() as HttpWebResponse)
                using (Stream stream = response.GetResponseStream())
                using (FileStream file = new FileStream(savePath,
                    response.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create))
                {
                    result.Process = file.Length;
                    byte[] buffer = new byte[BUFFER_SIZE];
                    int readCount = 0;
                    // The flag is checked before each read, so an abort stops the loop after at
                    // most one more buffer is written.
                    while (!m_abort && (readCount = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, readCount);
                        result.Process += readCount;
                        // Reports inside the loop leave out the completed state. The completed
                        // report waits until the file is closed.
                        if (callBack != null && !result.IsCompleted)
                        {
                            callBack(result);
                        }
                    }
                }
                // An aborted download, or a stream that ends before PackageSize, gets neither a
                // completed nor a failed report.
                if (callBack != null && !m_abort && result.IsCompleted)
                {
                    callBack(result);
                }
            }
            catch (Exception ex)
            {
                // Without a handler the exception propagates. With a handler it becomes a failed
                // report that carries the exception's message.
                if (callBack == null)
                {
                    throw;
                }
                result.Failed = true;
                result.Message = ex.Message;
                callBack(result);
            }
        }

        public void Abort()
        {
            m_abort = true;
            if (m_request != null)
            {
                m_request.Abort();
            }
        }
    }
}
