/*
 * First page of the wizard: a fixed introduction with a picture and no input of its own. Only Next
 * is offered, and LoadPage has nothing to refresh.
 */
namespace Cyrarel.MVC.Pages
{
    public class WelcomePage : WizardPage, IPage
    {
        public WelcomePage() : base("Welcome to the broadband connection test", Properties.Resources.Network_72x)
        {
            AddText("This wizard checks your computer and measures the speed of your broadband connection, then sends the results to your service provider.\n\n" +
                "Before you start, connect this computer to your modem with a network cable and close any programs that use the Internet. The test takes a few minutes.\n\n" +
                "Press Next to begin.", 60, 200);
        }

        /// <summary>
        /// Next is the only way forward; Back reports false because no page comes before this one.
        /// </summary>
        public bool CanProceed => true;
        public bool CanGoBack => false;
        public bool CanRetry => false;
        public bool CanFinish => false;

        public void LoadPage() { }
    }
}
