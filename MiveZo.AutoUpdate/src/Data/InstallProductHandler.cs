/*
 * Two delegate types, each receiving a Product to act on.
 */
namespace MiveZo.Data
{
    public delegate void InstallProductHandler(Product product);
    public delegate void CustomInstallProductHandler(Product product);
}
