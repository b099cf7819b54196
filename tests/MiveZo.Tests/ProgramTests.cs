/*
 * Runs the program end to end in two ways: the built MiveZo.exe is started under mono with
 * /background against the fixture's server, and InstallForm is shown with a button clicked in
 * code. Both depend on the fixture having set SystemConfig.Current first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MiveZo.Data.Config;
using MiveZo.DataManager;
using MiveZo.Moudle.Update;
using MiveZo.Util;
using Xunit;

namespace MiveZo.Tests
{
    public class ProgramTests : IDisposable
    {
        private readonly UpdateServerFixture m_server = new UpdateServerFixture();

        public void Dispose()
        {
            m_server.Dispose();
        }

        [Fact]
        public void BackgroundRunWithNoUpdateExitsAndDeletesLeftoverPackage()
        {
            SystemConfig config = SystemConfig.Current;
            // The test expects this version to leave no update to install from the sample server.
            config.Version = "1.1.0.0";
            string app = Directory.CreateDirectory(Path.Combine(m_server.Root, "app")).FullName;
            // The launched program runs from its own folder, so both assemblies and a saved
            // SystemConfig.xml are placed there.
            foreach (Type type in new[] { typeof(AppUpdateManager), typeof(AutoUpdateManager) })
            {
                File.Copy(type.Assembly.Location, Path.Combine(app, Path.GetFileName(type.Assembly.Location)));
            }
            XmlUtility.SaveToXml(config, Path.Combine(app, "SystemConfig.xml"));
            string leftover = Path.Combine(Directory.CreateDirectory(config.CacheDirectory).FullName, "SampleSetup.exe");
            File.WriteAllText(leftover, "old package");

            // The exit code and the removed cache file are checked only after the process ends
            // within 60 seconds.
            Process process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(app, "MiveZo.exe") + "\" /background") { UseShellExecute = false });
            Assert.True(process.WaitForExit(60000));

            Assert.Equal(0, process.ExitCode);
            Assert.False(File.Exists(leftover));
        }

        [Theory]
        [InlineData("Install")]
        [InlineData("Download")]
        public void InstallFormReturnsTheChosenOperation(string button)
        {
            AutoUpdateManager manager = new AutoUpdateManager(SystemConfig.Current.ProductId);
            // The form is built from a manager that has already checked for updates.
            manager.CheckUpdate(false);
            using (InstallForm form = new InstallForm(manager))
            {
                // Clicking in Shown lets ShowDialog return without a user; the button text must
                // equal the OperationType name asserted below.
                form.Shown += (sender, e) => form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();

                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal(button, form.OperationType.ToString());
            }
        }
    }
}
