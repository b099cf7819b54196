/*
 * Builds the SystemConfig that gives the storage locations for updates. LoadConfig reads it from
 * an XML file and expands placeholder tokens in its path fields, and falls back to a built-in
 * default when the file is absent or unreadable. The default puts every directory in a company
 * subfolder of the user's local application data folder.
 */
using System;
using System.Windows.Forms;
using System.IO;
using MiveZo.Data;
using MiveZo.Data.Config;
using MiveZo.Util;

namespace MiveZo.DataManager
{
    public class SysemConfigHandler
    {
        /// <summary>
        /// Read once per handler and used both for the {LocalApplicationData} token and for the
        /// default paths.
        /// </summary>
        private string m_localAppDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Plain text substitution in a fixed order; {Company} takes Application.CompanyName, not
        /// config.Company. sourceString must be non-null, because Replace is called on it.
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
        /// <summary>
        /// Loads the config file and resolves the placeholders of its paths, or gives the default
        /// config when there is no such file.
        /// </summary>
        public SystemConfig LoadConfig(string path)
        {
            SystemConfig config = XmlUtility.LoadFromXml<SystemConfig>(path);
            if (config == null)
            {
                return CreateDefaultConfig();
            }
            // AppShareDirectory and RegistryPath are expanded first, so later fields that use
            // {appDataPath} or {registryPath} get final values. For example, with
            // AppShareDirectory "{LocalApplicationData}\{Company}", the path "{appDataPath}\Cache"
            // becomes "<LocalAppData>\<Company>\Cache".
            config.AppShareDirectory = Resolve(config.AppShareDirectory, config);
            config.RegistryPath = Resolve(config.RegistryPath, config);
            config.InstallConfigPath = Resolve(config.InstallConfigPath, config);
            config.DownloadConfigPath = Resolve(config.DownloadConfigPath, config);
            config.CacheDirectory = Resolve(config.CacheDirectory, config);
            return config;
        }

        public SystemConfig CreateDefaultConfig()
        {
            SystemConfig config = new SystemConfig();
            config.Company = "AldaVik";
            config.InstallConfigStorageMedia = StorageMedia.File;
            config.DownloadConfigStorageMedia = StorageMedia.File;
            config.AppShareDirectory = Path.Combine(m_localAppDataDir, config.Company);
            config.RegistryPath = @"SOFTWARE\" + config.Company;
            config.InstallConfigPath = Path.Combine(config.AppShareDirectory, "Install");
            config.DownloadConfigPath = Path.Combine(config.AppShareDirectory, "Download");
            config.CacheDirectory = Path.Combine(config.AppShareDirectory, "Cache");
            return config;
        }
    }
}
