namespace Cyrarel.MVC.Pages
{
    /// <summary>
    /// Contract for the normal wizard pages; the Can flags decide which navigation buttons apply.
    /// </summary>
    public interface IPage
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
        /// Can we finish at the end of this page?
        /// </summary>
        bool CanFinish { get; }

        /// <summary>
        /// Load the page
        /// </summary>
        void LoadPage();
    }
}
