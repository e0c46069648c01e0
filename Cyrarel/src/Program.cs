using System;
using System.Windows.Forms;

namespace Cyrarel
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(true);
            // Runs the main form on this thread until it closes; the process exits when Run
            // returns.
            Application.Run(new View());
        }
    }

}
