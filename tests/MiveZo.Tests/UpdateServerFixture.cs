/*
 * Runs a local update server for tests: it copies the sample products.xml and SampleSetup.exe into
 * a unique temporary folder, starts update_server.py under python3 on a free loopback port, and
 * waits until that port accepts connections. It then sets the static SystemConfig.Current to a
 * config built on the same folder, so tests run one at a time under the assembly attribute.
 * Dispose stops the server and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MiveZo.Data;
using MiveZo.Data.Config;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiveZo.Tests
{
    /// <summary>
    /// Starts the stand-in update server from stubs/ on a free loopback port, serving a copy of
    /// its sample folder, and points SystemConfig.Current at a fresh temporary folder.
    /// </summary>
    public class UpdateServerFixture : IDisposable
    {
        /// <summary>
        /// The repository root is found once and shared by every fixture.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();
        /// <summary>
        /// A new Guid per fixture gives each test its own folder, and through RegistryPath its own
        /// registry key.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "mivezo-" + Guid.NewGuid().ToString("N"));
        public readonly string ServerFolder;
        public readonly string Address;
        private Process m_server;

        public UpdateServerFixture()
        {
            ServerFolder = Directory.CreateDirectory(Path.Combine(Root, "server")).FullName;
            foreach (string name in new[] { "products.xml", "SampleSetup.exe" })
            {
                File.Copy(Path.Combine(RepoRoot, "stubs", "sample", name), Path.Combine(ServerFolder, name));
            }
            int port = FreePort();
            Address = "http://127.0.0.1:" + port + "/";
            ProcessStartInfo info = new ProcessStartInfo("python3", string.Format("\"{0}\" {1} \"{2}\"",
                Path.Combine(RepoRoot, "stubs", "update_server.py"), port, ServerFolder));
            info.UseShellExecute = false;
            m_server = Process.Start(info);
            // The loop tries up to 101 connections 100 ms apart, about ten seconds, then rethrows
            // the last SocketException.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) break;
                }
                catch (SocketException)
                {
                    if (i == 100) throw;
                    Thread.Sleep(100);
                }
            }
            SystemConfig.Current = CreateConfig(Address);
        }

        public SystemConfig CreateConfig(string serverAddress)
        {
            SystemConfig config = new SystemConfig();
            config.ProductId = "MiveZoSample";
            config.ProductName = "MiveZo Sample";
            config.AppName = "SampleApp";
            config.Version = "1.0.0.0";
            config.ServerAddress = serverAddress;
            config.AppShareDirectory = Root;
            // The folder name makes the registry key unique to this fixture as well.
            config.RegistryPath = @"SOFTWARE\MiveZoTests\" + Path.GetFileName(Root);
            config.InstallConfigPath = Path.Combine(Root, "Install");
            config.DownloadConfigPath = Path.Combine(Root, "Download");
            config.CacheDirectory = Path.Combine(Root, "Cache");
            config.InstallConfigStorageMedia = StorageMedia.File;
            config.DownloadConfigStorageMedia = StorageMedia.File;
            return config;
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free port; the listener is stopped so the server
            // script can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                // BaseDirectory ends with a separator, and without trimming GetDirectoryName would
                // return the same folder and never move up.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        public void Dispose()
        {
            // The server is killed and awaited before the folder it serves is deleted.
            m_server.Kill();
            m_server.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
