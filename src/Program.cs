/*
 * Starts the Windows Forms application on a single-threaded apartment thread, enabling visual
 * styles before running frmMain's message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace Swap_Configuration
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
