/*
 * Shows an error that stops the test. LoadPage puts the message in a label and the exception's
 * full text, stack trace included, in a scrolling box that is hidden when no exception is given.
 */
using System;
using System.Windows.Forms;
using Cyrarel.MVC.Pages;

namespace Cyrarel.Pages
{
    /// <summary>
    /// An error that stops the test: shows its message and, when there is one, the exception.
    /// </summary>
    public class FatalErrorPage : WizardPage, IErrorPage
    {
        private readonly Label message;
        private readonly TextBox details;

        public FatalErrorPage(View view, string title) : base(title)
        {
            message = AddText("", 50, 120);
            details = Add(new TextBox { Name = "details", Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both }, 175, 140);
        }

        public bool CanProceed => false;
        public bool CanGoBack => true;
        public bool CanRetry => true;
        /// <summary>
        /// Of the error pages here, only this one reports TestModeSupported as false.
        /// </summary>
        public bool TestModeSupported => false;

        public void LoadPage(string errorMessage, Exception exception = null)
        {
            message.Text = errorMessage;
            // With no exception the box is emptied as well as hidden, so details from a previous
            // error never remain.
            details.Text = exception?.ToString() ?? "";
            details.Visible = exception != null;
        }
    }
}
