/*
 * Result of an update check, delivered through CheckHandler callbacks as three product lists: new
 * products, updated products and products downloaded but not yet installed.
 */
using MiveZo.Data.Config;
using MiveZo.Util;
using System.Collections.Generic;

namespace MiveZo.Data
{
    public delegate void CheckHandler(CheckResult checkResult);

    public class CheckResult
    {
        /// <summary>
        /// Each list is created with the object and exposed without a setter, so it is never null
        /// and callers fill it in place.
        /// </summary>
        private List<Product> m_newProducts = new List<Product>();

        public List<Product> NewProducts
        {
            get { return m_newProducts; }
        }

        private List<Product> m_updateProducts = new List<Product>();

        public List<Product> UpdateProducts
        {
            get { return m_updateProducts; }
        }

        private List<Product> m_unInstallProducts = new List<Product>();

        /// <summary>
        /// Products whose package is downloaded but not installed yet.
        /// </summary>
        public List<Product> UnInstallProductList
        {
            get { return m_unInstallProducts; }
        }
    }
}
