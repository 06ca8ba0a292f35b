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
            //
            // tabJobs
            //
            this.tabJobs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabJobs.Name = "tabJobs";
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
            // frmMain
            //
            this.ClientSize = new System.Drawing.Size(1184, 761);
            this.Controls.Add(this.splitMain);
            this.Name = "frmMain";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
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
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.SplitContainer splitMain;
        private System.Windows.Forms.SplitContainer splitWork;
        private System.Windows.Forms.TreeView tvPlan;
        private System.Windows.Forms.TabControl tabJobs;
        private System.Windows.Forms.SplitContainer splitLogs;
        private System.Windows.Forms.TextBox txtOutput;
        private System.Windows.Forms.TextBox txtAISG;
    }
}
