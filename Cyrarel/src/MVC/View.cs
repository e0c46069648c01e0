/*
 * Lays out a fixed-size dialog with a page panel on top and a row of four buttons below. It then
 * creates the Controller with itself and routes the Back, Next and Retry clicks to it, while
 * Finish closes the form directly. The controller drives the window in return, through write-only
 * properties that show, hide or enable buttons and through SetCurrentPage, which swaps the panel's
 * single child.
 */
using System.Drawing;
using System.Windows.Forms;
using Cyrarel.MVC;
using Cyrarel.MVC.Pages;

namespace Cyrarel
{
    /// <summary>
    /// The wizard's window: shows the current page above the Back, Next, Retry and Finish buttons,
    /// and leaves what they do to the controller.
    /// </summary>
    public class View : Form
    {
        /// <summary>
        /// Same 560 by 330 size as every WizardPage, which leaves the 375-high client area 45
        /// pixels below the panel for the button row at y 340.
        /// </summary>
        private readonly Panel pagePanel = new Panel { Location = new Point(0, 0), Size = new Size(560, 330) };
        private readonly Button backButton = NewButton("back", "< Back", 200);
        private readonly Button nextButton = NewButton("next", "Next >", 290);
        private readonly Button retryButton = NewButton("retry", "Retry", 380);
        private readonly Button finishButton = NewButton("finish", "Finish", 470);
        private readonly Controller controller;

        public View()
        {
            Text = "Broadband connection test";
            ClientSize = new Size(560, 375);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Font = Model.DefaultFont;
            Controls.AddRange(new Control[] { pagePanel, backButton, nextButton, retryButton, finishButton });

            // The first page only offers Next.
            backButton.Visible = retryButton.Visible = finishButton.Visible = false;

            controller = new Controller(this);
            backButton.Click += (sender, e) => controller.Prev();
            nextButton.Click += (sender, e) => controller.Next();
            retryButton.Click += (sender, e) => controller.Retry();
            finishButton.Click += (sender, e) => Close();
        }

        private static Button NewButton(string name, string text, int left)
        {
            return new Button { Name = name, Text = text, Location = new Point(left, 340), Size = new Size(80, 26) };
        }

        /// <summary>
        /// Enabling and showing are kept separate: EnableNextButton greys Next out but leaves it
        /// visible, while CanProceed hides or shows it.
        /// </summary>
        public bool EnableNextButton { set => nextButton.Enabled = value; }
        public bool CanProceed { set => nextButton.Visible = value; }
        public bool CanGoBack { set => backButton.Visible = value; }
        public bool CanRetry { set => retryButton.Visible = value; }
        public bool CanFinish { set => finishButton.Visible = value; }

        public void SetCurrentPage(IPage page) => ShowPage((Control)page);

        public void SetCurrentPage(IErrorPage page) => ShowPage((Control)page);

        private void ShowPage(Control page)
        {
            // Clearing first keeps exactly one page in the panel. Clear does not dispose the
            // removed page, so the same page object can be shown again later.
            pagePanel.Controls.Clear();
            pagePanel.Controls.Add(page);
        }

        /// <summary>
        /// Fits the current page to the space above the buttons.
        /// </summary>
        public void ResizePage()
        {
            foreach (Control page in pagePanel.Controls)
                page.Size = pagePanel.ClientSize;
        }
    }
}
