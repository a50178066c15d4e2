/*
 * Starts the WinForms application on an STA thread with visual styles and runs MainUI until that
 * window closes.
 */
using System;
using System.Windows.Forms;

namespace UtcSelfVarious
{
    internal static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainUI());
        }
    }
}
