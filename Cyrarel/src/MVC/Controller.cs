/*
 * Drives a fixed wizard of nine pages held in a list, tracking the shown page by its index and
 * copying each page's navigation flags into the view. Next advances the index and, for indices 2
 * to 7, starts the background task tied to that step, handing it this controller. Retry steps the
 * index back one and calls Next so the same step runs again, while Prev only ever returns to index
 * 0 or 1. DisplayErrorPage swaps in an error page keyed by error code without touching the index,
 * so a later Retry reruns the step that was showing before the error.
 */
using System;
using System.Collections.Generic;
using Cyrarel.Background;
using Cyrarel.MVC.Pages;
using Cyrarel.Pages;

namespace Cyrarel.MVC
{
    public class Controller
    {
        /// <summary>
        /// Assigned only after the constructor has shown the first page, so that code uses the view
        /// parameter rather than this field.
        /// </summary>
        private readonly View view;

        /// <summary>
        /// Index number of page currently displayed
        /// </summary>
        private int currentPageNumber;

        /// <summary>
        /// List of page objects
        /// </summary>
        private readonly List<IPage> pages;

        /// <summary>
        /// One page instance per error code; a code not in this map makes DisplayErrorPage throw
        /// from the dictionary indexer.
        /// </summary>
        private readonly Dictionary<Globals.ErrorCode, IErrorPage> errorPages;

        /// <summary>
        /// Controller for navigating between pages
        /// </summary>
        /// <param name="view"></param>
        public Controller(View view)
        {
            // Order matters: Next switches on the index into this list, so indices 2 through 7
            // each start a specific task and index 8 is the last page; inserting a page shifts
            // every case.
            pages = new List<IPage>()
            {
                new WelcomePage(),
                new UserDetailsPage(view),
                new GenericMarqueePage("Checking Internet connection...", Properties.Resources.Network_72x),
                new GenericMarqueePage("Checking system...", Properties.Resources.running),
                new GenericMarqueePage("Checking applications...", Properties.Resources.Process_72x),
                new TestRunningPage(),
                new GenericMarqueePage("Compiling results...", Properties.Resources.running),
                new GenericMarqueePage("Sending results...", Properties.Resources.Send_72x),
                new ResultsPage()
            };

            errorPages = new Dictionary<Globals.ErrorCode, IErrorPage>()
            {
                {Globals.ErrorCode.Offline, new BasicErrorPage("You are currently offline", Properties.Resources.OfflineWarning, Properties.Resources.Offline_72x)},
                {Globals.ErrorCode.ConnectedByWiFi, new BasicErrorPage("You are currently connected by WiFi", Properties.Resources.WiFiConnectedWarning, Properties.Resources.Wireless_72x)},
                {Globals.ErrorCode.NICTooSlow, new NICWarningPage()},
                {Globals.ErrorCode.BlacklistedProcessesRunning, new BlacklistedProcessesPage(this, view)},
                {Globals.ErrorCode.IPerfError, new FatalErrorPage(view, "iPerf 3 error")},
                {Globals.ErrorCode.SendFailed, new FatalErrorPage(view, "Could not send results")},
                {Globals.ErrorCode.GeneralFailure, new FatalErrorPage(view, "Failure")}
            };

            // The welcome page is set directly rather than through ShowPage, so its LoadPage is
            // not called and its flags are not copied; only the Next button is enabled here.
            view.SetCurrentPage(pages[0]);
            view.EnableNextButton = true;

            this.view = view;
            view.ResizePage();
        }

        /// <summary>
        /// Navigates to next logical page
        /// </summary>
        public void Next()
        {
            DisplayNextPage();

            // The index has already been advanced, so each case matches the page just shown;
            // indices 0, 1 and 8 start no task.
            switch (currentPageNumber)
            {
                case 2:
                    // Testing WiFi and online
                    using (var wifiOncyraRel = new WiFiAndOncyraRel(this))
                    {
                        wifiOncyraRel.RunWorkerAsync();
                    }

                    break;
                case 3:
                    using (var nicSpeedTest = new NICSpeedTest(this))
                    {
                        // Checking NIC speed
                        nicSpeedTest.RunWorkerAsync();
                    }

                    break;
                case 4:
                    using (var systemInfoTest = new SystemInfoTest(this))
                    {
                        // Checking system info
                        systemInfoTest.RunWorkerAsync();
                    }

                    break;
                case 5:
                    // The running-tests page is handed to the task so the tests show on it; the
                    // cast holds only while index 5 is a TestRunningPage.
                    var testPage = (TestRunningPage)pages[currentPageNumber];

                    // Run actual tests (IPERF, Ping etc) - they will be shown on the TestRunningPage
                    using (var fullConnectionTest = new FullConnectionTest(this, testPage))
                    {
                        fullConnectionTest.RunWorkerAsync();
                    }

                    break;
                case 6:
                    using (var compileResults = new CompileResults(this))
                    {
                        // Compile results
                        compileResults.RunWorkerAsync();
                    }

                    break;
                case 7:
                    using (var sendResults = new SendResults(this))
                    {
                        // Send results
                        sendResults.RunWorkerAsync();
                    }

                    break;
            }
        }

        private void DisplayNextPage()
        {
            // The pre-increment updates the field before ShowPage reads the list at the new index;
            // the list has nine entries, so reachable indices run from 0 to 8.
            ShowPage(++currentPageNumber);
        }

        public void Prev()
        {
            // From page 1 back goes to 0; from any other index, including a step in progress or an
            // error shown over it, back goes to page 1, e.g. index 5 becomes 1.
            currentPageNumber = (currentPageNumber == 1) ? 0 : 1;
            ShowPage(currentPageNumber);
            view.EnableNextButton = true;
        }

        /// <summary>
        /// Runs the current application step/operation again
        /// </summary>
        public void Retry()
        {
            // Stepping back one lets Next increment to the same index and start that step's task
            // again, e.g. at index 3 this goes to 2, then Next shows 3 and starts the NIC speed
            // task.
            currentPageNumber--;
            Next();
        }

        /// <summary>
        /// View changer. Changes the page that is currently being viewed.
        /// </summary>
        /// <param name="pageNumber">The number of the page to show</param>
        private void ShowPage(int pageNumber)
        {
            var currentPage = pages[pageNumber];
            currentPage.LoadPage();
            view.SetCurrentPage(currentPage);
            view.CanProceed = currentPage.CanProceed;
            view.CanGoBack = currentPage.CanGoBack;
            view.CanRetry = currentPage.CanRetry;
            view.CanFinish = currentPage.CanFinish;
            // In test mode the Next button is forced on whatever the page's own flags say.
            if (Model.TestMode)
                view.EnableNextButton = true;
            view.ResizePage();
        }

        public void DisplayErrorPage(Globals.ErrorCode errorCode, string errorMessage = "", Exception exception = null)
        {
            var errorPage = errorPages[errorCode];
            errorPage.LoadPage(errorMessage, exception);

            view.SetCurrentPage(errorPage);
            // CanFinish is not set here, so it keeps the value from the last normal page shown.
            view.CanGoBack = errorPage.CanGoBack;
            view.CanRetry = errorPage.CanRetry;

            // Test mode only lets the user continue past error pages that declare support for it.
            if (errorPage.TestModeSupported && Model.TestMode)
            {
                view.CanProceed = true;
                view.EnableNextButton = true;
            }
            else
            {
                view.CanProceed = errorPage.CanProceed;
            }

            view.ResizePage();
        }
    }
}
