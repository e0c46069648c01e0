/*
 * Shows the blacklisted programs that Model reports as running, one row per program with its
 * instance count. A button terminates them and then asks the controller to run the check again.
 * The rows are rebuilt on each LoadPage, so a retry that still finds programs shows the current
 * list.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Cyrarel.Machine;
using Cyrarel.MVC;
using Cyrarel.MVC.Pages;

namespace Cyrarel.Pages
{
    /// <summary>
    /// Lists the running programs that would slow the test, and can close them and check again.
    /// </summary>
    public class BlacklistedProcessesPage : WizardPage, IErrorPage
    {
        private readonly ListView processes;

        public BlacklistedProcessesPage(Controller controller, View view) : base("Programs are running that slow the test", Properties.Resources.Process_72x)
        {
            AddText("These programs use your connection and would make the results lower than your real speed. Please close them, or press the button below to close them now.", 60, 45);
            processes = Add(new ListView { Name = "processes", View = System.Windows.Forms.View.Details, FullRowSelect = true }, 110, 130);
            processes.Columns.Add("Program", 300);
            processes.Columns.Add("Count", 80);

            var close = Add(new Button { Name = "closePrograms", Text = "Close these programs" }, 250, 26);
            close.Click += (sender, e) =>
            {
                // Each entry is passed to TerminateProcess by its process name before Retry runs
                // the check again.
                foreach (var processCollection in Model.RunningBlacklistedProcesses)
                    Terminal.TerminateProcess(processCollection.ProcessName);
                controller.Retry();
            };
        }

        public bool CanProceed => false;
        public bool CanGoBack => true;
        public bool CanRetry => true;
        public bool TestModeSupported => true;

        public void LoadPage(string errorMessage, Exception exception = null)
        {
            // Cleared first so that rows from an earlier load are not repeated.
            processes.Items.Clear();
            // A program matching several blacklist entries is listed once.
            foreach (var processCollection in Model.RunningBlacklistedProcesses.Distinct())
                processes.Items.Add(new ListViewItem(new[] { processCollection.ProcessName, processCollection.Items.Count.ToString() }));
        }
    }
}
