using System;
using System.Windows.Forms;
using System.IO;
using MiveZo.Data;
using MiveZo.Data.Config;

namespace MiveZo.DataManager
{
    public class SysemConfigHandler
    {
        private string m_localAppDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Placeholders are replaced in a fixed order; "{appDataPath}" and "{registryPath}" read
        /// the config values, so those must be set before the call.
        /// </summary>
        private string Resolve(string sourceString, SystemConfig config)
        {
            sourceString = sourceString.Replace("{LocalApplicationData}", m_localAppDataDir);
            sourceString = sourceString.Replace("{ProductName}", Application.ProductName);
            sourceString = sourceString.Replace("{Company}", Application.CompanyName);
            sourceString = sourceString.Replace("{appDataPath}", config.AppShareDirectory);
            sourceString = sourceString.Replace("{registryPath}", config.RegistryPath);
            return sourceString;
        }
        public SystemConfig CreateDefaultConfig()
        {
            SystemConfig config = new SystemConfig();
            config.Company = "AldaVik";
            config.InstallConfigStorageMedia = StorageMedia.File;
            config.DownloadConfigStorageMedia = StorageMedia.File;
            // Every other default path hangs off AppShareDirectory, so it is set before the
            // install, download and cache paths below.
            config.AppShareDirectory = Path.Combine(m_localAppDataDir, config.Company);
            // Relative registry key, e.g. Company "X" gives "SOFTWARE\X"; the hive is chosen by
            // whoever opens it.
            config.RegistryPath = @"SOFTWARE\" + config.Company;
            config.InstallConfigPath = Path.Combine(config.AppShareDirectory, "Install");
            config.DownloadConfigPath = Path.Combine(config.AppShareDirectory, "Download");
            config.CacheDirectory = Path.Combine(config.AppShareDirectory, "Cache");
            return config;
        }
    }
}
