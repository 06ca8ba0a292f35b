/*
 * Checks the TMA tab of the main window against the TMA device on the shared bus. The click helper
 * presses a button, waits up to a 30000 limit for tabJobs to be enabled again, and returns
 * txtTmaReadout. The test reads subunit 1 and clears its alarms, then changes gain and mode on
 * subunit 2. It finally reads subunit 1 again to show that its gain was left alone.
 */
using System.Linq;
using System.Windows.Forms;
using Swap_Configuration.AISG;
using Xunit;

namespace Swap_Configuration.Tests
{
    [Collection("Bus")]
    public class TmaTests
    {
        private static string click(frmMain form, string button)
        {
            PlanTests.find<Button>(form, button).PerformClick();
            TabControl tabs = PlanTests.find<TabControl>(form, "tabJobs");
            Assert.True(FormTests.WaitFor(() => tabs.Enabled, 30000));
            return PlanTests.find<TextBox>(form, "txtTmaReadout").Text;
        }

        [Fact]
        public void TmaGainModeAndAlarms()
        {
            // A bus reset runs only when DeviceTable holds no TMADevice yet, so cboTma has a
            // device to show.
            if (!DeviceTable.Devices.OfType<TMADevice>().Any())
                AISGComm.aisg20Reset_task();
            using (frmMain form = new frmMain())
            {
                form.Show();
                PlanTests.find<TabControl>(form, "tabJobs").SelectedTab = PlanTests.find<TabPage>(form, "tabTma");
                Assert.Equal("CD00009012T1", ((TMADevice)PlanTests.find<ComboBox>(form, "cboTma").SelectedItem).UniqueID);
                TMADevice tma = (TMADevice)PlanTests.find<ComboBox>(form, "cboTma").SelectedItem;
                ComboBox subunits = PlanTests.find<ComboBox>(form, "cboTmaSubunit");
                Assert.Equal(new object[] { "1", "2" }, subunits.Items.Cast<object>());

                subunits.SelectedItem = "1";
                string before = click(form, "btnTmaRead");
                // Matching the newline pins the whole alarm list, so an extra alarm after 31 would
                // fail. After clearing, the list must be empty.
                Assert.Contains("alarms = 26, 31" + System.Environment.NewLine, before);
                Assert.Contains("MaxGain = 24", before);
                int gainOfFirst = tma.Subunits[0].GainFigure;
                string cleared = click(form, "btnTmaClearAlarms");
                Assert.Contains("Result: Pass", cleared);
                Assert.Contains("alarms = " + System.Environment.NewLine, cleared);

                subunits.SelectedItem = "2";
                NumericUpDown gain = PlanTests.find<NumericUpDown>(form, "numTmaGain");
                gain.Text = "7";
                Assert.Contains("GainFigure = 7", click(form, "btnTmaSetGain"));
                // Gain is entered as text: "x" must give the 0 to 255 message, and 30 must be
                // refused by the device while the read-out still shows the earlier 7.
                gain.Text = "x";
                Assert.StartsWith("Gain must be a number from 0 to 255", click(form, "btnTmaSetGain"));
                gain.Text = "30";
                string outside = click(form, "btnTmaSetGain");
                Assert.Contains("Result: Fail", outside);
                Assert.Contains("set gain 30: Error code returned from Device", outside);
                Assert.Contains("GainFigure = 7", outside);

                PlanTests.find<ComboBox>(form, "cboTmaMode").SelectedItem = TMADevice.TMASubunit.enumMode.enumBypass;
                Assert.Contains("Mode = enumBypass", click(form, "btnTmaSetMode"));
                PlanTests.find<ComboBox>(form, "cboTmaMode").SelectedItem = TMADevice.TMASubunit.enumMode.enumAmplifier;
                Assert.Contains("Mode = enumAmplifier", click(form, "btnTmaSetMode"));

                subunits.SelectedItem = "1";
                // gainOfFirst was taken before subunit 2 was changed, so an equal value shows that
                // the changes reached only subunit 2.
                Assert.Contains("GainFigure = " + gainOfFirst, click(form, "btnTmaRead"));
                form.Close();
            }
        }
    }
}
