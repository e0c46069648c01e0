using System;

namespace Cyrarel.MVC.Pages
{
    /// <summary>
    /// Contract for pages shown through DisplayErrorPage; unlike IPage it takes the message to show
    /// and has no finish option.
    /// </summary>
    public interface IErrorPage
    {
        /// <summary>
        /// Are we able to proceed further?
        /// </summary>
        bool CanProceed { get; }
        /// <summary>
        /// Are we able to go back to the previous page?
        /// </summary>
        bool CanGoBack { get; }
        /// <summary>
        /// Are we able to retry the previous page?
        /// </summary>
        bool CanRetry { get; }
        /// <summary>
        /// Can this page be used while in testmode?
        /// </summary>
        bool TestModeSupported { get; }

        /// <summary>
        /// Load the page
        /// </summary>
        /// <param name="errorMessage">The error message to be displayed</param>
        /// <param name="exception">The exception that sent us here for error analysis and logging</param>
        void LoadPage(string errorMessage, Exception exception = null);
    }
}
