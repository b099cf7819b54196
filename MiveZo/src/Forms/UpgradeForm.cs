/*
 * Shows the downloaded but not yet installed updates and installs them on request, reusing
 * InstallForm's layout. The list is rebuilt each time the window becomes visible, so a form that
 * is hidden and shown again reflects the manager's current UnInstallProductList.
 */
using System;
using System.Windows.Forms;
using MiveZo.DataManager;

namespace MiveZo
{
    /// <summary>
    /// Opened from the tray after a download-only run: installs the downloaded updates.
    /// </summary>
    internal class UpgradeForm : Form
    {
        private AutoUpdateManager m_updateManager;
        private ListView m_productList;

        public UpgradeForm(AutoUpdateManager updateManager)
        {
            m_updateManager = updateManager;
            m_productList = InstallForm.InitForm(this, "These updates are downloaded and ready to install.");
            InstallForm.AddButton(this, "Install", 252, delegate
            {
                // The form closes as soon as InstallFromFile returns.
                m_updateManager.InstallFromFile();
                this.Close();
            });
            this.CancelButton = InstallForm.AddButton(this, "Close", 333, delegate { this.Close(); });
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (this.Visible)
            {
                m_productList.Items.Clear();
                m_productList.Items.AddRange(InstallForm.ListItems(m_updateManager.CheckResult.UnInstallProductList));
            }
            base.OnVisibleChanged(e);
        }
    }
}
