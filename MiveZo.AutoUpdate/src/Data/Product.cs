using System;
using MiveZo.Data.Config;
using MiveZo.Util;

namespace MiveZo.Data
{
    /// <summary>
    /// A product of the update server's list, which is XML-serialized as Product[].
    /// </summary>
    [Serializable]
    public class Product : ProductBase
    {
        private string m_pkgName;

        public string PackageName
        {
            get { return m_pkgName; }
            set { m_pkgName = value; }
        }

        private long m_pkgSize;

        public long PackageSize
        {
            get { return m_pkgSize; }
            set { m_pkgSize = value; }
        }

        public string PackageSizeString
        {
            get { return FileUtility.CountSize(m_pkgSize); }
        }
    }
}
