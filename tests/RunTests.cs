/*
 * Drives full runs from the Test tab of the main window on the shared bus, then checks the
 * counters, records and report files they leave in the global plan. openTestTab opens the window
 * through PlanTests.openWithPlan, selects the Test tab and writes zero cool-down and a TimeoutSec
 * of 60 into the parameter grid. Each test then sets more grid rows with set and calls runToEnd,
 * which applies them, starts the run and polls the status label until it reads "Run ended".
 * Results are read from Global.TiltTestPlanDoc rather than from the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Swap_Configuration.Tests
{
    [Collection("Bus")]
    public class RunTests
    {
        private static void set(frmMain form, string parameter, object value)
        {
            DataGridView grid = PlanTests.find<DataGridView>(form, "gridParams");
            // Writes into the second cell of the row whose first cell equals the parameter name.
            // Convert.ToString turns numbers and booleans into text such as "6" or "True", and
            // Single throws if the name is missing or repeated.
            grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == parameter).Cells[1].Value = Convert.ToString(value);
        }

        /// <summary>
        /// Applies the parameters, starts the run and waits for its end, calling whileRunning
        /// between the passes.
        /// </summary>
        private static void runToEnd(frmMain form, int timeoutMs, Action whileRunning = null)
        {
            PlanTests.find<Button>(form, "btnApply").PerformClick();
            // The label must read "Parameters applied" at once after the click, before Start is
            // pressed.
            Assert.Equal("Parameters applied", PlanTests.find<Label>(form, "lblRunStatus").Text);
            PlanTests.find<Button>(form, "btnStart").PerformClick();
            Label status = PlanTests.find<Label>(form, "lblRunStatus");
            Assert.True(FormTests.WaitFor(() =>
            {
                // whileRunning is called each time the condition is evaluated and before the
                // status is tested, so it also sees the final state. The status text becomes the
                // failure message.
                whileRunning?.Invoke();
                return status.Text == "Run ended";
            }, timeoutMs), status.Text);
        }

        private static frmMain openTestTab()
        {
            frmMain form = PlanTests.openWithPlan();
            PlanTests.find<TabControl>(form, "tabJobs").SelectedTab = PlanTests.find<TabPage>(form, "tabTest");
            set(form, "CoolDownSec", 0);
            set(form, "TimeoutSec", 60);
            return form;
        }

        [Fact]
        public void MultiMultiRunEndsWithMovementsCountedAndSaves()
        {
            using (frmMain form = openTestTab())
            {
                set(form, "TotalMovements", 6);
                set(form, "MethodName", "MultiMultiTiltTest");
                set(form, "EndOfPosition", "CUSTOM MIN");
                runToEnd(form, 240000);
                foreach (RETSystem sys in Global.TiltTestPlanDoc.RETSystemList)
                {
                    Assert.Equal(6, sys.TotalMovements);
                    // A subunit may do one movement more than asked, so for TotalMovements 6, both
                    // 6 and 7 pass.
                    Assert.All(sys.DUTs.SelectMany(d => d.Subunits), s => Assert.InRange(s.TestedMovements, s.TestParam.TotalMovements, s.TestParam.TotalMovements + 1));
                    // Each system must hold one record per tested movement, all marked Pass, and
                    // its temporary records must be empty.
                    Assert.Equal(sys.TestedMovements, sys.TestRecords.Count);
                    Assert.All(sys.TestRecords, r => Assert.Equal("Pass", r.Result));
                    Assert.Empty(sys.TempTestRecords);
                }

                // A new folder under the temp path for each run means Single sees only this run's
                // report files.
                string folder = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
                PlanTests.find<TextBox>(form, "txtReportFolder").Text = folder;
                PlanTests.find<Button>(form, "btnSave").PerformClick();
                string[] report = File.ReadAllLines(Directory.GetFiles(folder, "Report_*.csv").Single());
                Assert.StartsWith("Name,RET model,Antenna model", report[0]);
                Assert.Contains(report, l => l.StartsWith("AB00001234,SR-2000,"));
                // The records file must have one line per record across all systems plus one more
                // line, so 12 records give 13 lines.
                Assert.Equal(Global.TiltTestPlanDoc.RETSystemList.Sum(s => s.TestRecords.Count) + 1, File.ReadAllLines(Directory.GetFiles(folder, "TestRecords_*.csv").Single()).Length);
                Assert.Single(Directory.GetFiles(folder, "TelemetryRecords_*.csv"));
                Assert.NotEmpty(File.ReadAllLines(Directory.GetFiles(folder, "AISGTrace_*.txt").Single()));
                form.Close();
            }
        }

        private static System.Collections.Generic.IEnumerable<Subunit> subunits()
        {
            // LINQ evaluates the query on each call, so after New plan it walks the new plan's
            // subunits.
            return Global.TiltTestPlanDoc.RETSystemList.SelectMany(sys => sys.DUTs).SelectMany(d => d.Subunits);
        }

        [Fact]
        public void TiltTestRunsTheSupportedMovement()
        {
            using (frmMain form = openTestTab())
            {
                // Set position moves between the sensor limits, which the position state read gives.
                foreach (RETSystem sys in Global.TiltTestPlanDoc.RETSystemList)
                    foreach (DUT dut in sys.DUTs)
                        foreach (Subunit subunit in dut.Subunits)
                        {
                            // Each subunit's motor-statistics task is queued and awaited before
                            // the next one is queued, so the reads go one at a time. They must
                            // leave MaxExtendedSensorPosition at 3200 everywhere.
                            AISG.AISGTask task = new AISG.AISGTask { ClassName = typeof(TestTilt.SharedScript), MethodName = "GetCRETMotorStatistics",
                                Args = new System.Collections.Generic.List<object> { new TestTilt.SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunit.Information.SubunitNr, new Global.TestResult(Global.TestResult.enumTestStatus.Pass)) } };
                            bool done = false;
                            task.OnTaskComplete += (sender, e) => done = true;
                            AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(task);
                            Assert.True(FormTests.WaitFor(() => done));
                        }
                Assert.All(subunits(), s => Assert.Equal(3200u, s.Information.MaxExtendedSensorPosition));

                set(form, "TotalMovements", 3);
                set(form, "MethodName", "TILTTEST");
                set(form, "EndOfPosition", "MIN");
                // The run is done twice: once with only SetPositionSupport true and once with only
                // FastSetTiltSupport true. support is the failure message, so it names the pass
                // that fell short.
                foreach (string support in new[] { "SetPositionSupport", "FastSetTiltSupport" })
                {
                    set(form, "SetPositionSupport", support == "SetPositionSupport");
                    set(form, "FastSetTiltSupport", support == "FastSetTiltSupport");
                    runToEnd(form, 240000);
                    Assert.All(subunits(), s => Assert.True(s.TestedMovements >= s.TestParam.TotalMovements, support));
                    Assert.All(Global.TiltTestPlanDoc.RETSystemList.SelectMany(sys => sys.TestRecords), r => Assert.Equal("Pass", r.Result));
                    // The total of tested movements must equal the total of telemetry records
                    // across all systems.
                    Assert.Equal(subunits().Sum(s => s.TestedMovements), Global.TiltTestPlanDoc.RETSystemList.Sum(sys => sys.TelemetryRecords.Count));
                }
                // After both runs, ending at MIN must leave every CurrentTilt between 0 and 2.
                Assert.All(subunits(), s => Assert.InRange(s.Information.CurrentTilt, 0u, 2u));
                form.Close();
            }
        }

        [Fact]
        public void OneByOneMovesOneSubunitAtATime()
        {
            using (frmMain form = openTestTab())
            {
                // A sub-unit queued by an earlier plan, whose device is gone, is not looked for
                // after New plan.
                Global.TiltTestPlanDoc.AllSubunitIDList.Add("ZZ00000000X9");
                TabControl tabs = PlanTests.find<TabControl>(form, "tabJobs");
                tabs.SelectedTab = PlanTests.find<TabPage>(form, "tabBus");
                PlanTests.find<Button>(form, "btnNewPlan").PerformClick();
                tabs.SelectedTab = PlanTests.find<TabPage>(form, "tabTest");
                set(form, "TotalMovements", 6);
                set(form, "MethodName", "MultiMultiTiltTest");
                set(form, "EndOfPosition", "CUSTOM MIN");
                // One-by-one mode is what the mostActive count checks at the end.
                PlanTests.find<RadioButton>(form, "rbOneByOne").Checked = true;

                // Stopped after its first movement, the run goes on with the last system alone.
                PlanTests.find<Button>(form, "btnApply").PerformClick();
                PlanTests.find<Button>(form, "btnStart").PerformClick();
                // Stop is pressed as soon as any subunit has moved. The run must still report "Run
                // ended" within the 60000 limit.
                Assert.True(FormTests.WaitFor(() => subunits().Any(s => s.TestedMovements > 0), 60000));
                PlanTests.find<Button>(form, "btnStop").PerformClick();
                Assert.True(FormTests.WaitFor(() => PlanTests.find<Label>(form, "lblRunStatus").Text == "Run ended", 60000));
                RETSystem last = Global.TiltTestPlanDoc.RETSystemList.Last();
                TreeView tree = PlanTests.find<TreeView>(form, "tvPlan");
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(n => n.Tag == last);
                CheckBox allSystems = PlanTests.find<CheckBox>(form, "chkAllSystems");
                // With the last system's node selected and chkAllSystems cleared, the next run
                // covers that system alone, so only its subunits are checked.
                allSystems.Checked = false;
                runToEnd(form, 120000);
                Assert.All(last.DUTs.SelectMany(d => d.Subunits), s => Assert.True(s.TestedMovements >= s.TestParam.TotalMovements));

                allSystems.Checked = true;
                set(form, "TotalMovements", 3);
                int mostActive = 0;
                // mostActive keeps the largest count of Activated subunits seen at any poll. A
                // peak of exactly 1 means that no two subunits moved together and that at least
                // one movement was caught.
                runToEnd(form, 240000, () => mostActive = Math.Max(mostActive, subunits().Count(s => s.Activated)));
                Assert.Equal(1, mostActive);
                Assert.All(subunits(), s => Assert.True(s.TestedMovements >= s.TestParam.TotalMovements));
                form.Close();
            }
        }

        [Fact]
        public void EndValueBeyondTheLimitsIsRecordedAsOutOfRange()
        {
            using (frmMain form = openTestTab())
            {
                set(form, "TotalMovements", 4);
                set(form, "MethodName", "MultiMultiTiltTest");
                set(form, "EndOfPosition", "CUSTOM VALUE");
                set(form, "EndValue", 500);
                runToEnd(form, 240000);
                foreach (RETSystem sys in Global.TiltTestPlanDoc.RETSystemList)
                {
                    // Each system must record target 500 as a Fail whose code says Out of range.
                    // Its moves to target 0 must still pass.
                    Assert.Contains(sys.TestRecords, r => r.TargetPosition == 500 && r.Result == "Fail" && r.FailureCode.Contains("Out of range"));
                    Assert.Contains(sys.TestRecords, r => r.TargetPosition == 0 && r.Result == "Pass");
                }
                form.Close();
            }
        }
    }
}
