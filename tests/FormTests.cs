/*
 * Opens frmMain and checks its start-up log and how log lines are routed. It also checks the COM
 * object listing and that the shared worker pool and poller keep working after a task throws. The
 * assembly attribute below turns off parallel test runs for the whole assembly. These tests share
 * statics such as CSLog, the shared AISGThreadPool, the poller and DeviceTable, and this file's
 * own tests change an environment variable and registry keys. WaitFor pumps Windows messages while
 * it polls a condition, so work the form does on its UI thread can run while a test waits.
 * endsWithin runs a call on a background thread and reports whether it returned in time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Swap_Configuration.Tests
{
    public class FormTests
    {
        [Fact]
        public void StartShowsSettingsInOutputLog()
        {
            using (frmMain form = new frmMain())
            {
                form.Show();
                TextBox output = (TextBox)form.Controls.Find("txtOutput", true)[0];
                // The setting is waited for rather than read at once, because it may reach the log
                // after Show returns.
                Assert.True(WaitFor(() => output.Text.Contains("TEST_BENCH_OFFLINE=True")), output.Text);
                Assert.Equal(Global.ApplicationName, form.Text);
                form.Close();
            }
        }

        [Fact]
        public void AisgMessagesReachOnlyTheAisgLog()
        {
            using (frmMain form = new frmMain())
            {
                form.Show();
                TextBox output = (TextBox)form.Controls.Find("txtOutput", true)[0];
                TextBox aisg = (TextBox)form.Controls.Find("txtAISG", true)[0];
                CSLog.AISG.WriteLine("aisg-only line");
                CSLog.Output.WriteLine("output line");
                // Only the output line is waited for. The AISG line was written first, so the test
                // expects it to be in txtAISG already.
                Assert.True(WaitFor(() => output.Text.Contains("output line")));
                Assert.Contains("aisg-only line", aisg.Text);
                Assert.DoesNotContain("aisg-only line", output.Text);
                Assert.DoesNotContain("output line", aisg.Text);
                form.Close();
            }
        }

        [Fact]
        public void ToolsMenuListsRunningComObjects()
        {
            using (frmMain form = new frmMain())
            {
                form.Show();
                TextBox output = (TextBox)form.Controls.Find("txtOutput", true)[0];
                // Searches the second-level menu items for menuComObjects. Single throws if it is
                // missing or appears twice.
                ToolStripMenuItem item = ((MenuStrip)form.Controls.Find("menuMain", true)[0]).Items.OfType<ToolStripMenuItem>()
                    .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).Single(m => m.Name == "menuComObjects");

                // With no names set, the listing must add only its heading. The marker line
                // written next must therefore follow "Connection checking" directly at the end of
                // the log.
                Environment.SetEnvironmentVariable("ROT_DISPLAY_NAMES", null);
                item.PerformClick();
                CSLog.Output.WriteLine("end of empty table");
                Assert.True(WaitFor(() => output.Text.Contains("end of empty table")));
                Assert.EndsWith("Connection checking" + Environment.NewLine + "end of empty table" + Environment.NewLine, output.Text);

                // A name with a CLSID is followed by the class name and server paths of its key.
                string clsid = Guid.NewGuid().ToString("B").ToUpper();
                // Creates HKCR\CLSID\{guid}, with its default value set to the class name and the
                // InprocServer32 default set to the server path. These are the values the listing
                // should print after the name.
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid))
                using (RegistryKey server = key.CreateSubKey("InprocServer32"))
                {
                    key.SetValue("", "Bench.Class");
                    server.SetValue("", "/opt/bench/server.so");
                }
                try
                {
                    // Three names separated by '|'. After the last heading they must appear in
                    // this order, and the one holding the CLSID must be followed by the class
                    // name, then the path, each after a tab.
                    Environment.SetEnvironmentVariable("ROT_DISPLAY_NAMES", "!First.Object|!" + clsid + "|clsid:Second");
                    item.PerformClick();
                    Assert.True(WaitFor(() => output.Text.Contains("clsid:Second")), output.Text);
                    int heading = output.Text.LastIndexOf("Connection checking");
                    int withClsid = output.Text.IndexOf("!" + clsid + "\tBench.Class\t/opt/bench/server.so\t" + Environment.NewLine);
                    Assert.True(heading < output.Text.IndexOf("!First.Object") && output.Text.IndexOf("!First.Object") < withClsid && withClsid < output.Text.IndexOf("clsid:Second"), output.Text);
                }
                finally
                {
                    // Runs even when an assert fails, so the variable and registry key don't leak
                    // into later tests.
                    Environment.SetEnvironmentVariable("ROT_DISPLAY_NAMES", null);
                    Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + clsid);
                }
                form.Close();
            }
        }

        [Fact]
        public void WorkerSurvivesAThrowingScript()
        {
            List<Global.TestResult> results = new List<Global.TestResult>();
            // The first task calls getInfo with no arguments, and the test expects it to end in
            // Error. The second runs a lambda through RunOnWorker and must still Pass, which shows
            // the worker carried on.
            foreach (AISG.AISGTask task in new[] { new AISG.AISGTask { ClassName = typeof(TestTilt.SharedScript), MethodName = "getInfo", Args = new List<object>() },
                new AISG.AISGTask { ClassName = typeof(frmMain), MethodName = "RunOnWorker", Args = new List<object> { (Func<Global.TestResult>)(() => new Global.TestResult(Global.TestResult.enumTestStatus.Pass)) } } })
            {
                // Completion callbacks run off the test thread, so the list is locked on every
                // access.
                task.OnTaskComplete += (sender, e) => { lock (results) results.Add(e.TestResults); };
                AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(task);
            }
            Assert.True(WaitFor(() => { lock (results) return results.Count == 2; }));
            // results[0] is the getInfo task only if the tasks complete in the order they were
            // queued.
            Assert.Equal(Global.TestResult.enumTestStatus.Error, results[0].status);
            Assert.StartsWith("getInfo", results[0].results);
            Assert.Equal(Global.TestResult.enumTestStatus.Pass, results[1].status);
        }

        [Fact]
        public void IdleWorkersEndOnDisposeAndTestCountsStartAnew()
        {
            CSLog log = new CSLog();
            AISG.AISGThreadPool pool = new AISG.AISGThreadPool();
            // The workers are left waiting on their empty queues.
            System.Threading.Thread.Sleep(200);
            // Dispose runs on a separate thread, so a hang shows up as a failed assert instead of
            // a stuck test run.
            Assert.True(endsWithin(log.Dispose, 5000));
            Assert.True(endsWithin(pool.Dispose, 5000));

            CSLog.Output.LogTest.Init();
            CSLog.Output.LogTest.Step("first");
            CSLog.Output.LogTest.Error("first failed");
            CSLog.Output.LogTest.Done();
            // After a step and an error, Init(0, 0) must set the step number and error count back
            // to 0.
            CSLog.Output.LogTest.Init(0, 0);
            Assert.Equal(0, CSLog.Output.LogTest.GetTestStep());
            Assert.Equal(0, CSLog.Output.LogTest.GetErrorCount());
            CSLog.Output.LogTest.Done();
        }

        [Fact]
        public void PollPassThatThrowsLeavesTheWorkerAndStopRunning()
        {
            AISG.Device broken = new AISG.SRETDevice("ZZ0000098", 0x43);
            // PollStopWatch is null when the device joins the table. The test then expects a task
            // queued behind the poll to still complete, and stop to return within 5 s.
            broken.PollStopWatch = null;
            AISG.DeviceTable.Devices.Add(broken);
            try
            {
                bool done = false;
                AISG.AISGTask after = new AISG.AISGTask { ClassName = typeof(frmMain), MethodName = "RunOnWorker", Args = new List<object> { (Func<Global.TestResult>)(() => new Global.TestResult(Global.TestResult.enumTestStatus.Pass)) } };
                after.OnTaskComplete += (sender, e) => done = true;
                AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(new AISG.AISGTask { ClassName = typeof(AISG.AISGPoller), MethodName = "poll" });
                AISG.AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(after);
                Assert.True(WaitFor(() => done));
                Assert.True(endsWithin(AISG.AISGPoller.getSharedInstance().stop, 5000));
            }
            finally
            {
                // Removes the device even on failure, so later scans and polls don't see it.
                AISG.DeviceTable.Devices.Remove(broken);
            }
        }

        /// <summary>
        /// The thread is a background thread, so one that never returns won't keep the test process
        /// alive. Join returns false when the call is still running after timeoutMs.
        /// </summary>
        private static bool endsWithin(System.Threading.ThreadStart call, int timeoutMs)
        {
            System.Threading.Thread thread = new System.Threading.Thread(call) { IsBackground = true };
            thread.Start();
            return thread.Join(timeoutMs);
        }

        /// <summary>
        /// Checks the condition in a tight loop with no sleep. DoEvents lets the form handle its
        /// queued messages between checks. The loop returns false only when a check fails after
        /// more than timeoutMs, with a default of 10 s.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > timeoutMs)
                    return false;
                Application.DoEvents();
            }
            return true;
        }
    }
}
