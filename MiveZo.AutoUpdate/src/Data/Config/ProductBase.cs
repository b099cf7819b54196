/*
 * Id, name and version shared by the server's products and the saved configs. ConfigManager names
 * each config's file or registry subkey after the Id.
 */
using System;

namespace MiveZo.Data.Config
{
    [Serializable]
    public class ProductBase
    {
        private string m_id;

        public string Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        private string m_productName;

        public string ProductName
        {
            get { return m_productName; }
            set { m_productName = value; }
        }

        private string m_version;

        public string Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        /// <summary>
        /// Copies only Id and Version, so ProductName keeps whatever value it had.
        /// </summary>
        public void Init(Product product)
        {
            m_id = product.Id;
            m_version = product.Version;
        }
    }
}
