/*
 * Exercises the main window's plan tree and Command tab against the devices of the shared "Bus"
 * collection fixture, plus two checks that call plan and model code directly. The static helpers
 * find controls by name, open the window on the global plan, select a device node, run a script
 * and return its read-out, and run a device procedure on the shared AISG worker pool. The other
 * test classes reuse find, and RunTests also reuses openWithPlan. The plan in
 * Global.TiltTestPlanDoc and the devices' settings carry over from test to test, so several tests
 * put tilt, limits and factory mode back before closing the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Swap_Configuration.AISG;
using Xunit;

namespace Swap_Configuration.Tests
{
    /// <summary>
    /// Being in the "Bus" collection gives this class the shared StandInBus fixture. It also keeps
    /// its tests from running in parallel with the other classes that use the same serial link and
    /// global plan.
    /// </summary>
    [Collection("Bus")]
    public class PlanTests
    {
        /// <summary>
        /// Searches the whole control tree, nested containers included, and casts the first match.
        /// An unknown name throws IndexOutOfRangeException on the empty result, and a control of
        /// another type throws InvalidCastException.
        /// </summary>
        internal static T find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Opens the window on the plan made by an earlier test, or on a new one.
        /// </summary>
        internal static frmMain openWithPlan()
        {
            // Reuses whatever plan the global document already holds, so a test sees the systems
            // and devices an earlier test in the same process left there. Only an empty system
            // list leads to createNewTestPlan.
            if (Global.TiltTestPlanDoc.RETSystemList.Count == 0)
                Global.TiltTestPlanDoc.createNewTestPlan();
            frmMain form = new frmMain();
            form.Show();
            // refreshPlanTree is private, so it is invoked by reflection. The select helper
            // depends on the tree nodes it searches being present afterwards.
            typeof(frmMain).GetMethod("refreshPlanTree", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
            find<TabControl>(form, "tabJobs").SelectedTab = find<TabPage>(form, "tabCommand");
            return form;
        }

        internal static void select(frmMain form, string deviceId)
        {
            TreeView tree = find<TreeView>(form, "tvPlan");
            // Searches only the second level of the tree, because top-level nodes carry RETSystem
            // tags and their children carry DUT tags. Single throws when no child or more than one
            // child has the device ID, and a child whose Tag is not a DUT throws on the cast.
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Single(n => ((DUT)n.Tag).Information.DeviceID == deviceId);
        }

        /// <summary>
        /// Runs a script from the Command tab and returns the read-out once it has finished.
        /// </summary>
        internal static string run(frmMain form, string script, string subunit, string parameters)
        {
            ComboBox scripts = find<ComboBox>(form, "cboScript");
            // Items are matched by their ToString text, so script is the display name, such as
            // "SRETScript.getTilt". Single throws if no item, or more than one item, gives that
            // text.
            scripts.SelectedItem = scripts.Items.Cast<object>().Single(i => i.ToString() == script);
            // An empty subunit leaves no subunit chosen. CommandFailuresAreReadable expects the
            // read-out to name "subunit (none)" in that case.
            find<ComboBox>(form, "cboSubunit").Text = subunit;
            find<TextBox>(form, "txtParam").Text = parameters;
            find<Button>(form, "btnRun").PerformClick();
            TabControl tabs = find<TabControl>(form, "tabJobs");
            // Completion is detected by tabJobs becoming enabled again, with 60000 passed as the
            // limit. Only after that is txtReadout read, so it holds the finished script's output.
            Assert.True(FormTests.WaitFor(() => tabs.Enabled, 60000));
            return find<TextBox>(form, "txtReadout").Text;
        }

        /// <summary>
        /// Runs a device procedure on the AISG worker and returns its result.
        /// </summary>
        private static InvokeProcedure.enumRetVal onWorker(Device device, Device.InvokeProcedureDelegate procedure, object args)
        {
            // Starts as invalid_response and is overwritten by the closure once it runs on the
            // worker thread.
            InvokeProcedure.enumRetVal result = InvokeProcedure.enumRetVal.invalid_response;
            bool done = false;
            // The task names frmMain.RunOnWorker and passes the closure as its only argument. The
            // closure's own TestResult is a fixed Pass, because callers look only at result.
            AISGTask task = new AISGTask { ClassName = typeof(frmMain), MethodName = "RunOnWorker", Args = new List<object> { (Func<Global.TestResult>)(() =>
            {
                // args is wrapped in a one-item list, so a null args, as in the SRET getTilt
                // calls, travels as a single null element.
                result = device.invokeProcedure(procedure, 1000, new List<object> { args });
                return new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            }) } };
            // result is read only after the completion event sets done. Without this wait the
            // method could return invalid_response before the worker had run the procedure.
            task.OnTaskComplete += (sender, e) => done = true;
            AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(task);
            Assert.True(FormTests.WaitFor(() => done));
            return result;
        }

        /// <summary>
        /// Vendor antenna data for the first motor with the given tilt limits (tenths, little-endian hex).
        /// </summary>
        private static string antennaData(string minTilt, string maxTilt)
        {
            // The two limits are spliced in at fixed places, so each must be two space-separated
            // hex bytes, such as "EC FF" or "64 00". The rest of the record is the same for every
            // call.
            return "01 01 64 0B 00 05 " + minTilt + " " + maxTilt + " 01 00 00 00 00 00 41 00 41 00 00 00 00 00 AA AF 00 00 52 31 41";
        }

        [Fact]
        public void NegativeTiltsAndLimitsReadBelowZero()
        {
            using (frmMain form = openWithPlan())
            {
                TextBox aisg = find<TextBox>(form, "txtAISG");
                select(form, "AB00005678M1");
                // Factory mode is unlocked and the limits are written before the tilt is set, so
                // the target "F1 FF" is sent with the new limits already in place.
                Assert.Contains("Result: Pass", run(form, "SharedScript.UnlockFactoryMode", "", ""));
                Assert.Contains("Result: Pass", run(form, "SharedScript.SetCREAntennaData", "1", antennaData("EC FF", "64 00")));
                Assert.Contains("Result: Pass", run(form, "MRETScript.antennaSetTiltNormal", "1", "F1 FF"));
                run(form, "MRETScript.antennaGetTilt", "1", "");
                // The tilt line reaches txtAISG asynchronously, so the text is polled. The second
                // argument prints the whole trace when the wait fails.
                Assert.True(FormTests.WaitFor(() => aisg.Text.Contains("Tilt: -1.5")), aisg.Text);
                MRETDevice mret = (MRETDevice)DeviceTable.getDevice("AB00005678M1");
                // A direct read through the worker checks the device object itself, where
                // TiltValue holds tenths: -15 for the -1.5 shown in the trace.
                Assert.Equal(InvokeProcedure.enumRetVal.no_error, onWorker(mret, mret.InvokeAntennaGetTilt, new MRETDevice.antennaGetTiltArgs(1)));
                Assert.Equal(-15, mret.Subunits[0].TiltValue);
                // Tilt, limits and factory mode are put back so later tests on the shared bus see
                // zero tilt and a zero minimum. NewPlanShowsSystemsWithModelAndLimits expects that
                // minimum of every subunit.
                run(form, "MRETScript.antennaSetTiltNormal", "1", "00 00");
                run(form, "SharedScript.SetCREAntennaData", "1", antennaData("00 00", "64 00"));
                run(form, "SharedScript.LockFactoryMode", "", "");

                select(form, "AB00001234X1");
                run(form, "SharedScript.UnlockFactoryMode", "", "");
                Assert.Contains("Result: Pass", run(form, "SharedScript.SetCREAntennaData", "1", antennaData("EC FF", "96 00")));
                // Choosing enumMinSupportedTilt in cboField makes getDeviceData fetch that field.
                // The trace must then name it as field 0x07-20.
                find<ComboBox>(form, "cboField").SelectedItem = Fields.enumFieldNo.enumMinSupportedTilt;
                run(form, "SRETScript.getDeviceData", "1", "");
                Assert.True(FormTests.WaitFor(() => aisg.Text.Contains("Field number: 0x07-20")), aisg.Text);
                Assert.Contains("Result: Pass", run(form, "SRETScript.setTiltNormal", "1", "F1 FF"));
                SRETDevice sret = (SRETDevice)DeviceTable.getDevice("AB00001234X1");
                // The SRET GetTilt procedure is given no argument object, unlike the MRET one,
                // which takes antennaGetTiltArgs for subunit 1.
                Assert.Equal(InvokeProcedure.enumRetVal.no_error, onWorker(sret, sret.InvokeGetTilt, null));
                Assert.Equal(-15, sret.Subunits[0].TiltValue);
                run(form, "SRETScript.setTiltNormal", "1", "00 00");
                run(form, "SharedScript.SetCREAntennaData", "1", antennaData("00 00", "96 00"));
                run(form, "SharedScript.LockFactoryMode", "", "");
                form.Close();
            }
        }

        [Fact]
        public void TiltReadOfAnUncalibratedUnitIsAFailure()
        {
            using (frmMain form = openWithPlan())
            {
                select(form, "AB00001234X2");
                run(form, "SharedScript.UnlockFactoryMode", "", "");
                // After all tables and data are reset, a direct GetTilt must come back as
                // fail_retcode rather than throw. Calibrating afterwards returns the unit to a
                // usable state for the tests that follow.
                Assert.Contains("Result: Pass", run(form, "SharedScript.ResetCRETAllTablesAndData", "1", ""));
                SRETDevice sret = (SRETDevice)DeviceTable.getDevice("AB00001234X2");
                Assert.Equal(InvokeProcedure.enumRetVal.fail_retcode, onWorker(sret, sret.InvokeGetTilt, null));
                Assert.Contains("Result: Pass", run(form, "SRETScript.calibrate", "1", ""));
                run(form, "SharedScript.LockFactoryMode", "", "");
                form.Close();
            }
        }

        [Fact]
        public void NewPlanShowsSystemsWithModelAndLimits()
        {
            // The window is built without openWithPlan, so the plan comes only from the New plan
            // button.
            using (frmMain form = new frmMain())
            {
                form.Show();
                find<Button>(form, "btnNewPlan").PerformClick();
                TreeView tree = find<TreeView>(form, "tvPlan");
                // Two top-level systems are expected: the MRET device AB00005678M1 on its own, and
                // one system grouping the two devices that share the AB00001234 prefix.
                Assert.Equal(2, tree.Nodes.Count);
                RETSystem mret = tree.Nodes.Cast<TreeNode>().Select(n => (RETSystem)n.Tag).Single(s => s.GroupName == "AB00005678M1");
                RETSystem srets = tree.Nodes.Cast<TreeNode>().Select(n => (RETSystem)n.Tag).Single(s => s.GroupName == "AB00001234");
                // The MRET has one DUT with subunits "1" to "3". The SRET IDs are sorted so that
                // their order in the plan does not matter.
                Assert.Equal(new[] { "1", "2", "3" }, mret.DUTs.Single().Subunits.Select(s => s.Information.SubunitNr));
                Assert.Equal(new[] { "AB00001234X1", "AB00001234X2" }, srets.DUTs.Select(d => d.Information.DeviceID).OrderBy(id => id));
                Assert.All(mret.DUTs.Single().Subunits, s => Assert.Equal(100u, s.Information.MaxTilt));
                Assert.All(srets.DUTs.SelectMany(d => d.Subunits), s => Assert.Equal(150u, s.Information.MaxTilt));
                Assert.All(srets.DUTs.Concat(mret.DUTs).SelectMany(d => d.Subunits), s =>
                {
                    Assert.Equal(0u, s.Information.MinTilt);
                    Assert.StartsWith("ANT-MODEL-", s.Information.AntennaModel);
                });
                form.Close();
            }
        }

        [Fact]
        public void CommandsSetAndReadTheChosenTilt()
        {
            using (frmMain form = openWithPlan())
            {
                select(form, "AB00001234X1");
                // The parameter "37 00" must read back as CurrentTilt = 55.
                Assert.Contains("Result: Pass", run(form, "SRETScript.setTiltNormal", "1", "37 00"));
                Assert.Contains("CurrentTilt = 55", run(form, "SRETScript.getTilt", "1", ""));
                // GetCRETTelemetry takes no subunit. Matching the newline after 2350 pins the
                // whole value, so 23500 would fail.
                Assert.Contains("Telemetry.Temp = 2350" + Environment.NewLine, run(form, "SharedScript.GetCRETTelemetry", "", ""));

                select(form, "AB00005678M1");
                Assert.Contains("Result: Pass", run(form, "MRETScript.antennaSetTiltNormal", "2", "28 00"));
                Assert.Contains("CurrentTilt = 40", run(form, "MRETScript.antennaGetTilt", "2", ""));
                // Moving subunit 2 of the MRET to 40 must leave subunit 1 at 0, showing that the
                // command reaches only the chosen subunit.
                Assert.Contains("CurrentTilt = 0", run(form, "MRETScript.antennaGetTilt", "1", ""));
                form.Close();
            }
        }

        [Fact]
        public void PortFollowsTheAcceptedBaudRate()
        {
            using (frmMain form = openWithPlan())
            {
                select(form, "AB00001234X1");
                Assert.Contains("Result: Pass", run(form, "SharedScript.CRETSetBaudRate", "", "01"));
                // An accepted parameter "01" must switch the link layer's port to 38400, and "00"
                // must switch it back to 9600.
                Assert.Equal(38400, AISGComm.serial_port.BaudRate);
                Assert.Contains("Result: Pass", run(form, "SharedScript.CRETSetBaudRate", "", "00"));
                Assert.Equal(9600, AISGComm.serial_port.BaudRate);
                // The global rate must follow as well. Ending on 9600 leaves the shared port at
                // that rate for the tests that follow.
                Assert.Equal(9600, Global.AsyncSerialBaudRate);
                form.Close();
            }
        }

        [Fact]
        public void CommandFailuresAreReadable()
        {
            using (frmMain form = openWithPlan())
            {
                // With no node selected, run must still finish and report "Choose a device"
                // instead of running the script.
                find<TreeView>(form, "tvPlan").SelectedNode = null;
                Assert.Contains("Choose a device", run(form, "SRETScript.getTilt", "1", ""));

                select(form, "AB00001234X2");
                // The parameter "D0 07" must be refused with a failed result and an out-of-range
                // message.
                string outOfRange = run(form, "SRETScript.setTiltNormal", "1", "D0 07");
                Assert.Contains("Result: Fail", outOfRange);
                Assert.Contains("Out of range", outOfRange);

                select(form, "AB00005678M1");
                string noSubunit = run(form, "MRETScript.antennaGetTilt", "", "");
                Assert.DoesNotContain("Result: Pass", noSubunit);
                Assert.Contains("subunit (none)", noSubunit);

                // A movement script on a subunit the device does not have fails, and says why.
                string fast = run(form, "SharedScript.FastSetTilt", "9", "");
                Assert.Contains("Result: Fail", fast);
                Assert.Contains("Subunit 9 not found", fast);
                string position = run(form, "SharedScript.SetPosition", "9", "");
                Assert.Contains("Result: Fail", position);
                Assert.Contains("Can not find subunit with subunit number: 9", position);
                form.Close();
            }

            // A device that is not in the given system fails the command instead of throwing.
            RETSystem mretSystem = Global.TiltTestPlanDoc.RETSystemList.Single(s => s.GroupName == "AB00005678M1");
            // The scripts are called as plain delegates rather than through the form. No worker or
            // read-out is involved, and the returned status is checked directly.
            foreach (Func<List<object>, Global.TestResult> script in new Func<List<object>, Global.TestResult>[] { TestTilt.SharedScript.GetCRETTemperature, TestTilt.SRETScript.getTilt })
            {
                CSLog.Output.LogTest.Init("DUT not in the system");
                // The arguments pair the MRET system with the SRET ID AB00001234X1 and subunit 1,
                // with a starting Pass result. This makes the device lookup in that system fail.
                Global.TestResult result = script(new List<object> { new TestTilt.SharedScript.ShareScriptArgs(mretSystem, "AB00001234X1", "1", new Global.TestResult(Global.TestResult.enumTestStatus.Pass)) });
                CSLog.Output.LogTest.Done();
                Assert.Equal(Global.TestResult.enumTestStatus.Fail, result.status);
            }
        }

        [Fact]
        public void DeviceTypeSubstanceSendsTheValueItChecks()
        {
            using (frmMain form = openWithPlan())
            {
                select(form, "AB00001234X1");
                Assert.Contains("Result: Pass", run(form, "SRETScript.deviceTypeSubstance", "", ""));
                // Last picks the most recent transmitted trace line with that frame prefix, which
                // is the frame deviceTypeSubstance just sent. Last throws if no such line exists.
                Assert.Contains(" 81 F0 04 04 02 01 00 ", AISGComm.AISGTraceList.Last(l => l.Contains(" TX ") && l.Contains(" 81 F0 04 04 02 ")));
                select(form, "AB00005678M1");
                Assert.Contains("Result: Pass", run(form, "MRETScript.deviceTypeSubstance", "", ""));
                // For the same prefix, the MRET frame must carry 11 where the SRET frame carries
                // 01.
                Assert.Contains(" 81 F0 04 04 02 11 00 ", AISGComm.AISGTraceList.Last(l => l.Contains(" TX ") && l.Contains(" 81 F0 04 04 02 ")));
                form.Close();
            }
        }

        [Fact]
        public void PcbaSerialWithRevisionThatIsNoNumberGivesNoPartNumber()
        {
            // The revision part of this serial is not a number, so the conversion must return an
            // empty string rather than throw.
            Assert.Equal("", PcbaModel.ConvertPcbaPn2RetPn("5-JD2  -00X3"));
        }

        [Fact]
        public void ModelWhoseNameHoldsAnotherIsGroupedApart()
        {
            TiltTestPlanDocument plan = new TiltTestPlanDocument();
            IList<RETSystem> systems = plan.RETSystemList;
            // The plan is built without the window. The private _dutTable is replaced by
            // reflection with two SRET DUTs with models XR-1 and XR-10, and the index i gives them
            // IDs ZZ000012X0 and ZZ000012X1.
            typeof(TiltTestPlanDocument).GetField("_dutTable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(plan, new[] { "XR-1", "XR-10" }.Select((model, i) =>
            {
                DUT dut = new DUT();
                dut.Information.DeviceID = "ZZ000012X" + i;
                dut.Information.Type = "SRET";
                dut.Information.ProductType = model;
                dut.Subunits.Add(new Subunit());
                return dut;
            }).ToList());
            // systems was taken before this call and is read after it, so CreateRETSystemList must
            // refill that same list instance.
            typeof(TiltTestPlanDocument).GetMethod("CreateRETSystemList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plan, null);
            // Each system becomes a comma-joined list of its models. Two one-model systems show
            // that XR-10 is not grouped with XR-1, even though its name contains XR-1.
            Assert.Equal(new[] { "XR-1", "XR-10" }, systems.Select(sys => string.Join(",", sys.DUTs.Select(d => d.Information.ProductType))));
        }
    }
}
