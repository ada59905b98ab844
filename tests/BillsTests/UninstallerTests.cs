/*
 * Drives BillManagerUninstaller through its question box: a Windows Forms timer polls the open
 * forms for a button with the wanted text and clicks it while Uninstall waits, and the test checks
 * that No keeps the BillsManager folder under Personal and Yes removes it.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BillManagerUninstallAction;
using Xunit;

namespace BillsTests
{
    public class UninstallerTests
    {
        // Answers the question box by clicking the button with the given text.
        private static void UninstallAnswering(string answer)
        {
            // The 200 ms poll repeats until a button with that text exists.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, args) =>
            {
                var button = Application.OpenForms.Cast<Form>()
                    .SelectMany(form => form.Controls.OfType<Button>())
                    .FirstOrDefault(b => b.Text == answer);
                if (button != null)
                {
                    // Stopping before the click keeps a later tick from clicking again.
                    timer.Stop();
                    button.PerformClick();
                }
            };
            timer.Start();
            using (var uninstaller = new BillManagerUninstaller())
            {
                uninstaller.Uninstall(new Hashtable());
            }
            timer.Dispose();
        }

        [Fact]
        public void Uninstall_DeletesUserDataOnYes_KeepsItOnNo()
        {
            // The user data is created here, so the test does not rely on an earlier install.
            var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BillsManager");
            Directory.CreateDirectory(Path.Combine(data, "archives"));
            File.WriteAllText(Path.Combine(data, "archives", "bills.xml"), "<Bills />");

            UninstallAnswering("No");
            Assert.True(Directory.Exists(data));

            UninstallAnswering("Yes");
            // Yes must delete the whole folder, subfolders and files included.
            Assert.False(Directory.Exists(data));
        }
    }
}
