/*
 * Carries one operation's progress to a handler: the item it concerns, the amount done and the
 * total, and whether it failed and with what message. ProductUpdate.Download creates one per
 * download, raises Process as bytes arrive and passes that same instance to every report, so a
 * handler that keeps it sees later changes.
 */
namespace MiveZo.Data
{
    /// <summary>
    /// The progress of a request, passed to a ProcessHandler.
    /// </summary>
    public class InvokeResult
    {
        private object m_userData;
        private long m_process;
        private long m_totalProcess;
        private bool m_failed;
        private string m_message;

        public InvokeResult(object userData, long totalProcess)
            : this(userData, 0, totalProcess)
        {
        }

        public InvokeResult(object userData, long process, long totalProcess)
        {
            m_userData = userData;
            m_process = process;
            m_totalProcess = totalProcess;
        }

        public object UserData
        {
            get { return m_userData; }
            set { m_userData = value; }
        }

        public long Process
        {
            get { return m_process; }
            set { m_process = value; }
        }

        public long TotalProcess
        {
            get { return m_totalProcess; }
            set { m_totalProcess = value; }
        }

        public bool Failed
        {
            get { return m_failed; }
            set { m_failed = value; }
        }

        public string Message
        {
            get { return m_message; }
            set { m_message = value; }
        }

        /// <summary>
        /// True once Process has reached TotalProcess.
        /// </summary>
        public bool IsCompleted
        {
            // Uses >= so overshooting the total still counts as completed, and a total of 0 is
            // completed from the start.
            get { return m_process >= m_totalProcess; }
        }
    }
}
