/*
 * Enables visual styles, then runs Form1 as the main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace PaperCutter
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }
    }
}
