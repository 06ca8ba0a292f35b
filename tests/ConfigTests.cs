/*
 * Drives the configuration tab of frmMain through controls found by name. One test writes an
 * antenna model and a bus map, which must fail until factory mode is unlocked, and then reads them
 * back. The other runs a firmware download and then sends a tilt command. The click helper presses
 * a button and waits up to 60 s for tabJobs to be enabled again. It takes that as the end of the
 * job and returns the text of lblConfigResult. Forms are opened and devices chosen with the
 * PlanTests helpers, and the waiting uses FormTests.WaitFor.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Swap_Configuration.Tests
{
    [Collection("Bus")]
    public class ConfigTests
    {
        /// <summary>
        /// If tabJobs is not enabled again within 60 s, the assert fails before the result label is
        /// read.
        /// </summary>
        private static string click(frmMain form, string button)
        {
            PlanTests.find<Button>(form, button).PerformClick();
            TabControl tabs = PlanTests.find<TabControl>(form, "tabJobs");
            Assert.True(FormTests.WaitFor(() => tabs.Enabled, 60000));
            return PlanTests.find<Label>(form, "lblConfigResult").Text;
        }

        [Fact]
        public void AntennaConfigurationNeedsFactoryModeAndReadsBack()
        {
            using (frmMain form = PlanTests.openWithPlan())
            {
                PlanTests.select(form, "AB00001234X1");
                // Factory mode is locked first, so the write without unlocking has a known
                // starting state.
                Assert.Contains("Result: Pass", PlanTests.run(form, "SharedScript.LockFactoryMode", "", ""));
                PlanTests.find<TabControl>(form, "tabJobs").SelectedTab = PlanTests.find<TabPage>(form, "tabConfig");
                TextBox model = PlanTests.find<TextBox>(form, "txtAntModel");
                DataGridView busMap = PlanTests.find<DataGridView>(form, "gridBusMap");

                // The first pass writes while still locked and must fail with "Unsupported
                // procedure". The test also expects the model box no longer to hold the typed text
                // afterwards. The second pass unlocks and must pass.
                foreach (bool unlock in new[] { false, true })
                {
                    model.Text = "NEW-MODEL-7";
                    // Clearing the grid first means each pass writes exactly these two rows.
                    busMap.Rows.Clear();
                    busMap.Rows.Add("1", "enumSingleRET", "R1");
                    busMap.Rows.Add("2", "enumMultiRET", "Y1Y2");
                    PlanTests.find<CheckBox>(form, "chkUnlock").Checked = unlock;
                    string written = click(form, "btnConfigWrite");
                    if (unlock)
                        Assert.StartsWith("Pass", written);
                    else
                    {
                        Assert.StartsWith("Fail", written);
                        Assert.Contains("Unsupported procedure", written);
                        Assert.NotEqual("NEW-MODEL-7", model.Text);
                    }
                }
                // The inputs are emptied, so the values checked next can only come from the read.
                model.Text = string.Empty;
                busMap.Rows.Clear();
                Assert.StartsWith("Pass", click(form, "btnConfigRead"));
                Assert.Equal("NEW-MODEL-7", model.Text);
                // Each row is joined as "cell|cell|cell". The grid's blank new-row placeholder is
                // left out.
                Assert.Equal(new[] { "1|enumSingleRET|R1", "2|enumMultiRET|Y1Y2" },
                    busMap.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))));
                form.Close();
            }
        }

        [Fact]
        public void FirmwareDownloadCompletesAndDeviceAnswersAgain()
        {
            string firmware = Path.GetTempFileName();
            // 1300 octets whose values count 0..255 and wrap, because the cast to byte makes 256
            // become 0.
            File.WriteAllBytes(firmware, Enumerable.Range(0, 1300).Select(i => (byte)i).ToArray());
            using (frmMain form = PlanTests.openWithPlan())
            {
                PlanTests.select(form, "AB00001234X2");
                PlanTests.find<TabControl>(form, "tabJobs").SelectedTab = PlanTests.find<TabPage>(form, "tabConfig");
                PlanTests.find<TextBox>(form, "txtFirmware").Text = firmware;
                // The exact result text is expected, including its trailing space.
                Assert.Equal("Download: Pass ", click(form, "btnDownload"));
                TextBox output = PlanTests.find<TextBox>(form, "txtOutput");
                // Waits for the download's size line in the log, with the default 10 s limit. If
                // it doesn't appear, the log text is shown as the failure message.
                Assert.True(FormTests.WaitFor(() => output.Text.Contains("totalFilesize: 1024, fwData.Length: 1300")), output.Text);

                PlanTests.find<TabControl>(form, "tabJobs").SelectedTab = PlanTests.find<TabPage>(form, "tabCommand");
                // A getTilt command that passes after the download shows the device is answering
                // again.
                Assert.Contains("Result: Pass", PlanTests.run(form, "SRETScript.getTilt", "1", ""));
                form.Close();
            }
        }
    }
}
