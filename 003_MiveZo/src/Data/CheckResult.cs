using MiveZo.Data.Config;
using MiveZo.Util;

namespace MiveZo.Data
{
    /// <summary>
    /// Callback that receives the outcome of an update check.
    /// </summary>
    public delegate void CheckHandler(CheckResult checkResult);
}
