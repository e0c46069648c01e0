using System;
using System.Drawing;
using Cyrarel.MVC.Pages;

namespace Cyrarel.Pages
{
    /// <summary>
    /// A warning with a fixed message that the user can fix and retry, such as being offline.
    /// </summary>
    public class BasicErrorPage : WizardPage, IErrorPage
    {
        public BasicErrorPage(string title, string message, Image image) : base(title, image)
        {
            AddText(message, 60, 200);
        }

        public bool CanProceed => false;
        public bool CanGoBack => true;
        public bool CanRetry => true;
        public bool TestModeSupported => true;

        public void LoadPage(string errorMessage, Exception exception = null) { }
    }
}
