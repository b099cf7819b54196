namespace MiveZo.Data
{
    /// <summary>
    /// Marks whether a product replaces an existing one or is newly added.
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// 更新
        /// </summary>
        Update,
        /// <summary>
        /// 新增
        /// </summary>
        New

    }
    /// <summary>
    /// Copy places files directly; Install runs an installer.
    /// </summary>
    public enum Installation
    {
        /// <summary>
        /// 复制
        /// </summary>
        Copy,
        /// <summary>
        /// 安装
        /// </summary>
        Install
    }

    /// <summary>
    /// 安装选项
    /// </summary>
    public enum InstallationOptions
    {
        Necessary,
        Hidden,
        Optional
    }
}
