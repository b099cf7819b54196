/*
 * Tests configuration handling: download and install product configs saved and reloaded through
 * ConfigManager on each storage medium, an XML round trip of a default InstallProductConfig, and
 * SysemConfigHandler loading a settings file with placeholders. Each test gets a fresh
 * UpdateServerFixture, which points SystemConfig.Current at an empty temporary folder, and
 * disposes it afterwards.
 */
using System;
using System.IO;
using MiveZo.Data;
using MiveZo.Data.Config;
using MiveZo.DataManager;
using MiveZo.Util;
using Xunit;

namespace MiveZo.Tests
{
    public class ConfigTests : IDisposable
    {
        private readonly UpdateServerFixture m_server = new UpdateServerFixture();

        public void Dispose()
        {
            m_server.Dispose();
        }

        [Theory]
        [InlineData(StorageMedia.File)]
        [InlineData(StorageMedia.Registry)]
        public void DownloadConfigRoundTrip(StorageMedia media)
        {
            SystemConfig config = SystemConfig.Current;
            // Both media are set to the same value, so the final empty install check shows that
            // download saves stay separate from install data even in the same store.
            config.InstallConfigStorageMedia = config.DownloadConfigStorageMedia = media;
            ConfigManager manager = new ConfigManager(config);
            Assert.Empty(manager.LoadDownloadConfig());
            Assert.Empty(manager.LoadInstallConfig());
            DownloadProductConfig saved = new DownloadProductConfig();
            saved.Init(new Product { Id = "A", Version = "2.0" });
            saved.PackageName = "a.exe";
            saved.PackageSize = 42;
            saved.IsCompleted = true;

            // Saving the same Id twice, the test expects one entry holding the later version, so a
            // save replaces the entry with that Id rather than adding another.
            manager.SaveDownloadProductConfig(saved);
            saved.Version = "2.1";
            manager.SaveDownloadProductConfig(saved);

            // A new ConfigManager reads from storage, so the values cannot come from the first
            // instance's memory.
            DownloadProductConfig loaded = Assert.Single(new ConfigManager(config).LoadDownloadConfig());
            Assert.Equal("A", loaded.Id);
            Assert.Equal("2.1", loaded.Version);
            Assert.Equal("a.exe", loaded.PackageName);
            Assert.Equal(42, loaded.PackageSize);
            Assert.True(loaded.IsCompleted);
            Assert.Empty(manager.LoadInstallConfig());
            if (media == StorageMedia.Registry)
            {
                // Registry data lives outside the temporary folder that the fixture deletes, so
                // the key is removed here.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(config.RegistryPath);
            }
        }

        [Fact]
        public void ToXmlOfAConfigWithOnlyDefaultsReadsBack()
        {
            // Only the default values are serialised, and the test expects deserialising them to
            // yield an object whose unset Id is still null.
            InstallProductConfig config = XmlUtility.FromXml<InstallProductConfig>(XmlUtility.ToXml(new InstallProductConfig()));

            Assert.NotNull(config);
            Assert.Null(config.Id);
        }

        [Fact]
        public void LoadingResolvesPlaceholders()
        {
            string path = Path.Combine(m_server.Root, "SystemConfig.xml");
            File.WriteAllText(path, @"<SystemConfig>
  <ServerAddress>http://127.0.0.1:1/</ServerAddress>
  <AppShareDirectory>{LocalApplicationData}/Share</AppShareDirectory>
  <RegistryPath>SOFTWARE\Share</RegistryPath>
  <InstallConfigPath>{appDataPath}/Install</InstallConfigPath>
  <DownloadConfigPath>{appDataPath}/Download</DownloadConfigPath>
  <CacheDirectory>{appDataPath}/Cache</CacheDirectory>
  <DownloadConfigStorageMedia>Registry</DownloadConfigStorageMedia>
</SystemConfig>");

            SystemConfig config = new SysemConfigHandler().LoadConfig(path);

            // The test expects {LocalApplicationData} to become that special folder and
            // {appDataPath} to become the resolved AppShareDirectory, for example CacheDirectory
            // resolving to share + "/Cache".
            string share = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Share";
            Assert.Equal(share, config.AppShareDirectory);
            Assert.Equal(share + "/Cache", config.CacheDirectory);
            Assert.Equal(share + "/Download", config.DownloadConfigPath);
            Assert.Equal(StorageMedia.Registry, config.DownloadConfigStorageMedia);
            // A path with no file behind it still loads, and the test expects Company to keep its
            // default value.
            Assert.Equal("AldaVik", new SysemConfigHandler().LoadConfig(path + ".missing").Company);
        }
    }
}
