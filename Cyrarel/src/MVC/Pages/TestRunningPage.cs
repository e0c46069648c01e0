/*
 * Shows a fixed instruction, a progress bar and a status line while the connection test runs. The
 * test's worker drives the page through BottomText, StepProgressBar and ResetProgressBar, and each
 * of these hands its change to OnUiThread so the controls are only touched on the UI thread.
 */
using System.Windows.Forms;

namespace Cyrarel.MVC.Pages
{
    /// <summary>
    /// Shows the progress of the full connection test, which updates it from its worker thread.
    /// </summary>
    public class TestRunningPage : WizardPage, IPage
    {
        private readonly ProgressBar progressBar;
        private readonly Label bottomText;

        public TestRunningPage() : base("Testing your connection", Properties.Resources.running)
        {
            AddText("Please wait while your connection is tested. Do not use the Internet on this computer until the test has finished.", 60, 40);
            // Maximum comes from Model.ProgressBarMaximum and each step adds one, so the bar is
            // full once that many steps have been taken. PerformStep stops at Maximum, so any
            // further steps leave the bar full.
            progressBar = Add(new ProgressBar { Maximum = Model.ProgressBarMaximum, Step = 1 }, 110, 20);
            bottomText = AddText("", 140, 20);
        }

        /// <summary>
        /// All four report false, so the page offers no navigation while the test runs.
        /// </summary>
        public bool CanProceed => false;
        public bool CanGoBack => false;
        public bool CanRetry => false;
        public bool CanFinish => false;

        public string BottomText
        {
            set => OnUiThread(() => bottomText.Text = value);
        }

        public void StepProgressBar() => OnUiThread(() => progressBar.PerformStep());

        public void ResetProgressBar() => OnUiThread(() => progressBar.Value = 0);

        public void LoadPage() { }
    }
}
