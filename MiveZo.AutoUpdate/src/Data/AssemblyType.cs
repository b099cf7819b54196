/*
 * Names which loaded assembly to read: entry, executing or calling.
 */
using MiveZo.Data.Config;

namespace MiveZo.Data
{
    /// <summary>
    /// 应用程序集类型
    /// </summary>
    public enum AssemblyType
    {
        EntryAssembly, ExecutingAssembly, CallingAssembly
    }
}
