/*
 * Coordinates checking for, downloading and installing product updates. A check asks ProductUpdate
 * for the server's product list, compares each product with the locally stored install and
 * download configs, and sorts products into new, updatable and downloaded-but-uninstalled lists
 * inside a CheckResult. Download hands each product to ProductUpdate, whose progress callbacks all
 * pass through OnProcessChanged; that method saves the download outcome, raises events, and either
 * installs at once or queues the product for InstallFromFile. Download and InstallFromFile both
 * read m_checkResult, so a check (or an assigned CheckResult) has to come first. Asynchronous
 * checks register their pool thread in m_workThreads so Abort can reach them.
 */
using System;
using System.Collections.Generic;
using MiveZo.Data;
using System.Diagnostics;
using System.IO;
using MiveZo.Data.Config;
using MiveZo.Core;
using MiveZo.Util;
using System.Threading;

namespace MiveZo.DataManager
{
    public class AutoUpdateManager
    {
        /// <summary>
        /// Null or empty means every server product is considered; otherwise the check narrows its
        /// updatable results to this id, and FindById builds a config for it from SystemConfig when
        /// none is stored.
        /// </summary>
        private string m_productId;
        /// <summary>
        /// Filled by GetUpdateList through its ref argument, then overwritten with the cached
        /// download's version when that package is reused.
        /// </summary>
        private string m_newVersion;
        private bool m_autoInstall;
        private ExecutingState m_executingState;
        /// <summary>
        /// Pool threads running asynchronous checks; every access locks the list, because Abort
        /// reads it from another thread while check threads add and remove themselves.
        /// </summary>
        private List<Thread> m_workThreads;

        private ConfigManager m_configManager;
        private ProductUpdate m_update;
        private CheckResult m_checkResult;

        private ProcessHandler m_downloadProcessChanged;
        private ProcessHandler m_downloadPackageCompleted;
        private EventHandler m_downloadCompleted;
        private ExceptionHandler m_checkExceptioned;
        private ExceptionHandler m_downloadExceptioned;
        private ProcessHandler m_downloadPackageFailed;
        private CheckHandler m_checkUpdateCompleted;
        private EventHandler m_abortCompleted;
        private InstallProductHandler m_installProductCompleted;
        private InstallProductHandler m_startInstallProduct;
        private CustomInstallProductHandler m_customInstallProduct;
        /// <summary>
        /// Set during a check only when m_productId matches a server product that has an install
        /// config.
        /// </summary>
        private string m_pkgName;
        public ExecutingState CurrentState
        {
            get { return m_executingState; }
        }

        #region Public Events

        /// <summary>
        /// Occured when download process changed.
        /// </summary>
        public event ProcessHandler DownloadProcessChanged
        {
            // Each event stores its handlers in a private delegate field, so the manager can test
            // it for null and invoke it directly on whichever thread raises it.
            add { m_downloadProcessChanged += value; }
            remove { m_downloadProcessChanged -= value; }
        }
        /// <summary>
        /// Occured when the downloading of a update package from the server is completed.
        /// </summary>
        public event ProcessHandler DownloadPackageCompleted
        {
            add { m_downloadPackageCompleted += value; }
            remove { m_downloadPackageCompleted -= value; }
        }
        /// <summary>
        /// Occured when all update packages are downloaded from the server.
        /// </summary>
        public event EventHandler DownloadCompleted
        {
            add { m_downloadCompleted += value; }
            remove { m_downloadCompleted -= value; }
        }
        /// <summary>
        /// Occured when an exception happens when checking updates.
        /// </summary>
        public event ExceptionHandler CheckExceptioned
        {
            add { m_checkExceptioned += value; }
            remove { m_checkExceptioned -= value; }
        }
        /// <summary>
        /// Occured when an exception happens when downloading update packages.
        /// </summary>
        public event ExceptionHandler DownloadExceptioned
        {
            add { m_downloadExceptioned += value; }
            remove { m_downloadExceptioned -= value; }
        }
        /// <summary>
        /// Occured when the downloading of a update package fails.
        /// </summary>
        public event ProcessHandler DownloadPackageFailed
        {
            add { m_downloadPackageFailed += value; }
            remove { m_downloadPackageFailed -= value; }
        }
        /// <summary>
        /// Occured when the checking for updates is completed.
        /// </summary>
       public event CheckHandler CheckUpdateCompleted
        {
            add { m_checkUpdateCompleted += value; }
            remove { m_checkUpdateCompleted -= value; }
        }
        /// <summary>
        /// Occured when a task is suppressed.
        /// </summary>
        public event EventHandler AbortCompleted
        {
            add { m_abortCompleted += value; }
            remove { m_abortCompleted -= value; }
        }
        /// <summary>
        /// Occured when the installation of an update package is completed.
        /// </summary>
        public event InstallProductHandler InstallProductCompleted
        {
            add { m_installProductCompleted += value; }
            remove { m_installProductCompleted -= value; }
        }
        /// <summary>
        /// Occured when startting installing an update package.
        /// </summary>
        public event InstallProductHandler StartInstallProduct
        {
            add { m_startInstallProduct += value; }
            remove { m_startInstallProduct -= value; }
        }
        /// <summary>
        /// Occured when using a custimized method of installing.
        /// </summary>
        public event CustomInstallProductHandler CustomInstallProduct
        {
            add { m_customInstallProduct += value; }
            remove { m_customInstallProduct -= value; }
        }

        /// <summary>
        /// Gets The result of checking for updates
        /// </summary>
        public CheckResult CheckResult
        {
            get { return m_checkResult; }
            set { m_checkResult = value; }
        }

        /// <summary>
        /// Gets or sets whether the installation of a update package is auto started after the downloading of the package is completed.
        /// </summary>
        public bool AutoInstall
        {
            get { return m_autoInstall; }
            set { m_autoInstall = value; }
        }

        /// <summary>
        /// Gets the version of update.
        /// </summary>
        public string NewVersion
        {
            get { return m_newVersion; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of AutoUpdateManager class. The parameter ProductId is null.
        /// </summary>
        public AutoUpdateManager()
            : this(null)
        {

        }
        /// <summary>
        ///  Initializes a new instance of AutoUpdateManager class.
        /// </summary>
        /// <param name="productId">The key which is used for specifing a product when checking for updates and updating.
        /// If the productId is not null, checking updates and downloading packages are only related to the product. 
        /// Otherwise, all updates are in the checking range.</param>

        public AutoUpdateManager(string productId)
        {
            m_productId = productId;
            // Defaults to true, so a finished download starts its installer on the downloading
            // thread unless a caller turns this off.
            m_autoInstall = true;
            m_update = new ProductUpdate(SystemConfig.Current.ServerAddress);
            m_configManager = new ConfigManager(SystemConfig.Current);
            m_workThreads = new List<Thread>();
            // The state is a plain field written from whichever thread is working; CurrentState
            // reports the most recent write.
            SetExecutingState(ExecutingState.NotStarted);
        }
        #endregion
        private void SetExecutingState(ExecutingState state)
        {
            m_executingState = state;
        }

        /// <summary>
        /// Checks for updates.
        /// </summary>
        /// <param name="async">Whether opens a new thread to check for updates.</param>
        public void CheckUpdate(bool async)
        {
            if (async)
            {
                // The pool thread registers itself before checking; CheckUpdate removes it again
                // on both the success and failure paths.
                ThreadPool.QueueUserWorkItem(delegate(Object state)
                {
                    lock (m_workThreads)
                    {
                        m_workThreads.Add(Thread.CurrentThread);
                    }
                    CheckUpdate();
                });
            }
            else
            {
                CheckUpdate();
            }
        }
        public string PkgName
        {
            get { return m_pkgName; }
        }
        private void CheckUpdate()
        {
            try
            {
                SetExecutingState(ExecutingState.CheckUpdate);
                // A fresh result per run keeps lists from an earlier check from leaking into this
                // one.
                m_checkResult = new CheckResult();
                Product[] products = m_update.GetUpdateList(m_productId, ref m_newVersion);
                InstallProductConfig[] configs = m_configManager.LoadInstallConfig();
                DownloadProductConfig[] dnConfigs = m_configManager.LoadDownloadConfig();
                InstallProductConfig config;
                DownloadProductConfig dnConfig;
                string installVersion;
                long size;
                foreach (Product product in products)
                {
                    // When m_productId is non-null, FindById never returns null, so in that mode
                    // no product lands in NewProducts.
                    config = FindById(configs, product.Id);
                    dnConfig = FindDownloadConfigById(dnConfigs, product.Id);
                    // No local install record means the product has never been installed and is
                    // offered as new.
                    if (config == null)
                    {
                        m_checkResult.NewProducts.Add(product);
                    }
                    else
                    {
                        if (m_productId == product.Id)
                        {
                            m_pkgName = product.PackageName;
                        }
                        installVersion = config.Version;
                        // A cached package is reused only if its download finished, the file still
                        // exists, its version equals the server's and it is newer than the
                        // installed one; if the server has since published another version, this
                        // is skipped and the ordinary version comparison below applies.
                        if (dnConfig != null && dnConfig.IsCompleted && File.Exists(dnConfig.SavePath) &&
                            VersionUtility.VersionCompare(product.Version, dnConfig.Version) == 0 &&
                            VersionUtility.VersionCompare(installVersion, dnConfig.Version) < 0)
                        {
                            // Actual length on disk, compared with the size recorded when the
                            // download was saved.
                            size = new FileInfo(dnConfig.SavePath).Length;
                            if (!string.IsNullOrEmpty(m_productId))
                            {
                                if (m_productId == product.Id)
                                {
                                    m_newVersion = product.Version = dnConfig.Version;
                                    product.PackageSize = dnConfig.PackageSize;
                                    product.PackageName = dnConfig.PackageName;
                                    // Equal lengths mean the package is whole, so it goes to
                                    // UnInstallProductList and Download will not fetch it again; a
                                    // shorter file leaves the product only in UpdateProducts, to
                                    // be downloaded.
                                    if (dnConfig.PackageSize == size)//if not,need to be downloaded
                                    {
                                        m_checkResult.UnInstallProductList.Add(product);
                                    }
                                    m_checkResult.UpdateProducts.Add(product);
                                    // With a product filter only the matching product matters, so
                                    // the loop stops once it has been handled.
                                    break;

                                }
                            }
                            else
                            {
                                m_newVersion = product.Version = dnConfig.Version;
                                product.PackageSize = dnConfig.PackageSize;
                                product.PackageName = dnConfig.PackageName;
                                if (dnConfig.PackageSize == size)//if not,need to be downloaded
                                {
                                    m_checkResult.UnInstallProductList.Add(product);
                                }
                                m_checkResult.UpdateProducts.Add(product);
                                // Skips the version comparison below so the same product is not
                                // added to UpdateProducts a second time.
                                continue;
                            }
                        }

                        // Only a comparison result of exactly 1 marks the server version as newer;
                        // with a filter, products with other ids are dropped here.
                        if (VersionUtility.VersionCompare(product.Version, installVersion) == 1)
                        {
                            if (!string.IsNullOrEmpty(m_productId))
                            {
                                if (m_productId == product.Id)
                                {
                                    m_checkResult.UpdateProducts.Add(product);
                                }
                            }
                            else
                            {
                                m_checkResult.UpdateProducts.Add(product);
                            }
                        }
                    }
                }
                SetExecutingState(ExecutingState.CheckUpdateCompleted);
                lock (m_workThreads)
                {
                    m_workThreads.Remove(Thread.CurrentThread);
                }
                // The handler runs on the checking thread, after the state has already become
                // CheckUpdateCompleted.
                if (m_checkUpdateCompleted != null)
                {
                    m_checkUpdateCompleted(m_checkResult);
                }
            }
            catch (Exception e)
            {
                SetExecutingState(ExecutingState.CheckUpdateFailed);
                lock (m_workThreads)
                {
                    m_workThreads.Remove(Thread.CurrentThread);
                }
                // While the abort flag is set, failures go unreported, so an aborted check ends
                // quietly in the CheckUpdateFailed state.
                if (m_checkExceptioned != null && !m_update.IsAbort)
                {
                    m_checkExceptioned(e);
                }
            }

        }
        /// <summary>
        /// Installs every product in UnInstallProductList on a pool thread, one after another,
        /// because the default install waits for each installer to exit; the first exception stops
        /// the remaining installs and is reported through DownloadExceptioned.
        /// </summary>
        public void InstallFromFile()
        {
            ThreadPool.QueueUserWorkItem(delegate(Object state)
            {
                try
                {
                    foreach (Product product in m_checkResult.UnInstallProductList)
                    {
                        Install(product);
                    }
                }
                catch (Exception e)
                {
                    if (m_downloadExceptioned != null)
                    {
                        m_downloadExceptioned(e);
                    }
                }
            });
        }
        /// <summary>
        /// Called from OnProcessChanged when a download completes and AutoInstall is on; if the
        /// result carries no Product, nothing is installed but the state still ends as
        /// InstallCompleted.
        /// </summary>
        private void InstallFromServer(InvokeResult result)
        {
            SetExecutingState(ExecutingState.Install);
            Product product = result.UserData as Product;
            if (product != null)
            {
                Install(product);
            }
            SetExecutingState(ExecutingState.InstallCompleted);
        }
        /// <summary>
        /// With no CustomInstallProduct handler, the package file is launched, StartInstallProduct
        /// is raised after launch, and the thread blocks until the process exits before reporting
        /// completion; with a handler, the handler does everything and neither install event is
        /// raised by this method.
        /// </summary>
        private void Install(Product product)
        {
            SetExecutingState(ExecutingState.Install);
            if (m_customInstallProduct == null)
            {
                // Same cache path that SaveDownloadConfig records, so the package must sit in the
                // cache directory under its PackageName.
                string savePath = Path.Combine(SystemConfig.Current.CacheDirectory, product.PackageName);
                Process process = Process.Start(savePath);//default process to excute the file if there isn't any installing method.
                if (m_startInstallProduct != null)
                {
                    m_startInstallProduct(product);
                }
                if (process != null)//null when the file is handed to a process that is already running.
                {
                    process.WaitForExit();//wait for the end of that process to keep the current thread alive.
                    process.Dispose();
                }
                SetExecutingState(ExecutingState.InstallCompleted);
                if (m_installProductCompleted != null)
                {
                    m_installProductCompleted(product);
                }
            }
            else
            {
                m_customInstallProduct(product);
            }
        }
        /// <summary>
        /// Persists one download outcome so the next check can decide whether to reuse the cached
        /// file.
        /// </summary>
        private void SaveDownloadConfig(InvokeResult result)
        {

            Product product = result.UserData as Product;
            DownloadProductConfig dnConfig = new DownloadProductConfig();
            dnConfig.Init(product);
            dnConfig.PackageName = product.PackageName;
            // The result's progress value; on completion it is the full size that the next check
            // compares with the file length.
            dnConfig.PackageSize = result.Process;
            dnConfig.ProductName = product.ProductName;
            dnConfig.IsCompleted = result.IsCompleted;
            // Marked for installation only when the download finished and no abort was requested.
            dnConfig.Install = !m_update.IsAbort && result.IsCompleted;
            dnConfig.SavePath = Path.Combine(SystemConfig.Current.CacheDirectory, product.PackageName);
            m_configManager.SaveDownloadProductConfig(dnConfig);

        }

        /// <summary>
        /// Check whether the result of checking for updates holds any updates.
        /// </summary>
        /// <returns>True:there're some updates.
        /// False:there're no updates.</returns>
        public bool HasUpdate()
        {
            if (m_checkResult != null)
            {
                // With a product filter, NewProducts is not consulted; FindById already keeps it
                // empty in that mode when the id is non-null.
                if (!string.IsNullOrEmpty(m_productId))
                {
                    return m_checkResult.UpdateProducts.Count > 0 || m_checkResult.UnInstallProductList.Count > 0;
                }
                else
                {
                    return m_checkResult.NewProducts.Count > 0 || m_checkResult.UpdateProducts.Count > 0 || m_checkResult.UnInstallProductList.Count > 0;
                }
            }
            // No check has run, or none has been assigned, so nothing is reported.
            return false;
        }
        /// <summary>
        /// Suppress all tasks.
        /// </summary>
        public void Abort()
        {
            // m_update.IsAbort is the flag that the other methods test to suppress events;
            // Download resets it before each run.
            m_update.Abort();
            Thread[] threads;
            lock (m_workThreads)
            {
                // Copied under the lock so threads are aborted outside it, since a check thread
                // needs the same lock to remove itself.
                threads = m_workThreads.ToArray();
            }
            foreach (Thread thread in threads)
            {
                try
                {
                    // Exceptions from aborting one thread are swallowed so the remaining threads
                    // are still processed.
                    thread.Abort();//terminate the thread
                }
                catch
                {
                    //ignore the exception
                }
            }
            lock (m_workThreads)
            {
                m_workThreads.Clear();//delete the thread in the collection
            }
            if (m_abortCompleted != null)
            {
                m_abortCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Check whether a task is suppressed.
        /// </summary>
        public bool IsAbort
        {
            get { return m_update.IsAbort; }
        }
        /// <summary>
        /// Downloads products in async or sync mode.
        /// </summary>
        /// <param name="products">An array of products to be downloaded.</param>
        /// <param name="resume">Whether resumes downloading.</param>
        /// <param name="async">Whether opens a new thread to download.</param>
        public void Download(Product[] products, bool resume,bool async)
        {
            // Cleared first so that an earlier Abort does not silence this run's completion and
            // error events.
            m_update.IsAbort = false;
            if (async)
            {
                ThreadPool.QueueUserWorkItem(delegate(Object state)
                {
                    Download(products, resume);
                });
            }
            else
            {
                Download(products, resume);
            }
        }
        private void Download(Product[] products, bool resume)
        {
            try
            {
                foreach (Product product in products)
                {
                    SetExecutingState(ExecutingState.Download);
                    // Products already verified as whole on disk are not fetched; they are
                    // reported with progress equal to their full size, reusing the cached file.
                    if (!m_checkResult.UnInstallProductList.Contains(product))
                    {
                        m_update.Download(product, resume, new ProcessHandler(OnProcessChanged));
                    }
                    else
                    {
                        InvokeResult result = new InvokeResult(product, product.PackageSize, product.PackageSize);
                        OnProcessChanged(result);
                    }
                }
                // DownloadCompleted fires once after the whole array, and not at all after an
                // abort; an exception from any product ends the loop early.
                if (!m_update.IsAbort && m_downloadCompleted != null)
                {
                    m_downloadCompleted(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                if (!m_update.IsAbort && m_downloadExceptioned != null)
                {
                    m_downloadExceptioned(e);
                }
            }
        }
        /// <summary>
        /// Receives every progress report from ProductUpdate plus the reports built for cached
        /// products; the message is set before handlers see the result, and a failed result keeps
        /// whatever message it already had.
        /// </summary>
        private void OnProcessChanged(InvokeResult result)
        {
            Product product = (Product)result.UserData;
            if (result.IsCompleted)
            {
                result.Message = string.Format("The download of {0} is completed. The total size is {1}.", product.PackageName, product.PackageSizeString);
            }
            else if (!result.Failed)
            {
                result.Message = string.Format("Downloading {0}... The progress is: {1}/{2}.",
                    product.PackageName, FileUtility.CountSize(result.Process), product.PackageSizeString);
            }
            if (m_downloadProcessChanged != null)
            {
                m_downloadProcessChanged(result);
            }
            // With AutoInstall on, installing happens synchronously here, so the next product's
            // download waits until this installer exits; otherwise the product moves into
            // UnInstallProductList for a later InstallFromFile.
            if (result.IsCompleted)
            {
                SetExecutingState(ExecutingState.DownloadCompleted);
                SaveDownloadConfig(result);
                if (m_downloadPackageCompleted != null)
                {
                    m_downloadPackageCompleted(result);
                }
                if (m_autoInstall)
                {
                    InstallFromServer(result);
                }
                else
                {
                    m_checkResult.UpdateProducts.Remove(product);
                    m_checkResult.NewProducts.Remove(product);
                    if (!m_checkResult.UnInstallProductList.Contains(product))
                    {
                        m_checkResult.UnInstallProductList.Add(product);
                    }
                }
            }
            // A failed download is still saved, with IsCompleted false, so the next check will not
            // reuse the partial file.
            if (result.Failed)
            {
                SaveDownloadConfig(result);
                if (m_downloadPackageFailed != null)
                {
                    m_downloadPackageFailed(result);
                }
            }
        }

        /// <summary>
        /// Returns the first config whose Id matches; when none matches and a product filter is
        /// set, it builds a config describing the running application, which always carries
        /// m_productId and SystemConfig's version whatever id was searched.
        /// </summary>
        private InstallProductConfig FindById(InstallProductConfig[] productConfigs, string id)
        {
            InstallProductConfig config = null;
            if (productConfigs != null)
            {
                foreach (InstallProductConfig item in productConfigs)
                {
                    if (item.Id == id)
                    {
                        config = item;
                        break;
                    }
                }
            }
            if (config == null && m_productId != null)
            {
                config = new InstallProductConfig();
                config.Id = m_productId;
                config.Version = SystemConfig.Current.Version;
                config.ProductName = SystemConfig.Current.ProductName;
            }
            return config;
        }
        /// <summary>
        /// First config with a matching Id, or null when there is none or the array itself is null.
        /// </summary>
        private DownloadProductConfig FindDownloadConfigById(DownloadProductConfig[] productConfigs, string id)
        {
            DownloadProductConfig config = null;
            if (productConfigs != null)
            {
                foreach (DownloadProductConfig item in productConfigs)
                {
                    if (item.Id == id)
                    {
                        config = item;
                        break;
                    }
                }
            }
            return config;
        }
    }
}
