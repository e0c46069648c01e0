using System.Windows.Forms;

namespace Cyrarel.MVC.Pages
{
    /// <summary>
    /// The last page: says the results were sent and where the report was saved.
    /// </summary>
    public class ResultsPage : WizardPage, IPage
    {
        private readonly Label text;

        public ResultsPage() : base("Your results have been sent", Properties.Resources.Send_72x)
        {
            text = AddText("", 60, 200);
        }

        public bool CanProceed => false;
        public bool CanGoBack => false;
        public bool CanRetry => false;
        public bool CanFinish => true;

        public void LoadPage()
        {
            text.Text = "Thank you. Your service provider has received the results of the test.\n\n" +
                "A copy of the report was saved to:\n" + Model.FullResultsPath + "\n\nPress Finish to close this program.";
        }
    }
}
