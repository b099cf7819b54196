/*
 * Runs AutoUpdateManager end to end against a local HTTP update server. The tests cover version
 * checks, downloads with progress, saved download configs, resume, installing from the cache,
 * failure reporting and aborting. xUnit builds a new instance for each test, so every test gets
 * its own UpdateServerFixture and disposes it afterwards. Several tests change
 * SystemConfig.Current directly. A package having run is detected by installed.log appearing in
 * the cache, which the sample package writes beside itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MiveZo.Data;
using MiveZo.Data.Config;
using MiveZo.DataManager;
using Xunit;

namespace MiveZo.Tests
{
    public class AutoUpdateManagerTests : IDisposable
    {
        private readonly UpdateServerFixture m_server = new UpdateServerFixture();

        public void Dispose()
        {
            m_server.Dispose();
        }

        /// <summary>
        /// The handler rethrows check failures so that none go unnoticed. CheckUpdate(false) is
        /// used because the callers assert on the result right after it returns.
        /// </summary>
        private AutoUpdateManager CheckedManager()
        {
            AutoUpdateManager manager = new AutoUpdateManager(SystemConfig.Current.ProductId);
            manager.CheckExceptioned += ex => { throw new Exception("The check failed.", ex); };
            manager.CheckUpdate(false);
            return manager;
        }

        private string CachePath(string packageName)
        {
            return Path.Combine(SystemConfig.Current.CacheDirectory, packageName);
        }

        [Fact]
        public void CheckFindsNewerVersion()
        {
            AutoUpdateManager manager = CheckedManager();

            Assert.True(manager.HasUpdate());
            // NewVersion is the highest listed version, which here is 1.1.0.0.
            Assert.Equal("1.1.0.0", manager.NewVersion);
            Product product = Assert.Single(manager.CheckResult.UpdateProducts);
            // PackageSize has to match the real file length, because a download counts completion
            // against it.
            Assert.Equal(new FileInfo(Path.Combine(m_server.ServerFolder, "SampleSetup.exe")).Length, product.PackageSize);
            Assert.Empty(manager.CheckResult.UnInstallProductList);
        }

        [Fact]
        public void NoUpdateWhenInstalledVersionIsCurrent()
        {
            // Raising the configured version to the listed one leaves nothing to update, yet
            // PkgName is still filled from the server's list.
            SystemConfig.Current.Version = "1.1.0.0";

            AutoUpdateManager manager = CheckedManager();

            Assert.False(manager.HasUpdate());
            Assert.Equal("SampleSetup.exe", manager.PkgName);
        }

        [Fact]
        public void CheckAgainstServerThatIsDownRaisesCheckExceptioned()
        {
            // A free port with nothing listening makes the check fail straight away.
            SystemConfig.Current.ServerAddress = "http://127.0.0.1:" + UpdateServerFixture.FreePort() + "/";
            AutoUpdateManager manager = new AutoUpdateManager(SystemConfig.Current.ProductId);
            Exception error = null;
            manager.CheckExceptioned += ex => error = ex;

            manager.CheckUpdate(false);

            Assert.NotNull(error);
            Assert.Equal(ExecutingState.CheckUpdateFailed, manager.CurrentState);
        }

        [Fact]
        public void DownloadSavesPackageAndConfigThenInstalls()
        {
            AutoUpdateManager manager = CheckedManager();
            List<long> progress = new List<long>();
            bool downloaded = false;
            Product installed = null;
            manager.DownloadProcessChanged += result => progress.Add(result.Process);
            manager.DownloadCompleted += (sender, e) => downloaded = true;
            manager.InstallProductCompleted += product => installed = product;

            manager.Download(manager.CheckResult.UpdateProducts.ToArray(), false, false);

            Product expected = manager.CheckResult.UpdateProducts[0];
            Assert.True(downloaded);
            Assert.Same(expected, installed);
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_server.ServerFolder, "SampleSetup.exe")), File.ReadAllBytes(CachePath("SampleSetup.exe")));
            // More than one report, with the last equal to PackageSize, shows that both the
            // in-loop reports and the final completed report arrive.
            Assert.True(progress.Count > 1);
            Assert.Equal(expected.PackageSize, progress[progress.Count - 1]);
            // AutoInstall is left at its default here, and the package still runs from the cache.
            Assert.True(File.Exists(CachePath("installed.log")));
            DownloadProductConfig config = Assert.Single(new ConfigManager(SystemConfig.Current).LoadDownloadConfig());
            Assert.Equal("1.1.0.0", config.Version);
            Assert.True(config.IsCompleted);
            Assert.Equal(expected.PackageSize, config.PackageSize);
        }

        [Fact]
        public void CompletedDownloadIsListedAsNotInstalledAndNotDownloadedAgain()
        {
            AutoUpdateManager first = CheckedManager();
            first.AutoInstall = false;
            first.Download(first.CheckResult.UpdateProducts.ToArray(), false, false);
            // The old timestamp on the cached file proves that the second run reuses it instead of
            // downloading it again.
            DateTime saved = new DateTime(2020, 1, 1);
            File.SetLastWriteTime(CachePath("SampleSetup.exe"), saved);

            AutoUpdateManager manager = CheckedManager();
            manager.AutoInstall = false;
            InvokeResult last = null;
            manager.DownloadProcessChanged += result => last = result;
            manager.Download(manager.CheckResult.UpdateProducts.ToArray(), false, false);

            // The completed but uninstalled download is listed, and the progress handler still
            // receives a completed report.
            Product product = Assert.Single(manager.CheckResult.UnInstallProductList);
            Assert.Equal("1.1.0.0", product.Version);
            Assert.True(last.IsCompleted);
            Assert.Equal(saved, File.GetLastWriteTime(CachePath("SampleSetup.exe")));
            // AutoInstall was off in both runs, so the package never ran.
            Assert.False(File.Exists(CachePath("installed.log")));
        }

        [Fact]
        public void InstallFromFileRunsDownloadedPackageAndReportsAMissingOne()
        {
            AutoUpdateManager first = CheckedManager();
            first.AutoInstall = false;
            first.Download(first.CheckResult.UpdateProducts.ToArray(), false, false);
            AutoUpdateManager manager = CheckedManager();
            // The waits have a 30-second limit, which allows InstallFromFile to report from
            // another thread.
            ManualResetEvent installed = new ManualResetEvent(false), reported = new ManualResetEvent(false);
            manager.InstallProductCompleted += product => installed.Set();
            manager.DownloadExceptioned += ex => reported.Set();

            manager.InstallFromFile();
            Assert.True(installed.WaitOne(30000));
            Assert.True(File.Exists(CachePath("installed.log")));

            // With the cached package deleted, the second install reports through
            // DownloadExceptioned.
            File.Delete(CachePath("SampleSetup.exe"));
            manager.InstallFromFile();
            Assert.True(reported.WaitOne(30000));
        }

        [Fact]
        public void ResumeCompletesPartialFile()
        {
            AutoUpdateManager manager = CheckedManager();
            manager.AutoInstall = false;
            byte[] package = File.ReadAllBytes(Path.Combine(m_server.ServerFolder, "SampleSetup.exe"));
            Directory.CreateDirectory(SystemConfig.Current.CacheDirectory);
            // A partial file of other bytes shows that only the rest is asked for and appended.
            File.WriteAllBytes(CachePath("SampleSetup.exe"), new byte[1000]);
            List<long> progress = new List<long>();
            manager.DownloadProcessChanged += result => progress.Add(result.Process);

            manager.Download(manager.CheckResult.UpdateProducts.ToArray(), true, false);

            // Zeroing the first 1000 bytes of the server's copy gives the expected file: the
            // written prefix followed by the server's bytes from 1000 on.
            Array.Clear(package, 0, 1000);
            Assert.Equal(package, File.ReadAllBytes(CachePath("SampleSetup.exe")));
            // Progress ends at the full length, because Process starts from the 1000 bytes already
            // on disk.
            Assert.Equal(package.Length, progress[progress.Count - 1]);
        }

        [Fact]
        public void FailedDownloadIsReportedAndNotInstalled()
        {
            AutoUpdateManager manager = CheckedManager();
            // The package is removed after the check, so the list still names it but the download
            // request fails.
            File.Delete(Path.Combine(m_server.ServerFolder, "SampleSetup.exe"));
            InvokeResult failed = null;
            manager.DownloadPackageFailed += result => failed = result;

            manager.Download(manager.CheckResult.UpdateProducts.ToArray(), false, false);

            Assert.True(failed.Failed);
            // A download config is still saved but not marked completed, and nothing is installed.
            Assert.False(Assert.Single(new ConfigManager(SystemConfig.Current).LoadDownloadConfig()).IsCompleted);
            Assert.False(File.Exists(CachePath("installed.log")));
        }

        [Fact]
        public void AbortStopsDownload()
        {
            // A 20 MB package takes thousands of 4096-byte reads, so aborting on the first
            // progress report leaves the file short.
            File.WriteAllBytes(Path.Combine(m_server.ServerFolder, "SampleSetup.exe"), new byte[20 * 1024 * 1024]);
            AutoUpdateManager manager = CheckedManager();
            bool downloaded = false, aborted = false;
            manager.DownloadCompleted += (sender, e) => downloaded = true;
            manager.AbortCompleted += (sender, e) => aborted = true;
            manager.DownloadProcessChanged += result => manager.Abort();

            manager.Download(manager.CheckResult.UpdateProducts.ToArray(), false, false);

            Assert.True(manager.IsAbort);
            Assert.True(aborted);
            Assert.False(downloaded);
            Assert.True(new FileInfo(CachePath("SampleSetup.exe")).Length < 20 * 1024 * 1024);
        }

        [Fact]
        public void AbortStopsAsyncCheck()
        {
            // The listener accepts connections but never answers, so the async check keeps waiting
            // and only Abort can end it.
            TcpListener silentServer = new TcpListener(IPAddress.Loopback, 0);
            silentServer.Start();
            SystemConfig.Current.ServerAddress = "http://127.0.0.1:" + ((IPEndPoint)silentServer.LocalEndpoint).Port + "/";
            AutoUpdateManager manager = new AutoUpdateManager(SystemConfig.Current.ProductId);
            bool aborted = false;
            manager.AbortCompleted += (sender, e) => aborted = true;
            manager.CheckUpdate(true);
            // The pause gives the background check time to send its request before Abort is
            // called.
            Thread.Sleep(500);

            manager.Abort();

            // Checked right after Abort returns, with no wait for the check's thread.
            Assert.True(aborted);
            silentServer.Stop();
        }
    }
}
