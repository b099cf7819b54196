/*
 * Callback delegates for progress results and parameterless actions, plus enums naming the stages
 * of a check, download and install run and the operation kinds.
 */
using System.Windows.Forms;
using MiveZo.Data.Config;
using MiveZo.Util;

namespace MiveZo.Data
{
    public delegate void ProcessHandler(InvokeResult result);

    public delegate void AnonymousHandler();



    public enum ExecutingState
    {
        NotStarted,
        CheckUpdate,
        CheckUpdateCompleted,
        CheckUpdateFailed,
        Download,
        DownloadCompleted,
        Install,
        InstallCompleted
    }

    public enum OperationType
    {
        GetUpdateList,
        Download

    }
}
