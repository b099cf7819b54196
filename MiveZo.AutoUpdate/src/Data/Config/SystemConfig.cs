/*
 * Holds the updater's settings: product identity, server address, cache directory, and where
 * install and download configs are kept, as files or in the registry. Current loads them from
 * SystemConfig.xml beside the executable on first read and then hands out that one shared
 * instance. Callers and tests set its properties directly, so a change made through Current is
 * seen by every later reader. The setter replaces the instance, and setting null makes the next
 * read load the file again.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MiveZo.DataManager;

namespace MiveZo.Data.Config
{
    [Serializable]
    public class SystemConfig
    {
        private static SystemConfig s_current;

        /// <summary>
        /// Loaded once, from SystemConfig.xml in the application's folder.
        /// </summary>
        public static SystemConfig Current
        {
            get
            {
                // LoadConfig's result is stored as it is returned, so a null result makes the next
                // read load the file again.
                if (s_current == null)
                {
                    s_current = new SysemConfigHandler().LoadConfig(Path.Combine(Application.StartupPath, "SystemConfig.xml"));
                }
                return s_current;
            }
            set { s_current = value; }
        }

        private string m_company;

        public string Company
        {
            get { return m_company; }
            set { m_company = value; }
        }

        private string m_productId;

        public string ProductId
        {
            get { return m_productId; }
            set { m_productId = value; }
        }

        private string m_productName;

        public string ProductName
        {
            get { return m_productName; }
            set { m_productName = value; }
        }

        private string m_appName;

        public string AppName
        {
            get { return m_appName; }
            set { m_appName = value; }
        }

        private string m_version;

        public string Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        /// <summary>
        /// ProductUpdate posts the list request to this address and appends package names to it, so
        /// it needs its trailing separator.
        /// </summary>
        private string m_serverAddress;

        public string ServerAddress
        {
            get { return m_serverAddress; }
            set { m_serverAddress = value; }
        }

        private string m_appShareDirectory;

        public string AppShareDirectory
        {
            get { return m_appShareDirectory; }
            set { m_appShareDirectory = value; }
        }

        /// <summary>
        /// ConfigManager appends \Install or \Download to this path, and when saving it also
        /// appends \ and the product Id.
        /// </summary>
        private string m_registryPath;

        public string RegistryPath
        {
            get { return m_registryPath; }
            set { m_registryPath = value; }
        }

        /// <summary>
        /// Folder of install config XML files, used when the install storage is File.
        /// </summary>
        private string m_installConfigPath;

        public string InstallConfigPath
        {
            get { return m_installConfigPath; }
            set { m_installConfigPath = value; }
        }

        private string m_downloadConfigPath;

        public string DownloadConfigPath
        {
            get { return m_downloadConfigPath; }
            set { m_downloadConfigPath = value; }
        }

        /// <summary>
        /// Packages are saved here under their package names. Download creates the folder if it is
        /// missing.
        /// </summary>
        private string m_cacheDirectory;

        public string CacheDirectory
        {
            get { return m_cacheDirectory; }
            set { m_cacheDirectory = value; }
        }

        /// <summary>
        /// Tells ConfigManager whether install configs live in files or in the registry. Any other
        /// value makes it throw NotSupportedException.
        /// </summary>
        private StorageMedia m_installStorageMedia;

        public StorageMedia InstallConfigStorageMedia
        {
            get { return m_installStorageMedia; }
            set { m_installStorageMedia = value; }
        }

        private StorageMedia m_downloadStorageMedia;

        public StorageMedia DownloadConfigStorageMedia
        {
            get { return m_downloadStorageMedia; }
            set { m_downloadStorageMedia = value; }
        }
    }
}
