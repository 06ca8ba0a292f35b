namespace Swap_Configuration
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.splitMain = new System.Windows.Forms.SplitContainer();
            this.splitWork = new System.Windows.Forms.SplitContainer();
            this.tvPlan = new System.Windows.Forms.TreeView();
            this.tabJobs = new System.Windows.Forms.TabControl();
            this.splitLogs = new System.Windows.Forms.SplitContainer();
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.txtAISG = new System.Windows.Forms.TextBox();
            this.tabBus = new System.Windows.Forms.TabPage();
            this.lblPort = new System.Windows.Forms.Label();
            this.cboPort = new System.Windows.Forms.ComboBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnScan = new System.Windows.Forms.Button();
            this.btnNewPlan = new System.Windows.Forms.Button();
            this.lvDevices = new System.Windows.Forms.ListView();
            this.tabCommand = new System.Windows.Forms.TabPage();
            this.lblScript = new System.Windows.Forms.Label();
            this.cboScript = new System.Windows.Forms.ComboBox();
            this.lblSubunit = new System.Windows.Forms.Label();
            this.cboSubunit = new System.Windows.Forms.ComboBox();
            this.lblField = new System.Windows.Forms.Label();
            this.cboField = new System.Windows.Forms.ComboBox();
            this.lblParam = new System.Windows.Forms.Label();
            this.txtParam = new System.Windows.Forms.TextBox();
            this.btnRun = new System.Windows.Forms.Button();
            this.lblResult = new System.Windows.Forms.Label();
            this.txtReadout = new System.Windows.Forms.TextBox();
            this.tabNgcr2 = new System.Windows.Forms.TabPage();
            this.lblFolder = new System.Windows.Forms.Label();
            this.txtFolder = new System.Windows.Forms.TextBox();
            this.btnBrowseFolder = new System.Windows.Forms.Button();
            this.btnLoadFolder = new System.Windows.Forms.Button();
            this.btnSaveModel = new System.Windows.Forms.Button();
            this.tvNgcr2 = new System.Windows.Forms.TreeView();
            this.pgPart = new System.Windows.Forms.PropertyGrid();
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.menuTools = new System.Windows.Forms.ToolStripMenuItem();
            this.menuComObjects = new System.Windows.Forms.ToolStripMenuItem();
            this.menuMain.SuspendLayout();
            this.tabTma = new System.Windows.Forms.TabPage();
            this.lblTma = new System.Windows.Forms.Label();
            this.cboTma = new System.Windows.Forms.ComboBox();
            this.lblTmaSubunit = new System.Windows.Forms.Label();
            this.cboTmaSubunit = new System.Windows.Forms.ComboBox();
            this.btnTmaRead = new System.Windows.Forms.Button();
            this.btnTmaClearAlarms = new System.Windows.Forms.Button();
            this.lblTmaMode = new System.Windows.Forms.Label();
            this.lblTmaGain = new System.Windows.Forms.Label();
            this.lblTmaField = new System.Windows.Forms.Label();
            this.cboTmaMode = new System.Windows.Forms.ComboBox();
            this.btnTmaSetMode = new System.Windows.Forms.Button();
            this.numTmaGain = new System.Windows.Forms.NumericUpDown();
            this.btnTmaSetGain = new System.Windows.Forms.Button();
            this.cboTmaField = new System.Windows.Forms.ComboBox();
            this.btnTmaReadField = new System.Windows.Forms.Button();
            this.txtTmaReadout = new System.Windows.Forms.TextBox();
            this.tabConfig = new System.Windows.Forms.TabPage();
            this.lblAntModel = new System.Windows.Forms.Label();
            this.txtAntModel = new System.Windows.Forms.TextBox();
            this.gridBusMap = new System.Windows.Forms.DataGridView();
            this.colPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colMode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colRodIds = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnConfigRead = new System.Windows.Forms.Button();
            this.chkUnlock = new System.Windows.Forms.CheckBox();
            this.btnConfigWrite = new System.Windows.Forms.Button();
            this.lblFirmware = new System.Windows.Forms.Label();
            this.txtFirmware = new System.Windows.Forms.TextBox();
            this.btnBrowseFirmware = new System.Windows.Forms.Button();
            this.btnDownload = new System.Windows.Forms.Button();
            this.lblConfigResult = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numTmaGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridBusMap)).BeginInit();
            this.tabTma.SuspendLayout();
            this.tabConfig.SuspendLayout();
            this.components = new System.ComponentModel.Container();
            this.tabTest = new System.Windows.Forms.TabPage();
            this.gridParams = new System.Windows.Forms.DataGridView();
            this.colParamName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colParamValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.chkAllSystems = new System.Windows.Forms.CheckBox();
            this.btnApply = new System.Windows.Forms.Button();
            this.rbAllAtOnce = new System.Windows.Forms.RadioButton();
            this.rbOneByOne = new System.Windows.Forms.RadioButton();
            this.lblReportFolder = new System.Windows.Forms.Label();
            this.txtReportFolder = new System.Windows.Forms.TextBox();
            this.lblChamberTemp = new System.Windows.Forms.Label();
            this.txtChamberTemp = new System.Windows.Forms.TextBox();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnPause = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.lblRunStatus = new System.Windows.Forms.Label();
            this.tmrRun = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gridParams)).BeginInit();
            this.tabTest.SuspendLayout();
            this.tabJobs.SuspendLayout();
            this.tabNgcr2.SuspendLayout();
            this.tabBus.SuspendLayout();
            this.tabCommand.SuspendLayout();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.splitWork.Panel1.SuspendLayout();
            this.splitWork.Panel2.SuspendLayout();
            this.splitWork.SuspendLayout();
            this.splitLogs.Panel1.SuspendLayout();
            this.splitLogs.Panel2.SuspendLayout();
            this.splitLogs.SuspendLayout();
            this.SuspendLayout();
            //
            // splitMain
            //
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.Name = "splitMain";
            this.splitMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitMain.Panel1.Controls.Add(this.splitWork);
            this.splitMain.Panel2.Controls.Add(this.splitLogs);
            this.splitMain.Size = new System.Drawing.Size(1184, 761);
            this.splitMain.SplitterDistance = 500;
            //
            // splitWork
            //
            this.splitWork.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitWork.Name = "splitWork";
            this.splitWork.Panel1.Controls.Add(this.tvPlan);
            this.splitWork.Panel2.Controls.Add(this.tabJobs);
            this.splitWork.Size = new System.Drawing.Size(1184, 500);
            this.splitWork.SplitterDistance = 420;
            //
            // tvPlan
            //
            this.tvPlan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvPlan.HideSelection = false;
            this.tvPlan.Name = "tvPlan";
            this.tvPlan.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvPlan_AfterSelect);
            //
            // tabJobs
            //
            this.tabJobs.Controls.Add(this.tabBus);
            this.tabJobs.Controls.Add(this.tabCommand);
            this.tabJobs.Controls.Add(this.tabTma);
            this.tabJobs.Controls.Add(this.tabConfig);
            this.tabJobs.Controls.Add(this.tabNgcr2);
            this.tabJobs.Controls.Add(this.tabTest);
            this.tabJobs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabJobs.Name = "tabJobs";
            this.tabJobs.Size = new System.Drawing.Size(760, 500);
            this.tabJobs.SelectedIndexChanged += new System.EventHandler(this.tabJobs_SelectedIndexChanged);
            //
            // tabBus
            //
            this.tabBus.Controls.Add(this.lblPort);
            this.tabBus.Controls.Add(this.cboPort);
            this.tabBus.Controls.Add(this.btnConnect);
            this.tabBus.Controls.Add(this.btnScan);
            this.tabBus.Controls.Add(this.btnNewPlan);
            this.tabBus.Controls.Add(this.lvDevices);
            this.tabBus.Name = "tabBus";
            this.tabBus.Size = new System.Drawing.Size(752, 474);
            this.tabBus.Text = "Bus";
            //
            // lblPort
            //
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(8, 12);
            this.lblPort.Name = "lblPort";
            this.lblPort.Text = "Port";
            //
            // cboPort
            //
            this.cboPort.Location = new System.Drawing.Point(48, 8);
            this.cboPort.Name = "cboPort";
            this.cboPort.Size = new System.Drawing.Size(200, 21);
            //
            // btnConnect
            //
            this.btnConnect.Location = new System.Drawing.Point(256, 7);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(90, 23);
            this.btnConnect.Text = "Connect";
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            //
            // btnScan
            //
            this.btnScan.Location = new System.Drawing.Point(352, 7);
            this.btnScan.Name = "btnScan";
            this.btnScan.Size = new System.Drawing.Size(90, 23);
            this.btnScan.Text = "Scan";
            this.btnScan.Click += new System.EventHandler(this.btnScan_Click);
            //
            // btnNewPlan
            //
            this.btnNewPlan.Location = new System.Drawing.Point(448, 7);
            this.btnNewPlan.Name = "btnNewPlan";
            this.btnNewPlan.Size = new System.Drawing.Size(90, 23);
            this.btnNewPlan.Text = "New plan";
            this.btnNewPlan.Click += new System.EventHandler(this.btnNewPlan_Click);
            //
            // lvDevices
            //
            this.lvDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lvDevices.Columns.Add("Unique ID", 120);
            this.lvDevices.Columns.Add("Type", 100);
            this.lvDevices.Columns.Add("Address", 60);
            this.lvDevices.Columns.Add("Product", 100);
            this.lvDevices.Columns.Add("Serial", 100);
            this.lvDevices.Columns.Add("HW", 60);
            this.lvDevices.Columns.Add("SW", 60);
            this.lvDevices.FullRowSelect = true;
            this.lvDevices.Location = new System.Drawing.Point(8, 40);
            this.lvDevices.Name = "lvDevices";
            this.lvDevices.Size = new System.Drawing.Size(740, 420);
            this.lvDevices.View = System.Windows.Forms.View.Details;
            //
            // tabCommand
            //
            this.tabCommand.Controls.Add(this.lblScript);
            this.tabCommand.Controls.Add(this.cboScript);
            this.tabCommand.Controls.Add(this.lblSubunit);
            this.tabCommand.Controls.Add(this.cboSubunit);
            this.tabCommand.Controls.Add(this.lblField);
            this.tabCommand.Controls.Add(this.cboField);
            this.tabCommand.Controls.Add(this.lblParam);
            this.tabCommand.Controls.Add(this.txtParam);
            this.tabCommand.Controls.Add(this.btnRun);
            this.tabCommand.Controls.Add(this.lblResult);
            this.tabCommand.Controls.Add(this.txtReadout);
            this.tabCommand.Name = "tabCommand";
            this.tabCommand.Size = new System.Drawing.Size(752, 474);
            this.tabCommand.Text = "Command";
            //
            // lblScript
            //
            this.lblScript.AutoSize = true;
            this.lblScript.Location = new System.Drawing.Point(8, 12);
            this.lblScript.Name = "lblScript";
            this.lblScript.Text = "Script";
            //
            // cboScript
            //
            this.cboScript.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboScript.Location = new System.Drawing.Point(120, 8);
            this.cboScript.MaxDropDownItems = 30;
            this.cboScript.Name = "cboScript";
            this.cboScript.Size = new System.Drawing.Size(320, 21);
            //
            // lblSubunit
            //
            this.lblSubunit.AutoSize = true;
            this.lblSubunit.Location = new System.Drawing.Point(8, 40);
            this.lblSubunit.Name = "lblSubunit";
            this.lblSubunit.Text = "Subunit";
            //
            // cboSubunit
            //
            this.cboSubunit.Location = new System.Drawing.Point(120, 36);
            this.cboSubunit.Name = "cboSubunit";
            this.cboSubunit.Size = new System.Drawing.Size(120, 21);
            //
            // lblField
            //
            this.lblField.AutoSize = true;
            this.lblField.Location = new System.Drawing.Point(8, 68);
            this.lblField.Name = "lblField";
            this.lblField.Text = "Field number";
            //
            // cboField
            //
            this.cboField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboField.Location = new System.Drawing.Point(120, 64);
            this.cboField.Name = "cboField";
            this.cboField.Size = new System.Drawing.Size(200, 21);
            //
            // lblParam
            //
            this.lblParam.AutoSize = true;
            this.lblParam.Location = new System.Drawing.Point(8, 96);
            this.lblParam.Name = "lblParam";
            this.lblParam.Text = "Parameters (hex)";
            //
            // txtParam
            //
            this.txtParam.Location = new System.Drawing.Point(120, 92);
            this.txtParam.Name = "txtParam";
            this.txtParam.Size = new System.Drawing.Size(320, 20);
            //
            // btnRun
            //
            this.btnRun.Location = new System.Drawing.Point(448, 91);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(90, 23);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            //
            // lblResult
            //
            this.lblResult.AutoSize = true;
            this.lblResult.Location = new System.Drawing.Point(8, 124);
            this.lblResult.Name = "lblResult";
            //
            // txtReadout
            //
            this.txtReadout.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtReadout.Location = new System.Drawing.Point(8, 148);
            this.txtReadout.Multiline = true;
            this.txtReadout.Name = "txtReadout";
            this.txtReadout.ReadOnly = true;
            this.txtReadout.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtReadout.Size = new System.Drawing.Size(740, 312);
            this.txtReadout.WordWrap = false;
            //
            // tabTma
            //
            this.tabTma.Controls.Add(this.lblTma);
            this.tabTma.Controls.Add(this.cboTma);
            this.tabTma.Controls.Add(this.lblTmaSubunit);
            this.tabTma.Controls.Add(this.cboTmaSubunit);
            this.tabTma.Controls.Add(this.btnTmaRead);
            this.tabTma.Controls.Add(this.btnTmaClearAlarms);
            this.tabTma.Controls.Add(this.lblTmaMode);
            this.tabTma.Controls.Add(this.lblTmaGain);
            this.tabTma.Controls.Add(this.lblTmaField);
            this.tabTma.Controls.Add(this.cboTmaMode);
            this.tabTma.Controls.Add(this.btnTmaSetMode);
            this.tabTma.Controls.Add(this.numTmaGain);
            this.tabTma.Controls.Add(this.btnTmaSetGain);
            this.tabTma.Controls.Add(this.cboTmaField);
            this.tabTma.Controls.Add(this.btnTmaReadField);
            this.tabTma.Controls.Add(this.txtTmaReadout);
            this.tabTma.Name = "tabTma";
            this.tabTma.Size = new System.Drawing.Size(752, 474);
            this.tabTma.Text = "TMA";
            //
            // lblTma
            //
            this.lblTma.AutoSize = true;
            this.lblTma.Location = new System.Drawing.Point(8, 12);
            this.lblTma.Name = "lblTma";
            this.lblTma.Text = "TMA";
            //
            // cboTma
            //
            this.cboTma.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTma.Location = new System.Drawing.Point(80, 8);
            this.cboTma.Name = "cboTma";
            this.cboTma.Size = new System.Drawing.Size(200, 21);
            this.cboTma.SelectedIndexChanged += new System.EventHandler(this.cboTma_SelectedIndexChanged);
            //
            // lblTmaSubunit
            //
            this.lblTmaSubunit.AutoSize = true;
            this.lblTmaSubunit.Location = new System.Drawing.Point(296, 12);
            this.lblTmaSubunit.Name = "lblTmaSubunit";
            this.lblTmaSubunit.Text = "Subunit";
            //
            // cboTmaSubunit
            //
            this.cboTmaSubunit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTmaSubunit.Location = new System.Drawing.Point(352, 8);
            this.cboTmaSubunit.Name = "cboTmaSubunit";
            this.cboTmaSubunit.Size = new System.Drawing.Size(80, 21);
            //
            // btnTmaRead
            //
            this.btnTmaRead.Location = new System.Drawing.Point(448, 7);
            this.btnTmaRead.Name = "btnTmaRead";
            this.btnTmaRead.Size = new System.Drawing.Size(90, 23);
            this.btnTmaRead.Text = "Read";
            this.btnTmaRead.Click += new System.EventHandler(this.btnTmaRead_Click);
            //
            // btnTmaClearAlarms
            //
            this.btnTmaClearAlarms.Location = new System.Drawing.Point(544, 7);
            this.btnTmaClearAlarms.Name = "btnTmaClearAlarms";
            this.btnTmaClearAlarms.Size = new System.Drawing.Size(110, 23);
            this.btnTmaClearAlarms.Text = "Clear alarms";
            this.btnTmaClearAlarms.Click += new System.EventHandler(this.btnTmaClearAlarms_Click);
            //
            // lblTmaMode
            //
            this.lblTmaMode.AutoSize = true;
            this.lblTmaMode.Location = new System.Drawing.Point(8, 44);
            this.lblTmaMode.Name = "lblTmaMode";
            this.lblTmaMode.Text = "Mode";
            //
            // lblTmaGain
            //
            this.lblTmaGain.AutoSize = true;
            this.lblTmaGain.Location = new System.Drawing.Point(8, 76);
            this.lblTmaGain.Name = "lblTmaGain";
            this.lblTmaGain.Text = "Gain";
            //
            // lblTmaField
            //
            this.lblTmaField.AutoSize = true;
            this.lblTmaField.Location = new System.Drawing.Point(8, 108);
            this.lblTmaField.Name = "lblTmaField";
            this.lblTmaField.Text = "Field";
            //
            // cboTmaMode
            //
            this.cboTmaMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTmaMode.Location = new System.Drawing.Point(80, 40);
            this.cboTmaMode.Name = "cboTmaMode";
            this.cboTmaMode.Size = new System.Drawing.Size(200, 21);
            //
            // btnTmaSetMode
            //
            this.btnTmaSetMode.Location = new System.Drawing.Point(296, 39);
            this.btnTmaSetMode.Name = "btnTmaSetMode";
            this.btnTmaSetMode.Size = new System.Drawing.Size(90, 23);
            this.btnTmaSetMode.Text = "Set mode";
            this.btnTmaSetMode.Click += new System.EventHandler(this.btnTmaSetMode_Click);
            //
            // numTmaGain
            //
            this.numTmaGain.Location = new System.Drawing.Point(80, 72);
            this.numTmaGain.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numTmaGain.Name = "numTmaGain";
            this.numTmaGain.Size = new System.Drawing.Size(200, 20);
            //
            // btnTmaSetGain
            //
            this.btnTmaSetGain.Location = new System.Drawing.Point(296, 71);
            this.btnTmaSetGain.Name = "btnTmaSetGain";
            this.btnTmaSetGain.Size = new System.Drawing.Size(90, 23);
            this.btnTmaSetGain.Text = "Set gain";
            this.btnTmaSetGain.Click += new System.EventHandler(this.btnTmaSetGain_Click);
            //
            // cboTmaField
            //
            this.cboTmaField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTmaField.Location = new System.Drawing.Point(80, 104);
            this.cboTmaField.Name = "cboTmaField";
            this.cboTmaField.Size = new System.Drawing.Size(200, 21);
            //
            // btnTmaReadField
            //
            this.btnTmaReadField.Location = new System.Drawing.Point(296, 103);
            this.btnTmaReadField.Name = "btnTmaReadField";
            this.btnTmaReadField.Size = new System.Drawing.Size(90, 23);
            this.btnTmaReadField.Text = "Read field";
            this.btnTmaReadField.Click += new System.EventHandler(this.btnTmaReadField_Click);
            //
            // txtTmaReadout
            //
            this.txtTmaReadout.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTmaReadout.Location = new System.Drawing.Point(8, 136);
            this.txtTmaReadout.Multiline = true;
            this.txtTmaReadout.Name = "txtTmaReadout";
            this.txtTmaReadout.ReadOnly = true;
            this.txtTmaReadout.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtTmaReadout.Size = new System.Drawing.Size(740, 324);
            //
            // tabConfig
            //
            this.tabConfig.Controls.Add(this.lblAntModel);
            this.tabConfig.Controls.Add(this.txtAntModel);
            this.tabConfig.Controls.Add(this.gridBusMap);
            this.tabConfig.Controls.Add(this.btnConfigRead);
            this.tabConfig.Controls.Add(this.chkUnlock);
            this.tabConfig.Controls.Add(this.btnConfigWrite);
            this.tabConfig.Controls.Add(this.lblFirmware);
            this.tabConfig.Controls.Add(this.txtFirmware);
            this.tabConfig.Controls.Add(this.btnBrowseFirmware);
            this.tabConfig.Controls.Add(this.btnDownload);
            this.tabConfig.Controls.Add(this.lblConfigResult);
            this.tabConfig.Name = "tabConfig";
            this.tabConfig.Size = new System.Drawing.Size(752, 474);
            this.tabConfig.Text = "Configuration";
            //
            // lblAntModel
            //
            this.lblAntModel.AutoSize = true;
            this.lblAntModel.Location = new System.Drawing.Point(8, 12);
            this.lblAntModel.Name = "lblAntModel";
            this.lblAntModel.Text = "Antenna model";
            //
            // txtAntModel
            //
            this.txtAntModel.Location = new System.Drawing.Point(104, 8);
            this.txtAntModel.Name = "txtAntModel";
            this.txtAntModel.Size = new System.Drawing.Size(240, 20);
            //
            // gridBusMap
            //
            this.gridBusMap.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.colPort, this.colMode, this.colRodIds });
            this.gridBusMap.Location = new System.Drawing.Point(8, 40);
            this.gridBusMap.Name = "gridBusMap";
            this.gridBusMap.Size = new System.Drawing.Size(440, 200);
            //
            // colPort
            //
            this.colPort.HeaderText = "AISG port";
            this.colPort.Name = "colPort";
            //
            // colMode
            //
            this.colMode.HeaderText = "Protocol mode";
            this.colMode.Name = "colMode";
            this.colMode.Width = 140;
            //
            // colRodIds
            //
            this.colRodIds.HeaderText = "Drive rod IDs";
            this.colRodIds.Name = "colRodIds";
            //
            // btnConfigRead
            //
            this.btnConfigRead.Location = new System.Drawing.Point(456, 7);
            this.btnConfigRead.Name = "btnConfigRead";
            this.btnConfigRead.Size = new System.Drawing.Size(90, 23);
            this.btnConfigRead.Text = "Read";
            this.btnConfigRead.Click += new System.EventHandler(this.btnConfigRead_Click);
            //
            // chkUnlock
            //
            this.chkUnlock.AutoSize = true;
            this.chkUnlock.Checked = true;
            this.chkUnlock.Location = new System.Drawing.Point(456, 42);
            this.chkUnlock.Name = "chkUnlock";
            this.chkUnlock.Text = "Unlock factory mode first";
            //
            // btnConfigWrite
            //
            this.btnConfigWrite.Location = new System.Drawing.Point(456, 67);
            this.btnConfigWrite.Name = "btnConfigWrite";
            this.btnConfigWrite.Size = new System.Drawing.Size(90, 23);
            this.btnConfigWrite.Text = "Write";
            this.btnConfigWrite.Click += new System.EventHandler(this.btnConfigWrite_Click);
            //
            // lblFirmware
            //
            this.lblFirmware.AutoSize = true;
            this.lblFirmware.Location = new System.Drawing.Point(8, 256);
            this.lblFirmware.Name = "lblFirmware";
            this.lblFirmware.Text = "Firmware";
            //
            // txtFirmware
            //
            this.txtFirmware.Location = new System.Drawing.Point(104, 252);
            this.txtFirmware.Name = "txtFirmware";
            this.txtFirmware.Size = new System.Drawing.Size(300, 20);
            //
            // btnBrowseFirmware
            //
            this.btnBrowseFirmware.Location = new System.Drawing.Point(408, 251);
            this.btnBrowseFirmware.Name = "btnBrowseFirmware";
            this.btnBrowseFirmware.Size = new System.Drawing.Size(30, 23);
            this.btnBrowseFirmware.Text = "...";
            this.btnBrowseFirmware.Click += new System.EventHandler(this.btnBrowseFirmware_Click);
            //
            // btnDownload
            //
            this.btnDownload.Location = new System.Drawing.Point(456, 251);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(90, 23);
            this.btnDownload.Text = "Download";
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            //
            // lblConfigResult
            //
            this.lblConfigResult.AutoSize = true;
            this.lblConfigResult.Location = new System.Drawing.Point(8, 288);
            this.lblConfigResult.Name = "lblConfigResult";
            //
            // tabTest
            //
            this.tabTest.Controls.Add(this.gridParams);
            this.tabTest.Controls.Add(this.chkAllSystems);
            this.tabTest.Controls.Add(this.btnApply);
            this.tabTest.Controls.Add(this.rbAllAtOnce);
            this.tabTest.Controls.Add(this.rbOneByOne);
            this.tabTest.Controls.Add(this.lblReportFolder);
            this.tabTest.Controls.Add(this.txtReportFolder);
            this.tabTest.Controls.Add(this.lblChamberTemp);
            this.tabTest.Controls.Add(this.txtChamberTemp);
            this.tabTest.Controls.Add(this.btnStart);
            this.tabTest.Controls.Add(this.btnPause);
            this.tabTest.Controls.Add(this.btnStop);
            this.tabTest.Controls.Add(this.btnSave);
            this.tabTest.Controls.Add(this.lblRunStatus);
            this.tabTest.Name = "tabTest";
            this.tabTest.Size = new System.Drawing.Size(752, 474);
            this.tabTest.Text = "Test";
            //
            // gridParams
            //
            this.gridParams.AllowUserToAddRows = false;
            this.gridParams.AllowUserToDeleteRows = false;
            this.gridParams.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.gridParams.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.colParamName, this.colParamValue });
            this.gridParams.Location = new System.Drawing.Point(8, 8);
            this.gridParams.Name = "gridParams";
            this.gridParams.RowHeadersVisible = false;
            this.gridParams.Size = new System.Drawing.Size(360, 452);
            //
            // colParamName
            //
            this.colParamName.HeaderText = "Parameter";
            this.colParamName.Name = "colParamName";
            this.colParamName.ReadOnly = true;
            this.colParamName.Width = 160;
            //
            // colParamValue
            //
            this.colParamValue.HeaderText = "Value";
            this.colParamValue.Name = "colParamValue";
            this.colParamValue.Width = 180;
            //
            // chkAllSystems
            //
            this.chkAllSystems.AutoSize = true;
            this.chkAllSystems.Checked = true;
            this.chkAllSystems.Location = new System.Drawing.Point(380, 12);
            this.chkAllSystems.Name = "chkAllSystems";
            this.chkAllSystems.Text = "All systems (else the chosen one)";
            //
            // btnApply
            //
            this.btnApply.Location = new System.Drawing.Point(380, 36);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(90, 23);
            this.btnApply.Text = "Apply";
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            //
            // rbAllAtOnce
            //
            this.rbAllAtOnce.AutoSize = true;
            this.rbAllAtOnce.Checked = true;
            this.rbAllAtOnce.Location = new System.Drawing.Point(380, 72);
            this.rbAllAtOnce.Name = "rbAllAtOnce";
            this.rbAllAtOnce.Text = "All at once";
            //
            // rbOneByOne
            //
            this.rbOneByOne.AutoSize = true;
            this.rbOneByOne.Location = new System.Drawing.Point(480, 72);
            this.rbOneByOne.Name = "rbOneByOne";
            this.rbOneByOne.Text = "One by one";
            //
            // lblReportFolder
            //
            this.lblReportFolder.AutoSize = true;
            this.lblReportFolder.Location = new System.Drawing.Point(380, 104);
            this.lblReportFolder.Name = "lblReportFolder";
            this.lblReportFolder.Text = "Report folder";
            //
            // txtReportFolder
            //
            this.txtReportFolder.Location = new System.Drawing.Point(470, 100);
            this.txtReportFolder.Name = "txtReportFolder";
            this.txtReportFolder.Size = new System.Drawing.Size(270, 20);
            //
            // lblChamberTemp
            //
            this.lblChamberTemp.AutoSize = true;
            this.lblChamberTemp.Location = new System.Drawing.Point(380, 132);
            this.lblChamberTemp.Name = "lblChamberTemp";
            this.lblChamberTemp.Text = "Chamber temp";
            //
            // txtChamberTemp
            //
            this.txtChamberTemp.Location = new System.Drawing.Point(470, 128);
            this.txtChamberTemp.Name = "txtChamberTemp";
            this.txtChamberTemp.Size = new System.Drawing.Size(90, 20);
            //
            // btnStart
            //
            this.btnStart.Location = new System.Drawing.Point(380, 164);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(80, 23);
            this.btnStart.Text = "Start";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            //
            // btnPause
            //
            this.btnPause.Enabled = false;
            this.btnPause.Location = new System.Drawing.Point(466, 164);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(80, 23);
            this.btnPause.Text = "Pause";
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            //
            // btnStop
            //
            this.btnStop.Enabled = false;
            this.btnStop.Location = new System.Drawing.Point(552, 164);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(80, 23);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            //
            // btnSave
            //
            this.btnSave.Location = new System.Drawing.Point(638, 164);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(80, 23);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            //
            // lblRunStatus
            //
            this.lblRunStatus.AutoSize = true;
            this.lblRunStatus.Location = new System.Drawing.Point(380, 200);
            this.lblRunStatus.Name = "lblRunStatus";
            //
            // tmrRun
            //
            this.tmrRun.Interval = 200;
            this.tmrRun.Tick += new System.EventHandler(this.tmrRun_Tick);
            //
            // tabNgcr2
            //
            this.tabNgcr2.Controls.Add(this.lblFolder);
            this.tabNgcr2.Controls.Add(this.txtFolder);
            this.tabNgcr2.Controls.Add(this.btnBrowseFolder);
            this.tabNgcr2.Controls.Add(this.btnLoadFolder);
            this.tabNgcr2.Controls.Add(this.btnSaveModel);
            this.tabNgcr2.Controls.Add(this.tvNgcr2);
            this.tabNgcr2.Controls.Add(this.pgPart);
            this.tabNgcr2.Name = "tabNgcr2";
            this.tabNgcr2.Size = new System.Drawing.Size(752, 474);
            this.tabNgcr2.Text = "NGCR2";
            //
            // lblFolder
            //
            this.lblFolder.AutoSize = true;
            this.lblFolder.Location = new System.Drawing.Point(8, 12);
            this.lblFolder.Name = "lblFolder";
            this.lblFolder.Text = "Folder";
            //
            // txtFolder
            //
            this.txtFolder.Location = new System.Drawing.Point(56, 8);
            this.txtFolder.Name = "txtFolder";
            this.txtFolder.Size = new System.Drawing.Size(360, 20);
            //
            // btnBrowseFolder
            //
            this.btnBrowseFolder.Location = new System.Drawing.Point(420, 7);
            this.btnBrowseFolder.Name = "btnBrowseFolder";
            this.btnBrowseFolder.Size = new System.Drawing.Size(30, 23);
            this.btnBrowseFolder.Text = "...";
            this.btnBrowseFolder.Click += new System.EventHandler(this.btnBrowseFolder_Click);
            //
            // btnLoadFolder
            //
            this.btnLoadFolder.Location = new System.Drawing.Point(456, 7);
            this.btnLoadFolder.Name = "btnLoadFolder";
            this.btnLoadFolder.Size = new System.Drawing.Size(90, 23);
            this.btnLoadFolder.Text = "Load";
            this.btnLoadFolder.Click += new System.EventHandler(this.btnLoadFolder_Click);
            //
            // btnSaveModel
            //
            this.btnSaveModel.Location = new System.Drawing.Point(552, 7);
            this.btnSaveModel.Name = "btnSaveModel";
            this.btnSaveModel.Size = new System.Drawing.Size(90, 23);
            this.btnSaveModel.Text = "Save";
            this.btnSaveModel.Click += new System.EventHandler(this.btnSaveModel_Click);
            //
            // tvNgcr2
            //
            this.tvNgcr2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.tvNgcr2.HideSelection = false;
            this.tvNgcr2.Location = new System.Drawing.Point(8, 40);
            this.tvNgcr2.Name = "tvNgcr2";
            this.tvNgcr2.Size = new System.Drawing.Size(260, 420);
            this.tvNgcr2.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvNgcr2_AfterSelect);
            //
            // pgPart
            //
            this.pgPart.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pgPart.Location = new System.Drawing.Point(276, 40);
            this.pgPart.Name = "pgPart";
            this.pgPart.Size = new System.Drawing.Size(472, 420);
            this.pgPart.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgPart_PropertyValueChanged);
            //
            // splitLogs
            //
            this.splitLogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitLogs.Name = "splitLogs";
            this.splitLogs.Panel1.Controls.Add(this.txtOutput);
            this.splitLogs.Panel2.Controls.Add(this.txtAISG);
            this.splitLogs.Size = new System.Drawing.Size(1184, 257);
            this.splitLogs.SplitterDistance = 592;
            //
            // txtOutput
            //
            this.txtOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtOutput.Multiline = true;
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.ReadOnly = true;
            this.txtOutput.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtOutput.WordWrap = false;
            //
            // txtAISG
            //
            this.txtAISG.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtAISG.Multiline = true;
            this.txtAISG.Name = "txtAISG";
            this.txtAISG.ReadOnly = true;
            this.txtAISG.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtAISG.WordWrap = false;
            //
            // menuMain
            //
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuTools });
            this.menuMain.Name = "menuMain";
            //
            // menuTools
            //
            this.menuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.menuComObjects });
            this.menuTools.Name = "menuTools";
            this.menuTools.Text = "Tools";
            //
            // menuComObjects
            //
            this.menuComObjects.Name = "menuComObjects";
            this.menuComObjects.Text = "Running COM objects";
            this.menuComObjects.Click += new System.EventHandler(this.menuComObjects_Click);
            //
            // frmMain
            //
            this.ClientSize = new System.Drawing.Size(1184, 761);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.menuMain);
            this.MainMenuStrip = this.menuMain;
            this.Name = "frmMain";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.tabBus.ResumeLayout(false);
            this.tabBus.PerformLayout();
            this.tabCommand.ResumeLayout(false);
            this.tabCommand.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTmaGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridBusMap)).EndInit();
            this.tabTma.ResumeLayout(false);
            this.tabTma.PerformLayout();
            this.tabConfig.ResumeLayout(false);
            this.tabConfig.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridParams)).EndInit();
            this.tabTest.ResumeLayout(false);
            this.tabTest.PerformLayout();
            this.tabNgcr2.ResumeLayout(false);
            this.tabNgcr2.PerformLayout();
            this.tabJobs.ResumeLayout(false);
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            this.splitMain.ResumeLayout(false);
            this.splitWork.Panel1.ResumeLayout(false);
            this.splitWork.Panel2.ResumeLayout(false);
            this.splitWork.ResumeLayout(false);
            this.splitLogs.Panel1.ResumeLayout(false);
            this.splitLogs.Panel1.PerformLayout();
            this.splitLogs.Panel2.ResumeLayout(false);
            this.splitLogs.Panel2.PerformLayout();
            this.splitLogs.ResumeLayout(false);
            this.menuMain.ResumeLayout(false);
            this.menuMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuMain;
        private System.Windows.Forms.ToolStripMenuItem menuTools;
        private System.Windows.Forms.ToolStripMenuItem menuComObjects;
        private System.Windows.Forms.SplitContainer splitMain;
        private System.Windows.Forms.SplitContainer splitWork;
        private System.Windows.Forms.TreeView tvPlan;
        private System.Windows.Forms.TabControl tabJobs;
        private System.Windows.Forms.SplitContainer splitLogs;
        private System.Windows.Forms.TextBox txtOutput;
        private System.Windows.Forms.TextBox txtAISG;
        private System.Windows.Forms.TabPage tabBus;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.ComboBox cboPort;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Button btnScan;
        private System.Windows.Forms.Button btnNewPlan;
        private System.Windows.Forms.ListView lvDevices;
        private System.Windows.Forms.TabPage tabCommand;
        private System.Windows.Forms.Label lblScript;
        private System.Windows.Forms.ComboBox cboScript;
        private System.Windows.Forms.Label lblSubunit;
        private System.Windows.Forms.ComboBox cboSubunit;
        private System.Windows.Forms.Label lblField;
        private System.Windows.Forms.ComboBox cboField;
        private System.Windows.Forms.Label lblParam;
        private System.Windows.Forms.TextBox txtParam;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.Label lblResult;
        private System.Windows.Forms.TextBox txtReadout;
        private System.Windows.Forms.TabPage tabTma;
        private System.Windows.Forms.Label lblTma;
        private System.Windows.Forms.ComboBox cboTma;
        private System.Windows.Forms.Label lblTmaSubunit;
        private System.Windows.Forms.ComboBox cboTmaSubunit;
        private System.Windows.Forms.Button btnTmaRead;
        private System.Windows.Forms.Button btnTmaClearAlarms;
        private System.Windows.Forms.Label lblTmaMode;
        private System.Windows.Forms.Label lblTmaGain;
        private System.Windows.Forms.Label lblTmaField;
        private System.Windows.Forms.ComboBox cboTmaMode;
        private System.Windows.Forms.Button btnTmaSetMode;
        private System.Windows.Forms.NumericUpDown numTmaGain;
        private System.Windows.Forms.Button btnTmaSetGain;
        private System.Windows.Forms.ComboBox cboTmaField;
        private System.Windows.Forms.Button btnTmaReadField;
        private System.Windows.Forms.TextBox txtTmaReadout;
        private System.Windows.Forms.TabPage tabConfig;
        private System.Windows.Forms.Label lblAntModel;
        private System.Windows.Forms.TextBox txtAntModel;
        private System.Windows.Forms.DataGridView gridBusMap;
        private System.Windows.Forms.DataGridViewTextBoxColumn colPort;
        private System.Windows.Forms.DataGridViewTextBoxColumn colMode;
        private System.Windows.Forms.DataGridViewTextBoxColumn colRodIds;
        private System.Windows.Forms.Button btnConfigRead;
        private System.Windows.Forms.CheckBox chkUnlock;
        private System.Windows.Forms.Button btnConfigWrite;
        private System.Windows.Forms.Label lblFirmware;
        private System.Windows.Forms.TextBox txtFirmware;
        private System.Windows.Forms.Button btnBrowseFirmware;
        private System.Windows.Forms.Button btnDownload;
        private System.Windows.Forms.Label lblConfigResult;
        private System.Windows.Forms.TabPage tabNgcr2;
        private System.Windows.Forms.TabPage tabTest;
        private System.Windows.Forms.DataGridView gridParams;
        private System.Windows.Forms.DataGridViewTextBoxColumn colParamName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colParamValue;
        private System.Windows.Forms.CheckBox chkAllSystems;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.RadioButton rbAllAtOnce;
        private System.Windows.Forms.RadioButton rbOneByOne;
        private System.Windows.Forms.Label lblReportFolder;
        private System.Windows.Forms.TextBox txtReportFolder;
        private System.Windows.Forms.Label lblChamberTemp;
        private System.Windows.Forms.TextBox txtChamberTemp;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnPause;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Label lblRunStatus;
        private System.Windows.Forms.Timer tmrRun;
        private System.Windows.Forms.Label lblFolder;
        private System.Windows.Forms.TextBox txtFolder;
        private System.Windows.Forms.Button btnBrowseFolder;
        private System.Windows.Forms.Button btnLoadFolder;
        private System.Windows.Forms.Button btnSaveModel;
        private System.Windows.Forms.TreeView tvNgcr2;
        private System.Windows.Forms.PropertyGrid pgPart;
    }
}
