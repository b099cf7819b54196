/*
 * Holds a product's install config: the id, name and version from ProductBase.
 */
using System;

namespace MiveZo.Data.Config
{
    [Serializable]
    public class InstallProductConfig : ProductBase
    {
    }
}
