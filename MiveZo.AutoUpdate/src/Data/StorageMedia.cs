/*
 * Where configuration is kept: registry, file or database.
 */
namespace MiveZo.Data
{
    /// <summary>
    /// 配置文件存储方式
    /// </summary>
    public enum StorageMedia
    {
        Registry,
        File,
        DataBase
    }
}
