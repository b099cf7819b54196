/*
 * Builds the dialog in which the user decides what to do with the updates a check found. Its
 * static layout helpers are also used by UpgradeForm. The constructor fills the list from the
 * manager's UpdateProducts and wires three buttons: Install and Download record the choice and
 * close with OK, while Cancel closes with Cancel. OperationType means something only after an OK
 * result; on Cancel it keeps its default value, Install.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MiveZo.Data;
using MiveZo.DataManager;

namespace MiveZo
{
    /// <summary>
    /// Lists the updates found and asks whether to install them now or only download them.
    /// </summary>
    internal class InstallForm : Form
    {
        internal enum Operation
        {
            Install,
            Download
        }

        private Operation m_operationType;

        public InstallForm(AutoUpdateManager updateManager)
        {
            InitForm(this, string.Format("Version {0} is available. Install it now, or download it to install later.", updateManager.NewVersion))
                .Items.AddRange(ListItems(updateManager.CheckResult.UpdateProducts));
            // The buttons sit at x 171, 252 and 333, each 75 wide with 6-pixel gaps, so the last
            // one ends at 408, the list's right edge.
            AddButton(this, "Install", 171, delegate { Choose(Operation.Install); });
            AddButton(this, "Download", 252, delegate { Choose(Operation.Download); });
            // As CancelButton, this button is also clicked when Esc is pressed.
            this.CancelButton = AddButton(this, "Cancel", 333, delegate { this.DialogResult = DialogResult.Cancel; });
        }

        public Operation OperationType
        {
            get { return m_operationType; }
        }

        private void Choose(Operation operationType)
        {
            m_operationType = operationType;
            // Setting DialogResult closes a dialog shown with ShowDialog, which then returns this
            // value.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Lays out a dialog with a message above a list of products, and returns the list.
        /// </summary>
        internal static ListView InitForm(Form form, string msg)
        {
            // The label and the list span 396 pixels from x 12, leaving 12-pixel margins in the
            // 420-wide client area. Below y 174 there is room for AddButton's row at y 184.
            form.Text = SystemMsg.AppTitle;
            form.ClientSize = new Size(420, 220);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = form.MinimizeBox = false;
            Label label = new Label();
            label.Text = msg;
            label.SetBounds(12, 9, 396, 32);
            ListView list = new ListView();
            list.View = View.Details;
            list.SetBounds(12, 44, 396, 130);
            list.Columns.Add("Product", 200);
            list.Columns.Add("Version", 100);
            list.Columns.Add("Size", 90);
            form.Controls.Add(label);
            form.Controls.Add(list);
            return list;
        }

        /// <summary>
        /// Each product gives one row whose cells follow InitForm's column order: name, version,
        /// then the readable size.
        /// </summary>
        internal static ListViewItem[] ListItems(List<Product> products)
        {
            return products.ConvertAll(product => new ListViewItem(
                new string[] { product.ProductName, product.Version, product.PackageSizeString })).ToArray();
        }

        internal static Button AddButton(Form form, string text, int left, System.EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(left, 184, 75, 25);
            button.Click += click;
            form.Controls.Add(button);
            return button;
        }
    }
}
