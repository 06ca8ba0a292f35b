using System;
using System.Windows.Forms;

namespace Swap_Configuration
{
    /// <summary>
    /// Main window: the test plan tree, one tab per job, and the Output and AISG logs.
    /// </summary>
    public partial class frmMain : Form
    {
        private TextboxTraceListener outputListener;
        private TextboxTraceListener aisgListener;

        public frmMain()
        {
            InitializeComponent();
            this.Text = Global.ApplicationName;
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // The listeners write through Control.Invoke, so they are made once the handles exist.
            outputListener = new TextboxTraceListener(TextboxTraceListener.Category.Output, txtOutput);
            aisgListener = new TextboxTraceListener(TextboxTraceListener.Category.AISG, txtAISG);
            CSLog.Output.WriteLine(CS.GetSettings());
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            outputListener.RemoveListener();
            aisgListener.RemoveListener();
        }
    }
}
