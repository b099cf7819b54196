/*
 * A fixed-size progress dialog with a message, a progress bar and one button, plus a tray icon
 * that the caller gets through NotifyIcon. The properties pass straight through to these controls.
 * OperationType is plain state that the caller sets and reads to keep track of which phase the
 * window shows. The button only closes the window, whatever text it has been given.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MiveZo
{
    /// <summary>
    /// The progress window of a check or download, with the tray icon.
    /// </summary>
    internal class ProcessForm : Form
    {
        internal enum Operation
        {
            CheckUpdate,
            Download,
            Stop
        }

        private Label m_msgLabel = new Label();
        private ProgressBar m_progressBar = new ProgressBar();
        private Button m_button = new Button();
        /// <summary>
        /// Created with the form but not made visible here; the constructor only sets its icon and
        /// tip text.
        /// </summary>
        private NotifyIcon m_notifyIcon = new NotifyIcon();
        private Operation m_operationType;

        public ProcessForm()
        {
            this.Text = SystemMsg.AppTitle;
            this.ClientSize = new Size(420, 110);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.m_msgLabel.SetBounds(12, 9, 396, 34);
            this.m_msgLabel.Text = "Checking for updates...";
            this.m_progressBar.SetBounds(12, 46, 396, 20);
            this.m_button.SetBounds(333, 76, 75, 25);
            this.m_button.Text = "Cancel";
            this.m_button.Click += delegate { this.Close(); };
            this.Controls.AddRange(new Control[] { this.m_msgLabel, this.m_progressBar, this.m_button });
            this.m_notifyIcon.Icon = SystemIcons.Application;
            this.m_notifyIcon.Text = SystemMsg.AppTitle;
            // Worker threads call Invoke, possibly before the window is shown.
            this.CreateHandle();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The tray icon goes with the window, before the program exits.
                m_notifyIcon.Dispose();
            }
            base.Dispose(disposing);
        }

        public NotifyIcon NotifyIcon
        {
            get { return m_notifyIcon; }
        }

        public Operation OperationType
        {
            get { return m_operationType; }
            set { m_operationType = value; }
        }

        /// <summary>
        /// Marquee shows activity without using Value, while Blocks and Continuous show Value
        /// against Maximum.
        /// </summary>
        public ProgressBarStyle Style
        {
            get { return m_progressBar.Style; }
            set { m_progressBar.Style = value; }
        }

        public string ButtonText
        {
            get { return m_button.Text; }
            set { m_button.Text = value; }
        }

        public string Msg
        {
            get { return m_msgLabel.Text; }
            set { m_msgLabel.Text = value; }
        }

        public bool ProcessBarVisible
        {
            get { return m_progressBar.Visible; }
            set { m_progressBar.Visible = value; }
        }

        /// <summary>
        /// Maximum and Value are int while InvokeResult counts in long, so byte counts above
        /// int.MaxValue don't fit without scaling.
        /// </summary>
        public int Maximum
        {
            get { return m_progressBar.Maximum; }
            set { m_progressBar.Maximum = value; }
        }

        /// <summary>
        /// ProgressBar throws ArgumentOutOfRangeException for a value outside Minimum to Maximum,
        /// so Maximum has to be set first.
        /// </summary>
        public int Value
        {
            get { return m_progressBar.Value; }
            set { m_progressBar.Value = value; }
        }
    }
}
