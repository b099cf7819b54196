/*
 * Reads and writes per-product config records. The SystemConfig it is given chooses the storage
 * media and the location for each kind of record. The public methods forward to the generic Load
 * or Save with that kind's media, path and key name, so install and download records use separate
 * "Install" and "Download" subkeys, or their own configured folders. Each record is XML: either in
 * a file named after the product Id, or as UTF-8 bytes in a "Config" value under a subkey named
 * after the Id. Only download records can be saved here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using MiveZo.Data;
using MiveZo.Data.Config;
using MiveZo.Util;

namespace MiveZo.DataManager
{
    /// <summary>
    /// Keeps the install and download configs of the products, one per product by Id, in files
    /// or in the registry as the system config chooses.
    /// </summary>
    public class ConfigManager
    {
        private const string VALUE_NAME = "Config";
        private SystemConfig m_config;

        public ConfigManager(SystemConfig config)
        {
            m_config = config;
        }

        public InstallProductConfig[] LoadInstallConfig()
        {
            return Load<InstallProductConfig>(m_config.InstallConfigStorageMedia, m_config.InstallConfigPath, "Install");
        }

        public DownloadProductConfig[] LoadDownloadConfig()
        {
            return Load<DownloadProductConfig>(m_config.DownloadConfigStorageMedia, m_config.DownloadConfigPath, "Download");
        }

        public void SaveDownloadProductConfig(DownloadProductConfig config)
        {
            Save(config, m_config.DownloadConfigStorageMedia, m_config.DownloadConfigPath, "Download");
        }

        private T[] Load<T>(StorageMedia media, string directory, string keyName)
            where T : ProductBase
        {
            List<T> configs = new List<T>();
            // A missing folder yields an empty array rather than an error. Every .xml file in the
            // folder is read as a T, whatever its name.
            if (media == StorageMedia.File)
            {
                if (Directory.Exists(directory))
                {
                    foreach (string file in Directory.GetFiles(directory, "*.xml"))
                    {
                        configs.Add(XmlUtility.LoadFromXml<T>(file));
                    }
                }
            }
            else if (media == StorageMedia.Registry)
            {
                foreach (RegistryKey key in RegistryUtility.GetLocalMachineSubKeys(m_config.RegistryPath + @"\" + keyName))
                {
                    // A subkey whose Config value is missing or isn't a byte array is skipped.
                    byte[] value = RegistryUtility.ReadSubKeyValue(key, VALUE_NAME) as byte[];
                    if (value != null)
                    {
                        configs.Add(XmlUtility.FromXml<T>(Encoding.UTF8.GetString(value)));
                    }
                }
            }
            else
            {
                throw new NotSupportedException(media + " is not a supported config storage.");
            }
            // Drops records that deserialized to null, so the result never holds null entries.
            configs.RemoveAll(config => config == null);
            return configs.ToArray();
        }

        /// <summary>
        /// Saving again for the same Id overwrites that product's file or value, which keeps one
        /// record per product.
        /// </summary>
        private void Save(ProductBase config, StorageMedia media, string directory, string keyName)
        {
            if (media == StorageMedia.File)
            {
                // Creates the folder on the first save. Load treats a missing folder as empty.
                Directory.CreateDirectory(directory);
                XmlUtility.SaveToXml(config, Path.Combine(directory, config.Id + ".xml"));
            }
            else if (media == StorageMedia.Registry)
            {
                using (RegistryKey key = RegistryUtility.CreateLocalMachineSubKey(m_config.RegistryPath + @"\" + keyName + @"\" + config.Id))
                {
                    RegistryUtility.WriteSubKeyValue(key, VALUE_NAME, Encoding.UTF8.GetBytes(XmlUtility.ToXml(config)));
                }
            }
            else
            {
                throw new NotSupportedException(media + " is not a supported config storage.");
            }
        }
    }
}
