using System.Drawing;
using System.Windows.Forms;

namespace Cyrarel.MVC.Pages
{
    /// <summary>
    /// A page shown while a background check runs: its text, a picture and a moving bar.
    /// </summary>
    public class GenericMarqueePage : WizardPage, IPage
    {
        public GenericMarqueePage(string text, Image image) : base(text, image)
        {
            Add(new ProgressBar { Style = ProgressBarStyle.Marquee }, 60, 20);
            AddText("Please wait.", 90, 20);
        }

        public bool CanProceed => false;
        public bool CanGoBack => false;
        public bool CanRetry => false;
        public bool CanFinish => false;

        public void LoadPage() { }
    }
}
