/*
 * Runs the window of a test tool for devices on an AISG bus: choosing a port and scanning, running
 * single scripts, reading and setting TMA sub-units, reading and writing antenna configuration,
 * firmware download, timed tilt-test runs with CSV reports, and editing NGCR2 model files. Bus
 * work is packed into AISGTasks and queued on the shared AISG worker through runTask or
 * runOnWorker. Each result comes back to the UI thread through BeginInvoke, and the plan tree and
 * job tabs stay disabled meanwhile. The tilt test is driven by tmrRun ticks, and runPaused,
 * stopRequested and inRunTick decide when finishRun ends it. State is shared through the static
 * Global members and DeviceTable, which is read under DeviceTable.Mutex.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Swap_Configuration.AISG;
using Swap_Configuration.TestTilt;

namespace Swap_Configuration
{
    /// <summary>
    /// Main window: the test plan tree, one tab per job, and the Output and AISG logs. Bus work
    /// runs as AISGTasks on the single AISG worker; the test plan's own methods run on this thread
    /// and pump messages while they wait.
    /// </summary>
    public partial class frmMain : Form
    {
        /// <summary>
        /// Made in frmMain_Load and removed in frmMain_FormClosing: Output-category lines go to
        /// txtOutput, AISG-category lines to txtAISG.
        /// </summary>
        private TextboxTraceListener outputListener;
        private TextboxTraceListener aisgListener;

        /// <summary>
        /// A script that can be run from the Command tab, by its class and name.
        /// </summary>
        private class ScriptEntry
        {
            /// <summary>
            /// The class that declares the static script method; it is copied into
            /// AISGTask.ClassName, and MethodName is copied into AISGTask.MethodName.
            /// </summary>
            public Type ClassName;
            public string MethodName;

            /// <summary>
            /// This is the text cboScript shows and the name given to LogTest.Init: a method Foo on
            /// SRETScript reads "SRETScript.Foo".
            /// </summary>
            public override string ToString()
            {
                return ClassName.Name + "." + MethodName;
            }
        }

        public frmMain()
        {
            InitializeComponent();
            this.Text = Global.ApplicationName;
            // The port list is read only here, so a port that appears after the window opens is
            // not offered in the list.
            cboPort.Items.AddRange(SerialPort.GetPortNames());
            // Every public static TestResult X(List<object>) script of the three classes takes a
            // ShareScriptArgs, except the firmware download.
            foreach (Type type in new Type[] { typeof(SharedScript), typeof(SRETScript), typeof(MRETScript) })
            {
                // DeclaredOnly leaves out inherited statics. Scripts are grouped in the order of
                // the array and sorted by name within each class.
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly).OrderBy(m => m.Name))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    // The firmware download is left out by name alone, because it would otherwise
                    // match this signature filter.
                    if (method.ReturnType == typeof(Global.TestResult) && parameters.Length == 1 && parameters[0].ParameterType == typeof(List<object>) && method.Name != "aisg20Download")
                        cboScript.Items.Add(new ScriptEntry { ClassName = type, MethodName = method.Name });
                }
            }
            // btnRun_Click casts cboField.SelectedItem back to Fields.enumFieldNo, so this list
            // must hold enum values only.
            cboField.DataSource = Enum.GetValues(typeof(Fields.enumFieldNo));
            // Settings are created only when none exist yet; the default report folder is
            // "Reports" under the user's application data path.
            if (Global.globalSettings == null)
            {
                Global.globalSettings = new Global.GlobalSettings();
                Global.globalSettings.ReportSavePath = Path.Combine(Global.UserAppDataPath, "Reports");
            }
            txtReportFolder.Text = Global.globalSettings.ReportSavePath;
            txtChamberTemp.Text = Global.ChamberTemp;
            // A fresh TestParameters gives the grid its starting values. Each public field becomes
            // a name/value row, and values are written with the invariant culture, which is the
            // same culture readParameters parses them back with.
            Global.GlobalSettings.TestParameters defaults = new Global.GlobalSettings.TestParameters();
            foreach (FieldInfo field in typeof(Global.GlobalSettings.TestParameters).GetFields())
            {
                // ProdName gets no row because readParameters always overwrites it with the
                // system's Ret_Model.
                if (field.Name != "ProdName")
                    gridParams.Rows.Add(field.Name, Convert.ToString(field.GetValue(defaults), CultureInfo.InvariantCulture));
            }
            // The cboTma items are TMADevice objects added in tabJobs_SelectedIndexChanged; the
            // list shows their UniqueID.
            cboTma.DisplayMember = "UniqueID";
            // Only the amplifier and bypass modes are offered for btnTmaSetMode_Click.
            cboTmaMode.DataSource = new TMADevice.TMASubunit.enumMode[] { TMADevice.TMASubunit.enumMode.enumAmplifier, TMADevice.TMASubunit.enumMode.enumBypass };
            // Keeps the field numbers whose enum values lie between enumTMASubunitType and
            // enumTMASubunitGainRes, with both ends included and compared by numeric value.
            cboTmaField.DataSource = Enum.GetValues(typeof(Fields.enumFieldNo)).Cast<Fields.enumFieldNo>().Where(f => f >= Fields.enumFieldNo.enumTMASubunitType && f <= Fields.enumFieldNo.enumTMASubunitGainRes).ToArray();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // The listeners write through Control.Invoke, so they are made once the handles exist.
            outputListener = new TextboxTraceListener(TextboxTraceListener.Category.Output, txtOutput);
            aisgListener = new TextboxTraceListener(TextboxTraceListener.Category.AISG, txtAISG);
            // Logs CS.GetSettings to the Output pane once at start-up, after the listener exists.
            CSLog.Output.WriteLine(CS.GetSettings());
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The log thread holds the listener list while its write waits for this thread, so the
            // listeners are removed from another thread while this one keeps pumping.
            Thread remover = new Thread(() =>
            {
                outputListener.RemoveListener();
                aisgListener.RemoveListener();
            });
            remover.Start();
            // The close goes on only after the remover thread has finished, so both listeners are
            // gone before the text boxes are disposed.
            while (remover.IsAlive)
                Application.DoEvents();
        }

        private void menuComObjects_Click(object sender, EventArgs e)
        {
            try
            {
                // A failure here is logged to Output instead of being thrown out of the menu
                // handler.
                Utils.CheckRegisteredCOMObjects();
            }
            catch (Exception ex)
            {
                CSLog.Output.WriteLine("Running COM objects: " + ex.Message);
            }
        }

        #region Running tasks

        /// <summary>
        /// While busy, no job-tab button and no plan-tree selection can be used, so a second task
        /// cannot be started from them until done has run.
        /// </summary>
        private void setBusy(bool busy)
        {
            tabJobs.Enabled = !busy;
            tvPlan.Enabled = !busy;
        }

        /// <summary>
        /// Queues a task on the AISG worker and hands its result to done on this thread.
        /// </summary>
        private void runTask(AISGTask task, Action<Global.TestResult> done)
        {
            // Busy is set before queuing and cleared only in the completion handler below.
            setBusy(true);
            // The handler is attached before EnqueueTask, so a task that completes at once is
            // still caught. BeginInvoke posts setBusy and done to the UI thread, so done may touch
            // controls and the raiser does not wait for it.
            task.OnTaskComplete += (sender, e) => BeginInvoke((MethodInvoker)delegate
            {
                setBusy(false);
                done(e.TestResults);
            });
            // All tasks go to the one shared pool, so bus traffic from this window is queued with
            // the rest.
            AISGThreadPool.getSharedAISGThreadPool().EnqueueTask(task);
        }

        /// <summary>
        /// Task target that runs a procedure of the window, given as args[0], on the AISG worker
        /// with the rest of the bus traffic.
        /// </summary>
        public static Global.TestResult RunOnWorker(List<object> args)
        {
            // Has the public static TestResult(List<object>) shape so AISGTask can call it by name
            // like a script; args[0] must be a Func<Global.TestResult>.
            return ((Func<Global.TestResult>)args[0])();
        }

        /// <summary>
        /// The procedure runs on the AISG worker, so it must not touch controls. The callers read
        /// every control value first and capture it, and only done runs on the UI thread.
        /// </summary>
        private void runOnWorker(Func<Global.TestResult> procedure, Action<Global.TestResult> done)
        {
            AISGTask task = new AISGTask();
            task.ClassName = typeof(frmMain);
            task.MethodName = "RunOnWorker";
            task.Args = new List<object> { procedure };
            runTask(task, done);
        }

        /// <summary>
        /// Starts the recursive listing with no prefix and returns all lines as one string.
        /// </summary>
        private static string describe(object item)
        {
            StringBuilder text = new StringBuilder();
            describe(item, string.Empty, text);
            return text.ToString();
        }

        /// <summary>
        /// Lists the item's properties, each under the prefix; a value that is one of the tool's
        /// own records, or a list of them, is listed property by property under its name.
        /// </summary>
        private static void describe(object item, string prefix, StringBuilder text)
        {
            // A null record adds nothing, so a null DUT or sub-unit part simply leaves no lines.
            if (item == null)
                return;
            foreach (PropertyInfo property in item.GetType().GetProperties())
            {
                // Indexers are skipped because GetValue with no index arguments cannot read them.
                if (property.GetIndexParameters().Length > 0)
                    continue;
                object value = property.GetValue(item, null);
                string name = prefix + property.Name;
                // Any non-string sequence is copied to an array so it can be searched for records
                // and joined; a string stays a single value.
                object[] members = value is System.Collections.IEnumerable && !(value is string) ? ((System.Collections.IEnumerable)value).Cast<object>().ToArray() : null;
                // A record property Config with AntModel "X" gives "Config.AntModel = X". A list
                // of records gives "Items[0].…", "Items[1].…". A byte list {1, 2} gives "Data = 1,
                // 2".
                if (isRecord(value))
                    describe(value, name + ".", text);
                else if (members != null && members.Any(isRecord))
                    for (int i = 0; i < members.Length; i++)
                        describe(members[i], name + "[" + i + "].", text);
                else
                    text.AppendLine(name + " = " + (members == null ? value : string.Join(", ", members)));
            }
        }

        private static bool isRecord(object value)
        {
            // A record is any class instance whose type is defined in this assembly. Framework
            // types such as List or string are never records, but the members of a list are still
            // checked.
            return value != null && value.GetType().IsClass && value.GetType().Assembly == typeof(frmMain).Assembly;
        }

        #endregion

        #region Bus and plan

        private void btnConnect_Click(object sender, EventArgs e)
        {
            try
            {
                // The name is whatever cboPort holds, picked or typed. A failure to open is only
                // logged.
                AISGComm.OpenPort(cboPort.Text);
                CSLog.Output.WriteLine("Connected to " + cboPort.Text + " at " + Global.AsyncSerialBaudRate + " baud");
            }
            catch (Exception ex)
            {
                CSLog.Output.WriteLine("Cannot open " + cboPort.Text + ": " + ex.Message);
            }
        }

        private void btnScan_Click(object sender, EventArgs e)
        {
            // The poller is stopped before the reset task is queued. It is started again in done
            // whatever the reset returned, right after the device list is rebuilt.
            AISGPoller.getSharedInstance().stop();
            AISGTask scan = new AISGTask();
            scan.ClassName = typeof(SharedScript);
            scan.MethodName = "aisg20Reset";
            scan.Args = new List<object>();
            runTask(scan, result =>
            {
                refreshDevices();
                AISGPoller.getSharedInstance().run();
            });
        }

        private void btnNewPlan_Click(object sender, EventArgs e)
        {
            setBusy(true);
            try
            {
                // Runs on the UI thread. The finally re-enables the window even if creation
                // throws, but then the exception leaves the handler before the refreshes.
                Global.TiltTestPlanDoc.createNewTestPlan();
            }
            finally
            {
                setBusy(false);
            }
            refreshDevices();
            refreshPlanTree();
        }

        private void refreshDevices()
        {
            lvDevices.Items.Clear();
            // The device list is read under the same DeviceTable.Mutex that
            // tabJobs_SelectedIndexChanged also takes.
            lock (DeviceTable.Mutex)
            {
                foreach (Device device in DeviceTable.Devices)
                {
                    lvDevices.Items.Add(new ListViewItem(new string[] { device.UniqueID, device.ConvertDeviceTypeToString(), device.Address.ToString(),
                        device.ProdNr, device.SerialNr, device.HwVer, device.SwVer }));
                }
            }
        }

        private static string rowText(string[] row)
        {
            // Empty or null parts are dropped before joining: {"A", "", "B"} gives "A | B".
            return string.Join(" | ", row.Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// Builds the tree of RET systems, their DUTs and sub-units from the row data of the plan,
        /// keeping the selected item selected.
        /// </summary>
        private void refreshPlanTree()
        {
            // The selection is remembered by its Tag object, not by its node, because every node
            // is rebuilt. If that object is no longer in the plan, nothing ends up selected.
            object selected = tvPlan.SelectedNode == null ? null : tvPlan.SelectedNode.Tag;
            tvPlan.BeginUpdate();
            tvPlan.Nodes.Clear();
            foreach (RETSystem sys in Global.TiltTestPlanDoc.RETSystemList)
            {
                // The nesting, with systems holding DUTs and DUTs holding sub-units, is what lets
                // selectedItem find a node's DUT and system by walking up its parents.
                TreeNode sysNode = tvPlan.Nodes.Add(rowText(sys.GetSysRowData()));
                sysNode.Tag = sys;
                foreach (DUT dut in sys.DUTs)
                {
                    TreeNode dutNode = sysNode.Nodes.Add(rowText(new string[] { dut.Information.DeviceID, dut.Information.Type, dut.Information.ProductType }));
                    dutNode.Tag = dut;
                    foreach (Subunit subunit in dut.Subunits)
                    {
                        // A sub-unit's text is its current test result data, so each refresh shows
                        // progress.
                        TreeNode subunitNode = dutNode.Nodes.Add(rowText(dut.GetSubunitTestResultData(subunit)));
                        subunitNode.Tag = subunit;
                        if (subunit == selected)
                            tvPlan.SelectedNode = subunitNode;
                    }
                    if (dut == selected)
                        tvPlan.SelectedNode = dutNode;
                }
                if (sys == selected)
                    tvPlan.SelectedNode = sysNode;
            }
            tvPlan.ExpandAll();
            tvPlan.EndUpdate();
        }

        /// <summary>
        /// The item of type T on the selected node or on one of its parents.
        /// </summary>
        private T selectedItem<T>() where T : class
        {
            // Walks from the selected node up to the root. Selecting a sub-unit therefore also
            // yields its DUT and its RETSystem, and with no selection every type gives null.
            for (TreeNode node = tvPlan.SelectedNode; node != null; node = node.Parent)
            {
                if (node.Tag is T)
                    return (T)node.Tag;
            }
            return null;
        }

        private void tvPlan_AfterSelect(object sender, TreeViewEventArgs e)
        {
            DUT dut = selectedItem<DUT>();
            Subunit subunit = selectedItem<Subunit>();
            cboSubunit.Items.Clear();
            // The empty first entry lets a script be run with no sub-unit.
            cboSubunit.Items.Add(string.Empty);
            if (dut != null)
                cboSubunit.Items.AddRange(dut.Subunits.Select(s => s.Information.SubunitNr).ToArray());
            // Preselects the number of the selected sub-unit, or the empty entry when a DUT or
            // system is selected.
            cboSubunit.Text = subunit == null ? string.Empty : subunit.Information.SubunitNr;
        }

        #endregion

        #region Command

        private void showResult(string command, Global.TestResult result, DUT dut, Subunit subunit)
        {
            lblResult.Text = command;
            // Shows the status, the command, the script's result text, and then every property of
            // the DUT's and sub-unit's Information, as listed by describe.
            txtReadout.Text = "Result: " + result.ConvertStatusToString() + Environment.NewLine + command + Environment.NewLine + result.results + Environment.NewLine + Environment.NewLine
                + (dut == null ? string.Empty : describe(dut.Information)) + Environment.NewLine + (subunit == null ? string.Empty : describe(subunit.Information));
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            RETSystem sys = selectedItem<RETSystem>();
            DUT dut = selectedItem<DUT>();
            ScriptEntry script = cboScript.SelectedItem as ScriptEntry;
            // A DUT is needed because the script is addressed by its DeviceID. Because of the tree
            // nesting, a found DUT always has a RETSystem above it.
            if (dut == null || script == null)
            {
                showResult("No device or script chosen", new Global.TestResult(Global.TestResult.enumTestStatus.Fail, "Choose a device in the plan tree and a script first."), null, null);
                return;
            }
            byte[] parameters;
            try
            {
                // Hex bytes split on spaces, commas or dashes: "01 0a-FF" gives {0x01, 0x0A,
                // 0xFF}. A value over FF, such as "100", or a non-hex token throws and is reported
                // below.
                parameters = txtParam.Text.Split(new char[] { ' ', ',', '-' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToByte(x, 16)).ToArray();
            }
            catch (Exception ex)
            {
                showResult(script + " not run", new Global.TestResult(Global.TestResult.enumTestStatus.Fail, "Parameters must be hex bytes: " + ex.Message), dut, null);
                return;
            }
            string subunitNr = cboSubunit.Text;
            string command = script + " on " + dut.Information.DeviceID + ", subunit " + (subunitNr == string.Empty ? "(none)" : subunitNr);
            // Matched by number text. The empty entry matches no sub-unit unless one has an empty
            // number, in which case no target field is set.
            Subunit subunit = dut.Subunits.FirstOrDefault(s => s.Information.SubunitNr == subunitNr);
            if (subunit != null)
                subunit.TargetFieldNo = (Fields.enumFieldNo)cboField.SelectedItem;
            // No parameters set DeliveryParam to null rather than to an empty array.
            dut.DeliveryParam = parameters.Length == 0 ? null : parameters;

            AISGTask task = new AISGTask();
            task.ClassName = script.ClassName;
            task.MethodName = script.MethodName;
            // Every listed script gets a single ShareScriptArgs starting from a Pass result. The
            // sub-unit is passed as its number text, which may be empty.
            task.Args = new List<object> { new SharedScript.ShareScriptArgs(sys, dut.Information.DeviceID, subunitNr, new Global.TestResult(Global.TestResult.enumTestStatus.Pass)) };
            // Failures are only reported between Init and Done.
            CSLog.Output.LogTest.Init(script.ToString());
            runTask(task, result =>
            {
                // Pairs with the Init above. The tree is rebuilt because sub-unit rows show test
                // result data that the script may have changed.
                CSLog.Output.LogTest.Done();
                showResult(command, result, dut, subunit);
                refreshPlanTree();
            });
        }

        #endregion

        #region TMA

        private void tabJobs_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabJobs.SelectedTab != tabTma)
                return;
            // The TMA list is rebuilt from DeviceTable each time the tab is opened. The earlier
            // choice is kept if the same device is still listed, and otherwise the first TMA is
            // chosen.
            object selected = cboTma.SelectedItem;
            cboTma.Items.Clear();
            lock (DeviceTable.Mutex)
            {
                cboTma.Items.AddRange(DeviceTable.Devices.OfType<TMADevice>().ToArray());
            }
            if (selected != null && cboTma.Items.Contains(selected))
                cboTma.SelectedItem = selected;
            else if (cboTma.Items.Count > 0)
                cboTma.SelectedIndex = 0;
        }

        private void cboTma_SelectedIndexChanged(object sender, EventArgs e)
        {
            TMADevice tma = cboTma.SelectedItem as TMADevice;
            cboTmaSubunit.Items.Clear();
            if (tma != null)
                cboTmaSubunit.Items.AddRange(tma.Subunits.Select(s => s.SubunitNr).ToArray());
            if (cboTmaSubunit.Items.Count > 0)
                cboTmaSubunit.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs the procedures, each with its argument, on the chosen TMA sub-unit on the AISG
        /// worker, logs each outcome and shows the sub-unit.
        /// </summary>
        private void runTma(params Tuple<string, Func<TMADevice, Device.InvokeProcedureDelegate>, Func<int, object>>[] procedures)
        {
            TMADevice tma = cboTma.SelectedItem as TMADevice;
            // Both a TMA and a sub-unit must be chosen; otherwise nothing is queued and the
            // readout says so.
            if (tma == null || cboTmaSubunit.SelectedIndex < 0)
            {
                txtTmaReadout.Text = "Choose a TMA and a subunit first.";
                return;
            }
            int subunitNr = Convert.ToInt32(cboTmaSubunit.SelectedItem);
            runOnWorker(() =>
            {
                Global.TestResult result = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                foreach (var procedure in procedures)
                {
                    // Procedures run in the given order, each with the device's timeout. A failed
                    // call does not stop the later ones.
                    InvokeProcedure.enumRetVal ret = tma.invokeProcedure(procedure.Item2(tma), Device.TIMEOUT_MSEC, new List<object> { procedure.Item3(subunitNr) });
                    string text = tma.UniqueID + " subunit " + subunitNr + " " + procedure.Item1 + ": " + InvokeProcedure.ConvertRetValToString(ret);
                    CSLog.Output.WriteLine(text);
                    // Each outcome is folded into one result through UpdateResult, with Pass only
                    // when the procedure returned no_error.
                    result.UpdateResult(new Global.TestResult(ret == InvokeProcedure.enumRetVal.no_error ? Global.TestResult.enumTestStatus.Pass : Global.TestResult.enumTestStatus.Fail, text));
                }
                return result;
            }, result =>
            {
                // The sub-unit number is used as a 1-based position: sub-unit 2 is Subunits[1].
                TMADevice.TMASubunit subunit = tma.Subunits[subunitNr - 1];
                // Raw field values are shown as dash-separated hex by BitConverter, so {0x01,
                // 0x0A} reads "01-0A".
                txtTmaReadout.Text = "Result: " + result.ConvertStatusToString() + Environment.NewLine + result.results + Environment.NewLine + Environment.NewLine
                    + describe(subunit) + string.Join(Environment.NewLine, subunit.fields.Select(f => f.FieldNo + " = " + BitConverter.ToString(f.RawValue)));
            });
        }

        private static Tuple<string, Func<TMADevice, Device.InvokeProcedureDelegate>, Func<int, object>> tmaProcedure(string name, Func<TMADevice, Device.InvokeProcedureDelegate> procedure, Func<int, object> args)
        {
            // Lets the callers build the tuple type by inference: a label for the log, a selector
            // for the device's invoke delegate, and a builder of that call's arguments from the
            // sub-unit number.
            return Tuple.Create(name, procedure, args);
        }

        private void btnTmaRead_Click(object sender, EventArgs e)
        {
            runTma(tmaProcedure("get mode", t => t.InvokeTMAGetMode, nr => new TMADevice.tmaGetModeArgs(nr)),
                tmaProcedure("get supported functions", t => t.InvokeTMAGetSupportedFunctions, nr => new TMADevice.tmaGetSupportedFunctionsArgs(nr)),
                tmaProcedure("get gain", t => t.InvokeTMAGetGain, nr => new TMADevice.tmaGetGainArgs(nr)),
                tmaProcedure("get active alarms", t => t.InvokeTMAGetActiveAlarms, nr => new TMADevice.tmaGetActiveAlarmsArgs(nr)));
        }

        private void btnTmaSetMode_Click(object sender, EventArgs e)
        {
            TMADevice.TMASubunit.enumMode mode = (TMADevice.TMASubunit.enumMode)cboTmaMode.SelectedItem;
            // The mode is read from the combo here on the UI thread and captured. The get after
            // the set shows the mode the device now reports.
            runTma(tmaProcedure("set mode " + mode, t => t.InvokeTMASetMode, nr => new TMADevice.tmaSetModeArgs(nr, mode)),
                tmaProcedure("get mode", t => t.InvokeTMAGetMode, nr => new TMADevice.tmaGetModeArgs(nr)));
        }

        private void btnTmaSetGain_Click(object sender, EventArgs e)
        {
            byte gain;
            try
            {
                // Under Mono the typed text is not the box's Value until the box loses focus.
                numTmaGain.Value = decimal.Parse(numTmaGain.Text);
                // Assigning Value throws when the text is outside Minimum..Maximum or is not a
                // number, and the catch reports the range. The cast to byte drops any fraction.
                gain = (byte)numTmaGain.Value;
            }
            catch (Exception ex)
            {
                txtTmaReadout.Text = "Gain must be a number from " + numTmaGain.Minimum + " to " + numTmaGain.Maximum + ": " + ex.Message;
                return;
            }
            // The gain is read back right after it is set so the readout shows the value the
            // device reports.
            runTma(tmaProcedure("set gain " + gain, t => t.InvokeTMASetGain, nr => new TMADevice.tmaSetGainArgs(nr, gain)),
                tmaProcedure("get gain", t => t.InvokeTMAGetGain, nr => new TMADevice.tmaGetGainArgs(nr)));
        }

        private void btnTmaClearAlarms_Click(object sender, EventArgs e)
        {
            // The active alarms are read back after clearing so the readout shows what remains.
            runTma(tmaProcedure("clear active alarms", t => t.InvokeTMAClearActiveAlarms, nr => new TMADevice.tmaClearActiveAlarmsArgs(nr)),
                tmaProcedure("get active alarms", t => t.InvokeTMAGetActiveAlarms, nr => new TMADevice.tmaGetActiveAlarmsArgs(nr)));
        }

        private void btnTmaReadField_Click(object sender, EventArgs e)
        {
            Fields.enumFieldNo field = (Fields.enumFieldNo)cboTmaField.SelectedItem;
            // A single get of the chosen field; the value appears in the field list of the
            // readout.
            runTma(tmaProcedure("get " + field, t => t.InvokeTMAGetDeviceData, nr => new TMADevice.tmaGetDeviceDataArgs(nr, field)));
        }

        #endregion

        #region Configuration and firmware

        private SharedScript.ShareScriptArgs selectedDeviceArgs()
        {
            DUT dut = selectedItem<DUT>();
            if (dut == null)
            {
                lblConfigResult.Text = "Choose a RET in the plan tree first.";
                return null;
            }
            // The sub-unit is left empty because the configuration calls address the whole RET.
            return new SharedScript.ShareScriptArgs(selectedItem<RETSystem>(), dut.Information.DeviceID, string.Empty, new Global.TestResult(Global.TestResult.enumTestStatus.Pass));
        }

        /// <summary>
        /// Shows the antenna configuration last read from the chosen RET.
        /// </summary>
        private void showAntConfig(Global.TestResult result)
        {
            // The configuration shown is the one held by the DUT selected when done runs.
            lblConfigResult.Text = result.ConvertStatusToString() + " " + result.results;
            AntConfigData data = selectedItem<DUT>().Information.AntennaConfigData;
            txtAntModel.Text = data.AntModel;
            gridBusMap.Rows.Clear();
            foreach (BusMap map in data.AISGBusMap)
                gridBusMap.Rows.Add(map.AISGPortNum.ToString(), map.ProtocolMode.ToString(), new string(map.DriveRodID.ToArray()));
        }

        private void btnConfigRead_Click(object sender, EventArgs e)
        {
            SharedScript.ShareScriptArgs args = selectedDeviceArgs();
            if (args == null)
                return;
            CSLog.Output.LogTest.Init("Read antenna configuration");
            // The read runs on the worker inside a LogTest Init/Done pair, like the scripts run
            // from the Command tab.
            runOnWorker(() => SharedScript.GetCRETAntennaConfigData(new List<object> { args }), result =>
            {
                CSLog.Output.LogTest.Done();
                showAntConfig(result);
            });
        }

        /// <summary>
        /// Formats the antenna model and bus map into the payload of the write, writes it, after
        /// unlocking factory mode when asked, and reads the configuration back.
        /// </summary>
        private void btnConfigWrite_Click(object sender, EventArgs e)
        {
            SharedScript.ShareScriptArgs args = selectedDeviceArgs();
            if (args == null)
                return;
            AntConfigData data = new AntConfigData();
            data.AntModel = txtAntModel.Text;
            try
            {
                foreach (DataGridViewRow row in gridBusMap.Rows)
                {
                    // The grid's blank row for new entries is not part of the map.
                    if (row.IsNewRow)
                        continue;
                    BusMap map = new BusMap();
                    map.AISGPortNum = Convert.ToByte(row.Cells[0].Value);
                    // Enum.Parse is case-sensitive here, so the text must match a member name of
                    // enumProtocolMode or its number. A bad port number or mode aborts the whole
                    // write before anything is queued.
                    map.ProtocolMode = (enumProtocolMode)Enum.Parse(typeof(enumProtocolMode), Convert.ToString(row.Cells[1].Value));
                    foreach (char rodId in Convert.ToString(row.Cells[2].Value))
                        map.DriveRodID.Add(rodId);
                    data.AISGBusMap.Add(map);
                }
            }
            catch (Exception ex)
            {
                lblConfigResult.Text = "Bus map: " + ex.Message;
                return;
            }
            // The payload is built on the UI thread. Only the byte array and the other captured
            // values reach the worker.
            byte[] payload = Utils.FormatAntConfigData(data);
            bool unlock = chkUnlock.Checked;
            DUT dut = selectedItem<DUT>();
            CSLog.Output.LogTest.Init("Write antenna configuration");
            runOnWorker(() =>
            {
                List<object> scriptArgs = new List<object> { args };
                // When unlocking is asked for, it happens first and its result starts the combined
                // result; otherwise the combined result starts as Pass.
                Global.TestResult result = unlock ? SharedScript.UnlockFactoryMode(scriptArgs) : new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
                // The set script takes its data from the DUT's DeliveryParam, so it is assigned on
                // the worker just before the set. The read after it refreshes what showAntConfig
                // shows.
                dut.DeliveryParam = payload;
                result.UpdateResult(SharedScript.SetCRETAntennaConfigData(scriptArgs));
                result.UpdateResult(SharedScript.GetCRETAntennaConfigData(scriptArgs));
                return result;
            }, result =>
            {
                CSLog.Output.LogTest.Done();
                showAntConfig(result);
            });
        }

        private void btnBrowseFirmware_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    txtFirmware.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Downloads the file to the chosen device. The download stops the poller, so it is started
        /// again afterwards.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            DUT dut = selectedItem<DUT>();
            byte[] firmware;
            try
            {
                // The file is read before the device check, so a missing file is reported first.
                firmware = System.IO.File.ReadAllBytes(txtFirmware.Text);
            }
            catch (Exception ex)
            {
                lblConfigResult.Text = "Cannot read the firmware file: " + ex.Message;
                return;
            }
            if (dut == null)
            {
                lblConfigResult.Text = "Choose a device in the plan tree first.";
                return;
            }
            Global.TestResult downloadResult = new Global.TestResult(Global.TestResult.enumTestStatus.Pass);
            AISGTask task = new AISGTask();
            task.ClassName = typeof(SharedScript);
            task.MethodName = "aisg20Download";
            // Download uses its own AISG20DownloadArgs, not ShareScriptArgs, which is why the
            // constructor keeps it out of cboScript.
            task.Args = new List<object> { new SharedScript.AISG20DownloadArgs(dut.Information.DeviceID, firmware, ref downloadResult) };
            CSLog.Output.LogTest.Init("Firmware download " + txtFirmware.Text);
            runTask(task, result =>
            {
                CSLog.Output.LogTest.Done();
                lblConfigResult.Text = "Download: " + result.ConvertStatusToString() + " " + result.results;
                // The poller is restarted whatever the download result was.
                AISGPoller.getSharedInstance().run();
            });
        }

        #endregion

        #region Test run

        /// <summary>
        /// Set by Pause. The timer keeps ticking while paused, but each tick returns at once.
        /// </summary>
        private bool runPaused;
        /// <summary>
        /// Set by Stop, or by a tick that finds nothing left to test; finishRun clears it.
        /// </summary>
        private bool stopRequested;
        /// <summary>
        /// True while a tick is inside the plan's run calls. Stop uses it to leave finishRun to the
        /// end of that tick.
        /// </summary>
        private bool inRunTick;
        /// <summary>
        /// Each DUT's TestedMovements count as of the last tick, used to see which DUTs moved since
        /// then.
        /// </summary>
        private Dictionary<DUT, int> testedMovements = new Dictionary<DUT, int>();

        /// <summary>
        /// The run methods as the plan dispatches them; WAIVE and TILTTEST are queued under the
        /// name as given, which is the name of the script.
        /// </summary>
        private static readonly string[] runMethods = { "Waive", "TiltTest", "MULTIMULTITILTTEST", "MULTISINGLETILTTEST" };

        /// <summary>
        /// The header row of the report CSV, written before the system and sub-unit rows.
        /// </summary>
        private static readonly string[] reportColumns = { "Name", "RET model", "Antenna model", "HW", "SW", "AISG mode", "Method", "Total movements",
            "Tested movements", "Selected", "Test", "Failures", "Max failures", "Latest failure", "Status" };

        /// <summary>
        /// The test parameters in the grid, for the product of the given system.
        /// </summary>
        private Global.GlobalSettings.TestParameters readParameters(RETSystem sys)
        {
            Global.GlobalSettings.TestParameters parameters = new Global.GlobalSettings.TestParameters();
            foreach (DataGridViewRow row in gridParams.Rows)
            {
                // Grid rows are found by field name, which is how the constructor built them.
                // Convert.ChangeType with the invariant culture parses "0.5" for a double and
                // throws on text that does not fit the field type.
                FieldInfo field = typeof(Global.GlobalSettings.TestParameters).GetField((string)row.Cells[0].Value);
                field.SetValue(parameters, Convert.ChangeType(Convert.ToString(row.Cells[1].Value), field.FieldType, CultureInfo.InvariantCulture));
            }
            string method = runMethods.FirstOrDefault(m => string.Equals(m, parameters.MethodName, StringComparison.OrdinalIgnoreCase));
            if (method == null)
                throw new ArgumentException("MethodName must be one of " + string.Join(", ", runMethods));
            parameters.MethodName = method;
            // ProdName comes from the system, so the same grid gives each product its own saved
            // entry.
            parameters.ProdName = sys.Ret_Model;
            return parameters;
        }

        /// <summary>
        /// Sets the parameters on all systems, or on the chosen one, and keeps them for their
        /// product. The other systems are not selected for the run.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            RETSystem chosen = selectedItem<RETSystem>();
            try
            {
                foreach (RETSystem sys in Global.TiltTestPlanDoc.RETSystemList)
                {
                    // With "all systems" unchecked, only the system of the selected node gets
                    // parameters. With nothing selected, no system does, and all of them are
                    // deselected.
                    bool apply = chkAllSystems.Checked || sys == chosen;
                    if (apply)
                    {
                        Global.GlobalSettings.TestParameters parameters = readParameters(sys);
                        sys.SetupParameter(parameters);
                        // Keeps one saved entry per product: an older entry with the same ProdName
                        // is replaced.
                        Global.globalSettings.TestParameterList.RemoveAll(p => p.ProdName == parameters.ProdName);
                        Global.globalSettings.TestParameterList.Add(parameters);
                    }
                    sys.Selected = apply;
                }
                lblRunStatus.Text = "Parameters applied";
            }
            catch (Exception ex)
            {
                // A parse error stops the loop. Systems already handled keep their new parameters
                // and selection, and the rest stay as they were.
                lblRunStatus.Text = "Parameters: " + ex.Message;
            }
            refreshPlanTree();
        }

        private void setRunning(bool running)
        {
            // During a run only the Test tab stays usable. Start stays enabled while paused so it
            // can resume.
            foreach (TabPage page in tabJobs.TabPages)
                page.Enabled = !running || page == tabTest;
            btnStart.Enabled = !running || runPaused;
            btnApply.Enabled = !running;
            btnSave.Enabled = !running;
            btnPause.Enabled = running && !runPaused;
            btnStop.Enabled = running;
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Only a fresh run sets up the test sequences, start time, folder and log; a resume
            // after Pause skips all of this.
            if (!Global.IsRunning)
            {
                foreach (RETSystem sys in Global.TiltTestPlanDoc.RETSystemList)
                    sys.InitTestSequence();
                Global.TiltTestPlanDoc.TestStartTime = DateTime.Now;
                testedMovements.Clear();
                Global.globalSettings.ReportSavePath = txtReportFolder.Text;
                Directory.CreateDirectory(txtReportFolder.Text);
                Global.ChamberTemp = txtChamberTemp.Text;
                // Failures are only reported between Init and Done.
                CSLog.Output.LogTest.Init("Tilt test");
                // IsRunning stays true through pauses and is cleared only in finishRun.
                Global.IsRunning = true;
            }
            runPaused = false;
            Global.TestPause = false;
            lblRunStatus.Text = "Running";
            setRunning(true);
            tmrRun.Start();
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            runPaused = true;
            Global.TestPause = true;
            lblRunStatus.Text = "Paused";
            setRunning(true);
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            stopRequested = true;
            // During a tick the plan's methods pump messages, so this click can arrive inside one.
            // finishRun is then left to the end of that tick, and the tick ends the run.
            if (!inRunTick)
                finishRun();
        }

        /// <summary>
        /// One pass of the run: every active sub-unit, or the single one, makes its next step
        /// until no system has a sub-unit left to test.
        /// </summary>
        private void tmrRun_Tick(object sender, EventArgs e)
        {
            // Guards against re-entry, because a tick can fire while the previous one pumps
            // messages.
            if (inRunTick || runPaused || stopRequested)
                return;
            inRunTick = true;
            try
            {
                // When no system has anything left to test, the run ends through the same path as
                // Stop.
                if (Global.TiltTestPlanDoc.RETSystemList.Any(sys => sys.HasDUTNeedToBeTested))
                {
                    if (rbOneByOne.Checked)
                        Global.TiltTestPlanDoc.RunTestOneByOne();
                    else
                        Global.TiltTestPlanDoc.RunTest();
                    foreach (RETSystem sys in Global.TiltTestPlanDoc.RETSystemList)
                    {
                        foreach (DUT dut in sys.DUTs)
                        {
                            int tested;
                            // TryGetValue leaves tested at 0 for a DUT not yet seen. A DUT at 3
                            // movements last tick and 4 now has its sequence updated, and 4 is
                            // stored for the next tick.
                            testedMovements.TryGetValue(dut, out tested);
                            if (dut.TestedMovements != tested)
                                sys.UpdateSubunitTestSequence(dut);
                            testedMovements[dut] = dut.TestedMovements;
                        }
                    }
                    refreshPlanTree();
                }
                else
                    stopRequested = true;
            }
            finally
            {
                // inRunTick is cleared even when the plan throws, so later ticks and Stop are not
                // blocked.
                inRunTick = false;
            }
            if (stopRequested)
                finishRun();
        }

        /// <summary>
        /// Ends the run: moves still running are completed when it was stopped, the sub-units go
        /// to their end positions, and the records of the run are kept.
        /// </summary>
        private void finishRun()
        {
            tmrRun.Stop();
            TiltTestPlanDocument plan = Global.TiltTestPlanDoc;
            // Moves still in progress are completed before the sub-units are sent to their end
            // positions.
            plan.CompleteMoving();
            foreach (RETSystem sys in plan.RETSystemList)
            {
                foreach (DUT dut in sys.DUTs)
                    dut.MoveSubunitsToEndPosition(sys);
                // The temporary records of the run are moved into the kept lists, which
                // btnSave_Click writes out.
                sys.TestRecords.AddRange(sys.TempTestRecords);
                sys.TempTestRecords.Clear();
                sys.TelemetryRecords.AddRange(sys.TempTelemetryRecords);
                sys.TempTelemetryRecords.Clear();
            }
            plan.TestEndTime = DateTime.Now;
            Global.IsRunning = false;
            runPaused = false;
            stopRequested = false;
            // Pairs with the Init done when the run was started.
            CSLog.Output.LogTest.Done();
            lblRunStatus.Text = "Run ended";
            setRunning(false);
            refreshPlanTree();
        }

        private static string csv(IEnumerable<object> values)
        {
            return string.Join(",", values.Select(value =>
            {
                string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                // A null gives an empty field. A field holding a comma, quote or line break is
                // quoted with its quotes doubled: a"b,c becomes "a""b,c".
                return text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
            }));
        }

        private static void writeRecords<T>(string path, IEnumerable<T> records)
        {
            // The columns are the public properties of T, the static element type, in one fixed
            // order that serves both the header and every row.
            PropertyInfo[] properties = typeof(T).GetProperties();
            List<string> lines = new List<string> { csv(properties.Select(p => p.Name)) };
            lines.AddRange(records.Select(record => csv(properties.Select(p => p.GetValue(record, null)))));
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Writes the report rows, the movement and telemetry records and the AISG trace into the
        /// report folder.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            string folder = txtReportFolder.Text;
            try
            {
                Directory.CreateDirectory(folder);
                Global.globalSettings.ReportSavePath = folder;
                // The timestamp in the file names makes each save write new files rather than
                // overwrite earlier ones.
                string stamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                IList<RETSystem> systems = Global.TiltTestPlanDoc.RETSystemList;
                List<string> report = new List<string> { csv(reportColumns) };
                foreach (RETSystem sys in systems)
                {
                    report.Add(csv(sys.GetSysReportRowData()));
                    foreach (DUT dut in sys.DUTs)
                        report.AddRange(dut.Subunits.Select(subunit => csv(dut.GetSubunitReportTestData(subunit))));
                }
                File.WriteAllLines(Path.Combine(folder, "Report_" + stamp + ".csv"), report);
                writeRecords(Path.Combine(folder, "TestRecords_" + stamp + ".csv"), systems.SelectMany(sys => sys.TestRecords));
                writeRecords(Path.Combine(folder, "TelemetryRecords_" + stamp + ".csv"), systems.SelectMany(sys => sys.TelemetryRecords));
                // Also saves the AISG trace; any failure in this try is shown in the status label.
                SharedScript.SaveAISGTrace();
                lblRunStatus.Text = "Saved to " + folder;
            }
            catch (Exception ex)
            {
                lblRunStatus.Text = "Cannot save to " + folder + ": " + ex.Message;
            }
        }

        #endregion

        #region NGCR2 models

        /// <summary>
        /// Edits made in the grid on the parts of a loaded model: the model, the INI section and
        /// key, and the new value. Edits on a controller part, a copy, are not kept.
        /// </summary>
        private List<Tuple<Ngcr2sModel, string, string, object>> ngcr2Edits = new List<Tuple<Ngcr2sModel, string, string, object>>();

        /// <summary>
        /// Keys that pgPart_PropertyValueChanged writes to the RET section. Other header keys go to
        /// Header, except SbtPort, which goes to Hardware.
        /// </summary>
        private static readonly string[] ngcr2RetKeys = { "ShipOffsetTilt", "PositionSensing", "RetMap", "SbtMap", "AilpMap", "CalPort", "BeamMaster", "AilpNumber", "HideRetArr", "cRETv2s_pn", "cRETv2s_type" };

        private void btnBrowseFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = txtFolder.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtFolder.Text = dialog.SelectedPath;
                    // Choosing a folder loads it at once.
                    btnLoadFolder.PerformClick();
                }
            }
        }

        private static void addNgcr2Parts(TreeNode node, Ngcr2sModel model)
        {
            // Each node's Tag is the part object itself, which tvNgcr2_AfterSelect puts in the
            // property grid.
            node.Nodes.Add("Header").Tag = model.Header;
            node.Nodes.Add("OEM").Tag = model.OEM;
            foreach (Ngcr2s_Band band in model.Bands)
                node.Nodes.Add("Band " + band.BandNumber).Tag = band;
        }

        /// <summary>
        /// Lists the models of the folder by antenna model, each with its header, OEM data, bands
        /// and the per-controller parts that SplitToSubList makes of it.
        /// </summary>
        private void btnLoadFolder_Click(object sender, EventArgs e)
        {
            tvNgcr2.Nodes.Clear();
            pgPart.SelectedObject = null;
            ngcr2Edits.Clear();
            try
            {
                // A failed load is only logged. The tree is still built from whatever Ngcr2sFiles
                // holds afterwards.
                Global.ReadAllNgcr2sModels(txtFolder.Text);
            }
            catch (Exception ex)
            {
                CSLog.Output.WriteLine("Cannot load " + txtFolder.Text + ": " + ex.Message);
            }
            foreach (Ngcr2sModel model in Global.Ngcr2sFiles)
            {
                TreeNode modelNode = tvNgcr2.Nodes.Add(model.Header.AntennaModel);
                modelNode.Tag = model;
                addNgcr2Parts(modelNode, model);
                try
                {
                    // A model that cannot be split is logged and listed without controller parts,
                    // and the other models are still listed.
                    List<Ngcr2sModel> controllers = model.SplitToSubList();
                    for (int i = 0; i < controllers.Count; i++)
                        addNgcr2Parts(modelNode.Nodes.Add("Controller " + (i + 1) + " " + controllers[i].Header.cRETv2s_pn), controllers[i]);
                }
                catch (Exception ex)
                {
                    CSLog.Output.WriteLine(model.Header.AntennaModel + ": " + ex.Message);
                }
            }
            CSLog.Output.WriteLine(Global.Ngcr2sFiles.Count + " NGCR2 models in " + txtFolder.Text);
        }

        private void tvNgcr2_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A model node shows nothing in the grid; only its parts can be edited.
            pgPart.SelectedObject = e.Node.Tag is Ngcr2sModel ? null : e.Node.Tag;
        }

        private void pgPart_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            TreeNode node = tvNgcr2.SelectedNode;
            // Only direct children of a model node, meaning its header, OEM and bands, resolve to
            // a model here.
            Ngcr2sModel model = node == null || node.Parent == null ? null : node.Parent.Tag as Ngcr2sModel;
            if (model == null)
                return;
            string key = e.ChangedItem.PropertyDescriptor.Name;
            string section;
            if (node.Tag is Ngcr2s_Band)
                section = "Ngcr2s_Band" + ((Ngcr2s_Band)node.Tag).BandNumber;
            else if (node.Tag is Ngcr2s_OEM)
                section = "VINP";
            else if (key == "SbtPort")
                section = "Hardware";
            else
                section = ngcr2RetKeys.Contains(key) ? "RET" : "Header";
            // Every change is appended, even a repeat of the same key; all of them are written in
            // order on save.
            ngcr2Edits.Add(Tuple.Create(model, section, key, e.ChangedItem.Value));
        }

        private void btnSaveModel_Click(object sender, EventArgs e)
        {
            foreach (Tuple<Ngcr2sModel, string, string, object> edit in ngcr2Edits)
            {
                // A failed write is logged and the remaining edits are still tried.
                if (!ReadIni.WriteNGCRDataToFile(edit.Item2, edit.Item3, edit.Item4, edit.Item1.IniFile))
                    CSLog.Output.WriteLine("Cannot write " + edit.Item3 + " to " + edit.Item1.IniFile);
            }
            // The count is of all edits tried, including any that failed, and the list is cleared
            // either way.
            CSLog.Output.WriteLine(ngcr2Edits.Count + " changes saved");
            ngcr2Edits.Clear();
        }

        #endregion
    }
}
