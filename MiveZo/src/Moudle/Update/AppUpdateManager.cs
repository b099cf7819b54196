/*
 * Drives an application update from the check through download and install, wrapping an
 * AutoUpdateManager with a progress window, an upgrade dialog and a tray icon. The constructor
 * subscribes to the manager's events and builds the forms. Start then checks either silently in
 * background mode or behind a marquee progress window that becomes the message loop. When an
 * update exists, Install asks the user what to do, and Download starts the transfer with automatic
 * install on or off. Manager events that may arrive off the window thread are marshalled onto the
 * progress form with Invoke, and the process ends through Environment.Exit once installing
 * finishes or nothing is left to do.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using MiveZo.DataManager;
using MiveZo.Data.Config;
using MiveZo.Data;
using System.IO;
using System.Threading;
using MiveZo.Util;
namespace MiveZo.Moudle.Update
{
    /// <summary>
    /// Holds the manager, the forms and the tray icon for one update session; the forms and icon
    /// are created once and reused for every step.
    /// </summary>
    internal class AppUpdateManager
    {
        /// <summary>
        /// Milliseconds, used both as the balloon tip timeout and as the pause before the tray icon
        /// is hidden after installing.
        /// </summary>
        private const int SHOW_TIMES = 5000;
        /// <summary>
        /// 10 * 60 * 1000 = 600000 ms, so the reminder timer fires every ten minutes.
        /// </summary>
        private const int TIPS_INTERVAL = 10 * 60 * 1000;
        /// <summary>
        /// Cached delegate passed to Invoke so progress reports reach DownloadProcessChanged on the
        /// progress form's thread.
        /// </summary>
        private ProcessHandler m_showNotifyprocessHandler;
        private AutoUpdateManager m_updateManager;
        private ProcessForm m_processForm;
        private UpgradeForm m_upgradeForm;
        private NotifyIcon m_notifyIcon;
        /// <summary>
        /// Set once progress reports completion; ShowStatusForm uses it to choose between the
        /// upgrade dialog and the progress window.
        /// </summary>
        private bool m_downloadCompleted;
        private System.Timers.Timer m_timer;
        /// <summary>
        /// True means the check runs without a window, and the process exits when no update is
        /// found.
        /// </summary>
        private bool m_background;

        internal AppUpdateManager(bool background)
        {
            this.m_background = background;
            this.m_updateManager = new AutoUpdateManager(SystemConfig.Current.ProductId);
            // Every manager event is routed to a handler here before Start runs, so no report is
            // lost.
            this.m_updateManager.CheckExceptioned += new ExceptionHandler(this.CheckUpdateFailed);
            this.m_updateManager.CheckUpdateCompleted += new CheckHandler(this.CheckUpdateCompleted);
            this.m_updateManager.DownloadExceptioned += new ExceptionHandler(this.m_updateManager_DownloadExceptioned);
            this.m_updateManager.DownloadProcessChanged += new ProcessHandler(this.m_updateManager_DownloadProcessChanged);
            this.m_updateManager.InstallProductCompleted += new InstallProductHandler(this.m_updateManager_InstallProductCompleted);
            this.m_updateManager.StartInstallProduct += new InstallProductHandler(this.m_updateManager_StartInstall);
            this.m_updateManager.CustomInstallProduct += new CustomInstallProductHandler(this.m_updateManager_CustomInstallProduct);


            this.m_showNotifyprocessHandler = new ProcessHandler(this.DownloadProcessChanged);

            this.m_processForm = new ProcessForm();
            // The tray icon belongs to the progress form and stays hidden until a download is
            // minimized, finishes or an install starts.
            this.m_notifyIcon = this.m_processForm.NotifyIcon;
            this.m_notifyIcon.Visible = false;
            this.m_processForm.TopMost = true;
            this.m_processForm.SizeChanged += new EventHandler(m_processForm_SizeChanged);
            this.m_processForm.FormClosed += new FormClosedEventHandler(m_processForm_FormClosed);   
            this.m_processForm.StartPosition = FormStartPosition.CenterScreen;

            // Owning the upgrade dialog by the progress form keeps it above that window.
            this.m_upgradeForm = new UpgradeForm(this.m_updateManager);
            this.m_upgradeForm.StartPosition = FormStartPosition.CenterScreen;
            this.m_upgradeForm.TopMost = true;
            this.m_upgradeForm.Owner = this.m_processForm;
            this.m_notifyIcon.MouseClick += new MouseEventHandler(this.m_notifyIcon_MouseClick);

            
        }


      

        /// <summary>
        /// Finds a running copy of the application started from this updater's folder, offers to
        /// end it, then launches the downloaded package and closes the updater.
        /// </summary>
        void m_updateManager_CustomInstallProduct(Product product)
        {
            Process[] processes = Process.GetProcessesByName(SystemConfig.Current.AppName);
            Process process = null;
            
            foreach (Process p in processes)
            {

                string startPath = Path.GetDirectoryName(p.MainModule.FileName);
                // Only the first startPath.Length characters are compared, ignoring case: a copy
                // in C:\App matches an updater started from C:\App or from C:\App\Updater.
                if (string.Compare(startPath, 0, Application.StartupPath, 0, startPath.Length, true) == 0)
                {
                    process = p;
                    break;
                }
            }

            // With no running copy found, the install goes ahead without asking.
            bool isInstall = true;
            if (process != null)
            {
                isInstall = MsgBoxForm.Show(SystemMsg.AppTitle, string.Format("{0} is running. Do you want to terminate it?", SystemConfig.Current.ProductName)) == DialogResult.OK;
                if (isInstall)
                {
                    process.Kill();
                    // Waiting for the exit lets the package replace files the old process held.
                    process.WaitForExit();
                }
            }

            if (isInstall)
            {
                // The package path must resolve inside the cache directory, otherwise
                // GetCacheFilePath throws before anything starts.
                string appPath = GetCacheFilePath(product.PackageName);
                Process p = Process.Start(appPath);
                if (p != null)
                {
                    // Waits until the launched package is ready for input before the updater
                    // quits.
                    p.WaitForInputIdle();
                }

                // Run on the window thread: exiting from a worker thread can hang in the tray icon.
                this.m_processForm.Invoke(new ThreadStart(Application.Exit));

                return;
            }

            // When the user keeps the application running, the updater stays in the tray: the
            // reminder timer starts and the balloon points to the tray icon.
            this.InitUpdaterListener();
            this.m_notifyIcon.Visible = true;
            this.m_notifyIcon.ShowBalloonTip(SHOW_TIMES, SystemMsg.AppTitle, string.Format("{0} is running, click tray icon to view the detail.", SystemMsg.AppTitle), ToolTipIcon.Info);
          
        }

        /// <summary>
        /// Resolves fileName against the cache directory, or the current directory when the setting
        /// is empty, and rejects results outside it. With cache C:\Cache, "x.exe" gives
        /// C:\Cache\x.exe, while "..\x.exe" gives C:\x.exe and throws.
        /// </summary>
        private static string GetCacheFilePath(string fileName)
        {
            string cacheDirectory = SystemConfig.Current.CacheDirectory;
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(cacheDirectory) ? "." : cacheDirectory);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            // The trailing separator stops a sibling such as C:\Cache2\a from passing as inside
            // C:\Cache.
            string basePrefix = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(string.Format("The package name '{0}' is not a file in the cache directory.", fileName));
            }
            return fullPath;
        }

        /// <summary>
        /// Closing the progress window aborts any running check or download, then pumps pending
        /// messages.
        /// </summary>
        void m_processForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.m_updateManager.Abort();
            Application.DoEvents();
        }

        /// <summary>
        /// Only during a download does minimizing send the window to the tray; the balloon is
        /// skipped once installing, because StartInstall shows its own.
        /// </summary>
        private void m_processForm_SizeChanged(object sender, EventArgs e)
        {
            if (this.m_processForm.OperationType == ProcessForm.Operation.Download)
            {
                if (this.m_processForm.WindowState == FormWindowState.Minimized)
                {

                    this.m_notifyIcon.Visible = true;
                    this.m_processForm.Hide();
                    if (this.m_updateManager.CurrentState != ExecutingState.Install)
                    {
                        this.m_notifyIcon.ShowBalloonTip(SHOW_TIMES, SystemMsg.AppTitle, string.Format("{0} is running, click tray icon to view the detail.", SystemMsg.AppTitle), ToolTipIcon.Info);
                    }
                }
                else
                {
                    this.m_notifyIcon.Visible = false;
                } 
            }
        }
        /// <summary>
        /// Entry point; the constructor must have run so the event handlers are in place.
        /// </summary>
        internal void Start()
        {
            this.CheckUpdate();
        }

        private void CheckUpdate()
        {
            if(this.m_background)
            {
                // Detaching the completion handler keeps the background path from also running the
                // interactive result handling; removing a new delegate works because delegates
                // compare by target and method.
                m_updateManager.CheckUpdateCompleted -= new CheckHandler(this.CheckUpdateCompleted);
                // The result is read right after this call through HasUpdate.
                this.m_updateManager.CheckUpdate(false);
                if (this.m_updateManager.HasUpdate())
                {
                    this.Install();
                }
                else
                {
                    // With nothing to install, any leftover package is deleted and the process
                    // exits with code 0 even if the delete fails.
                    try
                    {
                        string pkgPath = GetCacheFilePath(this.m_updateManager.PkgName);
                        File.Delete(pkgPath);
                    }
                    catch
                    { 
                    
                    }
                    finally
                    {
                        Application.DoEvents();
                        Environment.Exit(0);
                    }
                   
                }
            }
            else
            {
                // The interactive path hands the result to CheckUpdateCompleted or
                // CheckUpdateFailed, which marshal onto the progress form.
                this.m_updateManager.CheckUpdate(true);
                m_processForm.Style = ProgressBarStyle.Marquee;
                // The progress form becomes the message loop for the whole interactive session.
                Application.Run(m_processForm);
            }


        }

        /// <summary>
        /// Shows InstallForm modally; OK continues with the chosen operation, and any other result
        /// ends the process with code 0.
        /// </summary>
        private void Install()
        {
            using( InstallForm form = new InstallForm(this.m_updateManager))
            {
                form.Owner = m_processForm;
                form.TopMost = true;
                form.StartPosition = FormStartPosition.CenterScreen;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    this.Download(form.OperationType);
                }
                else
                {
                    Environment.Exit(0);
                }
            }
            
        }
        /// <summary>
        /// Download chooses a manual install with reminders, while Install installs automatically;
        /// any other operation leaves AutoInstall unchanged.
        /// </summary>
        private void Download(InstallForm.Operation operationType)
        {
            this.m_downloadCompleted = false;
          
            if (operationType == InstallForm.Operation.Download)
            {
                this.InitUpdaterListener();
                m_updateManager.AutoInstall = false;
            }
            else if (operationType == InstallForm.Operation.Install)
            {
                m_updateManager.AutoInstall = true;
            }
            m_processForm.Style = ProgressBarStyle.Continuous;
            // Requests every product the last check listed as updatable.
            m_updateManager.Download(m_updateManager.CheckResult.UpdateProducts.ToArray(), false, true);
            // The background path has no message loop yet, so Application.Run starts one; the
            // interactive path is already inside the loop from CheckUpdate, so showing the window
            // is enough.
            if (this.m_background)
            {
                Application.Run(m_processForm);
            }
            else
            {
                this.m_processForm.Show();
            }
            
        }

        /// <summary>
        /// Creates the reminder timer only once; later calls do nothing until
        /// InstallProductCompleted disposes it and clears the field.
        /// </summary>
        private void InitUpdaterListener()
        {
            if (this.m_timer == null)
            {
                m_timer = new System.Timers.Timer(TIPS_INTERVAL);
                m_timer.AutoReset = true;
                m_timer.Elapsed += new System.Timers.ElapsedEventHandler(m_timer_Elapsed);

                m_timer.Start();
            }
        }

        /// <summary>
        /// Elapsed runs on a pool thread, so the status window is shown through Invoke, and only
        /// while the manager is in the install state.
        /// </summary>
        void m_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (this.m_updateManager.CurrentState == ExecutingState.Install)
            {
                this.m_processForm.Invoke(new ThreadStart(
                    () =>
                    {
                        this.ShowStatusForm();
                    }
                    ));
                
            }
        }

        /// <summary>
        /// Invoke needs a window handle, so a failure before the form's handle exists is dropped;
        /// the disposed check covers a window already closed.
        /// </summary>
        void CheckUpdateFailed(Exception ex)
        {
            if (this.m_processForm.IsHandleCreated)
            {
                this.m_processForm.Invoke(new ThreadStart(
                () =>
                {

                    if (!this.m_processForm.IsDisposed)
                    {
                        this.m_processForm.ButtonText = "OK";
                        this.m_processForm.Msg = "The update server could not be connected, please check your network connection, try again later.";
                        
                        this.m_processForm.ProcessBarVisible = false;
                    }
                }
                ));
            }

        }
        /// <summary>
        /// Runs on the window thread. With an update, the window is marked as downloading so
        /// minimizing sends it to the tray, hidden, and Install asks the user.
        /// </summary>
        void CheckUpdateCompleted(CheckResult checkResult)
        {
            this.m_processForm.Invoke(new ThreadStart(
                delegate()
                {
                    if (this.m_updateManager.HasUpdate())
                    {
                        this.m_processForm.OperationType = ProcessForm.Operation.Download;
                        m_processForm.Hide();
                        this.Install();
                    }
                    else
                    {
                        // Without an update, a leftover package is deleted when a name is known,
                        // with errors ignored, and the window shows the current version.
                        if (!string.IsNullOrEmpty(this.m_updateManager.PkgName))
                        {
                            try
                            {
                                string pkgPath = GetCacheFilePath(this.m_updateManager.PkgName);
                                File.Delete(pkgPath);
                            }
                            catch
                            { 

                            }
                        }
                        this.m_processForm.ButtonText = "OK";
                        this.m_processForm.ProcessBarVisible = false;
                        this.m_processForm.Msg = string.Format("The version ({0}) of {1} is the current version.",SystemConfig.Current.Version,SystemConfig.Current.ProductName);
                        
                    }

                }
                ));
        }
        void m_updateManager_DownloadExceptioned(Exception ex)
        {
            MsgUtility.ShowError(ex);

        }
        /// <summary>
        /// Progress after an abort is dropped so nothing is invoked on a closing window.
        /// </summary>
        void m_updateManager_DownloadProcessChanged(InvokeResult result)
        {
            if (!this.m_updateManager.IsAbort)
            {
                this.m_processForm.Invoke(this.m_showNotifyprocessHandler, result);
            }

        }
        /// <summary>
        /// Runs on the window thread. The totals are cast to int, so 2048 total and 512 done set
        /// the bar to a quarter.
        /// </summary>
        void DownloadProcessChanged(InvokeResult result)
        {
            this.m_processForm.Maximum = (int)result.TotalProcess;
            this.m_processForm.Value = (int)result.Process;
            this.m_processForm.Msg = result.Message;
            // On completion the window hides; with a manual install, the tray balloon lets the
            // user click through to the upgrade dialog.
            if (result.IsCompleted)
            {
                this.m_processForm.Hide();
                this.m_downloadCompleted = true;
                if (!this.m_updateManager.AutoInstall)
                {
                    this.m_notifyIcon.Visible = true;
                    this.m_notifyIcon.ShowBalloonTip(SHOW_TIMES, SystemMsg.AppTitle, result.Message, ToolTipIcon.Info);
                }
            }
            else if (result.Failed)
            {
                this.m_processForm.ButtonText = "OK";
                this.m_processForm.OperationType = ProcessForm.Operation.Stop;
                this.m_processForm.Msg = result.Message;
                this.m_processForm.ProcessBarVisible = false;
            }
        }

        /// <summary>
        /// May be raised off the window thread, hence Invoke for the tray balloon.
        /// </summary>
        void m_updateManager_StartInstall(Product product)
        {
            this.m_processForm.Invoke(
                new ThreadStart(
                    delegate()
                    {
                        m_notifyIcon.Visible = true;
                        m_notifyIcon.ShowBalloonTip(SHOW_TIMES, SystemMsg.AppTitle, string.Format("Installing {0}...", product.PackageName), ToolTipIcon.Info);
                    }
                    ));
        }

        /// <summary>
        /// Stops the reminders, shows a completion balloon, waits SHOW_TIMES so it stays visible,
        /// hides the icon and exits with the current exit code.
        /// </summary>
        void m_updateManager_InstallProductCompleted(Product product)
        {
            if (this.m_timer != null)
            {
                this.m_timer.Stop();
                this.m_timer.Dispose();
                this.m_timer = null;
            }


            // Off the window thread, the pause can block the calling thread directly.
            if (this.m_processForm.InvokeRequired)
            {
                this.m_processForm.Invoke(
                      new ThreadStart(
                          delegate()
                          {

                              this.m_notifyIcon.ShowBalloonTip(SHOW_TIMES, SystemMsg.AppTitle, string.Format("Finished installing {0}.", product.PackageName), ToolTipIcon.Info);
                          }
                          ));

                Thread.Sleep(SHOW_TIMES);

                this.m_processForm.Invoke(
                   new ThreadStart(
                       delegate()
                       {
                           this.m_notifyIcon.Visible = false;
                       }
                   ));
                Application.DoEvents();


                Environment.Exit(Environment.ExitCode);
                
            }
            else
            {
                // On the window thread, the sequence moves to a pool thread so the pause does not
                // freeze the message loop the balloon needs.
                ThreadPool.QueueUserWorkItem(
                    delegate(object state)
                    {
                        m_processForm.Invoke(
                            new ThreadStart(
                                delegate()
                                {
                                    this.m_notifyIcon.ShowBalloonTip(SHOW_TIMES, SystemMsg.AppTitle, string.Format("Finished installing {0}.", product.PackageName), ToolTipIcon.Info);
                                }
                                ));

                        Thread.Sleep(SHOW_TIMES);

                        m_processForm.Invoke(
                           new ThreadStart(
                               delegate()
                               {
                                   m_notifyIcon.Visible = false;
                               }
                           ));

                        Application.DoEvents();


                        Environment.Exit(Environment.ExitCode);
                    }
                    );
            }
        }

        /// <summary>
        /// Only a left click opens the status; other buttons are ignored.
        /// </summary>
        private void m_notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.ShowStatusForm();
            }
        }


        /// <summary>
        /// After the download, this shows the upgrade dialog modally or brings it forward if
        /// already open; before that, it restores the progress window.
        /// </summary>
        private void ShowStatusForm()
        {
            if (this.m_downloadCompleted)
            {
                if (!this.m_upgradeForm.Visible)
                {
                    this.m_upgradeForm.ShowDialog();
                }
                else
                {
                    this.m_upgradeForm.Activate();
                }
            }
            else
            {
                m_processForm.Show();
                m_processForm.WindowState = FormWindowState.Normal;
            }

            
        }
       
       

      

    }
}
