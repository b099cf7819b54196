/*
 * Serializable record of one downloaded update package: on top of the product data it inherits, it
 * holds the expected byte size, file name, full save path and flags for a finished download and a
 * pending install.
 */
using System;

namespace MiveZo.Data.Config
{
    [Serializable]
    public class DownloadProductConfig : ProductBase
    {
        /// <summary>
        /// Size recorded when the download was saved; a later update check compares it with the
        /// file's actual length to decide whether the cached package is whole.
        /// </summary>
        private long m_pkgSize;

        public long PackageSize
        {
            get { return m_pkgSize; }
            set { m_pkgSize = value; }
        }

        private string m_pkgName;

        public string PackageName
        {
            get { return m_pkgName; }
            set { m_pkgName = value; }
        }

        private bool m_install;

        public bool Install
        {
            get { return m_install; }
            set { m_install = value; }
        }

        private bool m_completed;

        public bool IsCompleted
        {
            get { return m_completed; }
            set { m_completed = value; }
        }
        private string m_savePath;

        public string SavePath
        {
            get { return m_savePath; }
            set { m_savePath = value; }
        }
    }
}
