/*
 * Starts the STA UI thread and runs the key-check window with the command-line arguments.
 */
using System;
using System.Windows.Forms;

namespace ukeydetector
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new CheckUkeyForm(args));
        }
    }
}
