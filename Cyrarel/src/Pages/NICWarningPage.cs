/*
 * Explains that the active network card is slower than the chosen plan's download speed. The text
 * is rebuilt from Model each time LoadPage runs, so the names and speeds match the current card
 * and plan.
 */
using System;
using System.Windows.Forms;
using Cyrarel.MVC;
using Cyrarel.MVC.Pages;

namespace Cyrarel.Pages
{
    /// <summary>
    /// Warns that the network card cannot carry the plan's download speed.
    /// </summary>
    public class NICWarningPage : WizardPage, IErrorPage
    {
        private readonly Label text;

        public NICWarningPage() : base("Your network card is too slow", Properties.Resources.Network_72x)
        {
            text = AddText("", 60, 200);
        }

        public bool CanProceed => false;
        public bool CanGoBack => true;
        public bool CanRetry => true;
        public bool TestModeSupported => true;

        public void LoadPage(string errorMessage, Exception exception = null)
        {
            // Model.CurrentActiveNIC and Model.Plan are read without null checks, so both must be
            // set before this page loads.
            var nic = Model.CurrentActiveNIC;
            text.Text = $"Your network card ({nic.Name}) runs at {nic.FormattedSpeed}, " +
                $"but your plan ({Model.Plan.Name}) downloads at up to {Model.Plan.FormattedDownloadBandwidth}.\n\n" +
                "The test cannot measure more than your network card carries. Please use a computer or network card that supports your plan's speed, then press Retry.";
        }
    }
}
